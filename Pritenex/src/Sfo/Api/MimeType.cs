using System;
using System.IO;
using System.Net.Mime;
using Microsoft.Win32;

namespace Sfo.Api
{
    /// <summary>
    /// Utility for translating between file type and MIME type.
    /// </summary>
    public static class MimeType
    {
        /// <summary>
        /// Lookups read HKEY_CLASSES_ROOT. Extension keys such as ".png" hold a Content Type
        /// value, and MIME\Database\Content Type\&lt;type&gt; holds an Extension value.
        /// </summary>
        private const string TypeLookupPath = @"MIME\Database\Content Type";
        private const string ExtensionValue = "Extension";
        private const string ContentTypeValue = "Content Type";

        /// <summary>
        /// Get MIME type for file extension.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>MIME type</returns>
        /// <exception cref="ArgumentNullException" />
        public static string GetMimeType(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            // A name without an extension yields an empty path and so returns null. Unregistered
            // extensions also return null.
            return GetValue(Path.GetExtension(fileName), ContentTypeValue);
        }

        /// <summary>
        /// Get file extension for MIME type.
        /// </summary>
        /// <param name="mimeType">MIME type.</param>
        /// <returns>File extension</returns>
        /// <exception cref="ArgumentNullException" />
        public static string GetExtension(string mimeType)
        {
            if (string.IsNullOrEmpty(mimeType))
                throw new ArgumentNullException("mimeType");

            // ContentType throws FormatException on malformed input. MediaType drops parameters,
            // so "text/html; charset=utf-8" looks up "text/html".
            var contentType = new ContentType(mimeType);
            return GetValue(string.Concat(TypeLookupPath, Path.DirectorySeparatorChar, contentType.MediaType), ExtensionValue);
        }

        private static string GetValue(string path, string valueName, string def = null)
        {
            if (string.IsNullOrEmpty(path))
                return def;

            // OpenSubKey returns null for a missing key; the overload below maps that to def.
            using (var key = Registry.ClassesRoot.OpenSubKey(path))
            {
                return GetValue(key, valueName, def);
            }
        }

        private static string GetValue(RegistryKey key, string valueName, string def = null)
        {
            if (key == null)
                return def;

            var value = key.GetValue(valueName);
            if (value == null)
                return def;

            return value.ToString();
        }
    }
}
