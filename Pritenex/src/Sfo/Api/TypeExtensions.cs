/*
 * Writes a type's name with its generic arguments spelled out and without namespaces, recursing
 * into each argument so that nested generics render fully. ToGenericString and AppendGenericString
 * only pick the output target and forward to WriteGenericString, which the method signature
 * formatter also calls for every type it prints.
 */
using System;
using System.IO;
using System.Text;

namespace Sfo.Api
{
    /// <summary>
    /// Extensions to the type system.
    /// </summary>
    public static class TypeExtensions
    {
        private const char GenericNameEnd = '`';
        private const char GenericArgsStart = '<';
        private const char GenericArgsEnd = '>';
        private const string GenericArgsDelimiter = ", ";

        /// <summary>
        /// Generic string for type, using simple type names.
        /// </summary>
        /// <exception cref="ArgumentNullException" />
        public static string ToGenericString(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // Non-generic types skip the writer, and the result is the same bare Name that
            // WriteGenericString would produce.
            if (!type.IsGenericType)
                return type.Name;

            using (var writer = new StringWriter())
            {
                type.WriteGenericString(writer);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Generic string for type, using simple type names.
        /// </summary>
        /// <exception cref="ArgumentNullException" />
        public static void AppendGenericString(this Type type, StringBuilder builder)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (builder == null)
                throw new ArgumentNullException("builder");

            // The writer appends into the caller's builder and keeps the builder's existing text.
            using (var writer = new StringWriter(builder))
            {
                type.WriteGenericString(writer);
            }
        }

        /// <summary>
        /// Write generic string for type, using generic type names.
        /// </summary>
        /// <exception cref="ArgumentNullException" />
        public static void WriteGenericString(this Type type, TextWriter writer)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (writer == null)
                throw new ArgumentNullException("writer");

            // A generic parameter such as T is not itself a generic type, so it prints as its own
            // name.
            if (!type.IsGenericType)
            {
                writer.Write(type.Name);
                return;
            }

            // The definition's name carries a backtick and arity suffix, such as "Dictionary`2";
            // cutting at the backtick leaves "Dictionary". A name without a backtick is kept
            // whole.
            string name = type.GetGenericTypeDefinition().Name;
            int nameEnd = name.IndexOf(GenericNameEnd);
            if (nameEnd >= 0)
                name = name.Substring(0, nameEnd);
            writer.Write(name);
            var types = type.GetGenericArguments();
            bool first = true;
            writer.Write(GenericArgsStart);
            // Each argument recurses, so Dictionary<string, List<int>> becomes "Dictionary<String,
            // List<Int32>>", with the delimiter written before every argument except the first.
            foreach (var subtype in types)
            {
                if (first) first = false;
                else writer.Write(GenericArgsDelimiter);
                subtype.WriteGenericString(writer);
            }
            writer.Write(GenericArgsEnd);
        }
    }
}
