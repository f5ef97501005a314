/*
 * Reads the entries of a .resx file (the XML resource format) on every runtime: strings, values a
 * type converter makes from their text or from base64 bytes, and byte arrays. Binary-serialized
 * objects are skipped (no BinaryFormatter). Namespace Veldevik.Common.Resources, as the resource
 * managers of the script languages (002, 003) import it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Xml;

namespace Veldevik.Common.Resources
{
    public class ResXResourceReader : IResourceReader
    {
        private readonly string fileName;

        public ResXResourceReader(string fileName)
        {
            this.fileName = fileName;
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            var entries = new Hashtable();
            var document = new XmlDocument();
            document.Load(fileName);
            foreach (XmlElement data in document.SelectNodes("/root/data"))
            {
                var name = data.GetAttribute("name");
                var valueNode = data.SelectSingleNode("value");
                var text = valueNode == null ? string.Empty : valueNode.InnerText;
                object value;
                if (TryConvert(data.GetAttribute("type"), data.GetAttribute("mimetype"), text, out value))
                    entries[name] = value;
            }
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        private static bool TryConvert(string typeName, string mimeType, string text, out object value)
        {
            value = null;
            if (string.IsNullOrEmpty(typeName) && string.IsNullOrEmpty(mimeType))
            {
                value = text;
                return true;
            }

            if (mimeType == "application/x-microsoft.net.object.binary.base64" || mimeType == "application/x-microsoft.net.object.soap.base64")
                return false;

            var type = string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName, false);
            if (type == null)
                return false;
            if (type == typeof(string))
            {
                value = text;
                return true;
            }

            var bytes = mimeType == "application/x-microsoft.net.object.bytearray.base64" ? Convert.FromBase64String(text) : null;
            if (type == typeof(byte[]))
            {
                value = bytes ?? Convert.FromBase64String(text);
                return true;
            }

            var converter = TypeDescriptor.GetConverter(type);
            if (bytes != null)
            {
                if (!converter.CanConvertFrom(typeof(byte[])))
                    return false;
                value = converter.ConvertFrom(null, CultureInfo.InvariantCulture, bytes);
                return true;
            }
            if (!converter.CanConvertFrom(typeof(string)))
                return false;
            value = converter.ConvertFromInvariantString(text);
            return true;
        }
    }
}
