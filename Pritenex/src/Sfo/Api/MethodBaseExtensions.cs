/*
 * Renders a method's signature as readable text: the return type for non-constructor methods, the
 * name, any generic arguments in angle brackets, and a parenthesised list of parameter types and
 * names. Every type is written through the type extension WriteGenericString, so generic types
 * appear with simple names and no namespaces. The two convenience methods only choose the output
 * target and forward to WriteGenericString.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Sfo.Api
{
    /// <summary>
    /// Extensions for System.Reflection.MethodBase.
    /// </summary>
    public static class MethodBaseExtensions
    {
        private const char Space = ' ';
        private const string ArgsDelimiter = ", ";
        private const char GenericArgsStart = '<';
        private const char GenericArgsEnd = '>';
        private const char ParametersStart = '(';
        private const char ParametersEnd = ')';
        private const string Ref = "ref";
        private const string Out = "out";

        /// <summary>
        /// Generic string for method, using simple type names.
        /// </summary>
        /// <exception cref="ArgumentNullException" />
        public static string ToGenericString(this MethodBase method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            // The writer collects the text in its own buffer, so the returned string holds only
            // this method's signature.
            using (var writer = new StringWriter())
            {
                method.WriteGenericString(writer);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Generic string for method, using simple type names.
        /// </summary>
        /// <exception cref="ArgumentNullException" />
        public static void AppendGenericString(this MethodBase method, StringBuilder builder)
        {
            if (method == null)
                throw new ArgumentNullException("method");
            if (builder == null)
                throw new ArgumentNullException("builder");

            // Wrapping the caller's builder appends the signature after any text already in it,
            // and disposing the writer leaves that text in place.
            using (var writer = new StringWriter(builder))
            {
                method.WriteGenericString(writer);
            }
        }

        /// <summary>
        /// Write generic string for method, using generic type names.
        /// </summary>
        /// <exception cref="ArgumentNullException" />
        public static void WriteGenericString(this MethodBase method, TextWriter writer)
        {
            if (method == null)
                throw new ArgumentNullException("method");
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Only MethodInfo carries a return type. A constructor fails the cast, so its text
            // starts directly with its name, such as ".ctor(Int32 capacity)".
            var info = method as MethodInfo;
            if (info != null)
            {
                info.ReturnType.WriteGenericString(writer);
                writer.Write(Space);
            }
            writer.Write(method.Name);
            if (method.IsGenericMethod)
            {
                var args = method.GetGenericArguments();
                bool first = true;
                writer.Write(GenericArgsStart);
                foreach (var arg in args)
                {
                    if (first) first = false;
                    else writer.Write(ArgsDelimiter);
                    arg.WriteGenericString(writer);
                }
                writer.Write(GenericArgsEnd);
            }
            writer.Write(ParametersStart);
            var parameters = method.GetParameters();
            if (parameters != null)
            {
                bool first = true;
                foreach (var parameter in parameters)
                {
                    if (first) first = false;
                    else writer.Write(ArgsDelimiter);
                    // IsOut alone writes "out", IsOut together with IsIn writes "ref", and a
                    // parameter with neither flag gets no keyword.
                    if (parameter.IsOut)
                    {
                        writer.Write(parameter.IsIn ? Ref : Out);
                        writer.Write(Space);
                    }
                    // For example, int Max(int a, int b) becomes "Int32 Max(Int32 a, Int32 b)",
                    // with the delimiter written before every parameter except the first.
                    parameter.ParameterType.WriteGenericString(writer);
                    writer.Write(Space);
                    writer.Write(parameter.Name);
                }
            }
            writer.Write(ParametersEnd);
        }
    }
}
