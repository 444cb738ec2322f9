using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Sfo.Api.DataContracts
{
    /// <summary>
    /// Convert object graphs to/from JSON formatted string.
    /// </summary>
    public static class JsonStringSerializer
    {
        private static readonly DataContractJsonSerializerSettings Settings;

        static JsonStringSerializer()
        {
            // Round-trip "o" keeps dates' full precision and offset. Dictionaries are written as
            // plain JSON objects ({"key": value}) instead of key/value arrays.
            // SerializeReadOnlyTypes allows types whose data members have no setters.
            Settings = new DataContractJsonSerializerSettings()
            {
                DateTimeFormat = new DateTimeFormat("o"), // ROUND-TRIP
                SerializeReadOnlyTypes = true,
                UseSimpleDictionaryFormat = true
            };
        }

        /// <summary>
        /// Get serializer.
        /// </summary>
        /// <typeparam name="T">Object type.</typeparam>
        /// <returns>Serializer.</returns>
        public static DataContractJsonSerializer GetSerializer<T>()
        {
            return GetSerializer(typeof(T));
        }

        /// <summary>
        /// Get serializer.
        /// </summary>
        /// <param name="type">Object type.</param>
        /// <returns>Serializer.</returns>
        /// <exception cref="ArgumentNullException" />
        public static DataContractJsonSerializer GetSerializer(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // A new serializer is built on every call; nothing is cached.
            return new DataContractJsonSerializer(type, Settings);
        }

        /// <summary>
        /// Serialize object.
        /// </summary>
        /// <param name="data">Object.</param>
        /// <returns>JSON formatted string.</returns>
        /// <exception cref="System.Runtime.Serialization.SerializationException" />
        public static string Serialize(object data)
        {
            // Null in gives null out, whereas the client's private Serialize returns an empty
            // array for null.
            if (data == null)
                return null;
            var buffer = SerializeUtf8(data);
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Deserialize object.
        /// </summary>
        /// <typeparam name="T">Deserialized object type.</typeparam>
        /// <param name="data">Serialized object.</param>
        /// <returns>Deserialized object.</returns>
        /// <exception cref="System.Runtime.Serialization.SerializationException" />
        public static T Deserialize<T>(string data) where T : class
        {
            // An empty string is treated like null and returns null without parsing.
            if (string.IsNullOrEmpty(data))
                return null;
            return DeserializeUtf8<T>(Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// Serialize object to UTF-8 encoding.
        /// </summary>
        /// <param name="data">Object.</param>
        /// <returns>JSON formatted string.</returns>
        /// <exception cref="System.Runtime.Serialization.SerializationException" />
        public static byte[] SerializeUtf8(object data)
        {
            if (data == null)
                return null;
            // Serialized by runtime type, so a derived instance writes its own members.
            var serializer = GetSerializer(data.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, data);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Deserialize object from UTF-8 encoding.
        /// </summary>
        /// <typeparam name="T">Deserialized object type.</typeparam>
        /// <param name="data">Serialized object.</param>
        /// <returns>Deserialized object.</returns>
        /// <exception cref="System.Runtime.Serialization.SerializationException" />
        public static T DeserializeUtf8<T>(byte[] data) where T : class
        {
            if (data == null)
                return null;
            var serializer = GetSerializer<T>();
            using (var stream = new MemoryStream(data))
            {
                // Returns null when the deserialized object is not a T.
                return serializer.ReadObject(stream) as T;
            }
        }
    }
}
