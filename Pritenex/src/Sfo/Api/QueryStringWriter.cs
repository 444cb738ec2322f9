using System;
using System.Text;
using System.Web;
using System.Xml;

namespace Sfo.Api
{
    /// <summary>
    /// XML writer that turns an object written by a data contract serializer into a URL query
    /// string: each data member becomes a URL-encoded "name=value" pair and the pairs are joined
    /// by '&amp;'. Items of a list member repeat the member's name; null members and empty lists
    /// are left out.
    /// </summary>
    public class QueryStringWriter : XmlWriter
    {
        private readonly StringBuilder _query = new StringBuilder();
        private readonly StringBuilder _value = new StringBuilder();
        private string _member;
        private int _depth;
        private bool _leaf;
        private bool _inAttribute;
        private string _attribute;
        private bool _null;

        /// <summary>
        /// The query string written so far.
        /// </summary>
        public override string ToString()
        {
            return _query.ToString();
        }

        public override WriteState WriteState
        {
            get { return _inAttribute ? WriteState.Attribute : (_depth > 0 ? WriteState.Element : WriteState.Start); }
        }

        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            // The outer element is the object itself; its children are the data members.
            if (++_depth == 2)
                _member = localName;
            _leaf = true;
            _null = false;
            _value.Clear();
        }

        public override void WriteEndElement()
        {
            // Only elements without child elements carry a value.
            if (_leaf && !_null && _depth >= 2)
            {
                if (_query.Length > 0)
                    _query.Append('&');
                _query.Append(HttpUtility.UrlEncode(_member)).Append('=').Append(HttpUtility.UrlEncode(_value.ToString()));
            }
            _leaf = false;
            --_depth;
        }

        public override void WriteFullEndElement()
        {
            WriteEndElement();
        }

        public override void WriteStartAttribute(string prefix, string localName, string ns)
        {
            _inAttribute = true;
            _attribute = localName;
        }

        public override void WriteEndAttribute()
        {
            _inAttribute = false;
        }

        public override void WriteString(string text)
        {
            // Attribute values are the serializer's type hints, not member values. An array gives
            // pairs only through its items, so an empty one gives none, like a null member. A
            // member whose name is not a valid XML name is written as "item" with its name in an
            // "item" attribute.
            if (!_inAttribute)
                _value.Append(text);
            else if (_attribute == "type" && (text == "null" || text == "array"))
                _null = true;
            else if (_attribute == "item" && _depth == 2)
                _member = text;
        }

        public override void WriteChars(char[] buffer, int index, int count)
        {
            WriteString(new string(buffer, index, count));
        }

        public override void WriteRaw(char[] buffer, int index, int count)
        {
            WriteString(new string(buffer, index, count));
        }

        public override void WriteRaw(string data)
        {
            WriteString(data);
        }

        public override void WriteCData(string text)
        {
            WriteString(text);
        }

        public override void WriteWhitespace(string ws)
        {
            WriteString(ws);
        }

        public override void WriteCharEntity(char ch)
        {
            WriteString(ch.ToString());
        }

        public override void WriteSurrogateCharEntity(char lowChar, char highChar)
        {
            WriteString(new string(new[] { highChar, lowChar }));
        }

        public override void WriteBase64(byte[] buffer, int index, int count)
        {
            WriteString(Convert.ToBase64String(buffer, index, count));
        }

        public override void WriteEntityRef(string name)
        {
        }

        public override void WriteComment(string text)
        {
        }

        public override void WriteProcessingInstruction(string name, string text)
        {
        }

        public override void WriteDocType(string name, string pubid, string sysid, string subset)
        {
        }

        public override void WriteStartDocument()
        {
        }

        public override void WriteStartDocument(bool standalone)
        {
        }

        public override void WriteEndDocument()
        {
        }

        public override void Flush()
        {
        }

        public override string LookupPrefix(string ns)
        {
            return null;
        }
    }
}
