/*
 * Writes JSON text to a TextWriter one token at a time. A stack of open containers, seeded with a
 * None sentinel, and the last token written decide whether a separator goes before each value.
 * They also let the end methods check that they close the right container. Only one value may
 * stand outside any container, and Close finishes by closing any arrays or objects still open.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;

namespace UnityJson
{
    public class UJWriter
    {
        public UJWriter(TextWriter writer)
        {
            m_state.Push(UJToken.None);
            m_writer = writer;
        }

        /// <summary>
        /// Shared by every writer for EscapeString(string). Each call clears it and returns a new
        /// string from ToString, so earlier results are unaffected.
        /// </summary>
        private static StringBuilder sm_sb = new StringBuilder();

        /// <summary>
        /// Leaves the underlying TextWriter open; only closing brackets are written.
        /// </summary>
        public void Close()
        {
            while((m_state.Peek() != UJToken.None))
            {
                UJToken token = m_state.Peek();

                if(token == UJToken.StartArray)
                { 
                    WriteEndArray();
                }
                else if(token == UJToken.StartObject)
                { 
                    WriteEndObject();
                }
                else
                {
                    m_state.Pop();
                }
            }
        }

        public void WriteNull()
        {
            WriteDelimiter();
            m_writer.Write("null");

            m_lastToken = UJToken.Null;
        }

        public void WriteStartObject()
        { 
            WriteDelimiter();
            m_writer.Write("{");
            m_lastToken = UJToken.StartObject;
            m_state.Push(UJToken.StartObject);
        }

        public void WriteEndObject()
        { 
            // Throws FormatException when the innermost open container is not an object, for
            // example right after WriteStartArray. No separator goes before a closing bracket.
            if(m_state.Peek() != UJToken.StartObject)
            {
                throw new FormatException(string.Format("Cannot close object. Last container Token: {0}", m_state.Peek()));
            }

            m_writer.Write("}");
            m_state.Pop();
            // Recording EndObject gives the next sibling value a ", ".
            m_lastToken = UJToken.EndObject;
        }

        public void WriteStartArray()
        { 
            WriteDelimiter();
            m_writer.Write("[");
            m_lastToken = UJToken.StartArray;
            m_state.Push(UJToken.StartArray);
        }

        public void WriteEndArray()
        { 
            if(m_state.Peek() != UJToken.StartArray)
            {
                throw new FormatException(string.Format("Cannot close array. Last container Token: {0}", m_state.Peek()));
            }

            m_writer.Write("]");
            m_state.Pop();
            m_lastToken = UJToken.EndArray;
        }

        public void WritePropertyName(string key)
        {
            WriteDelimiter();
            WriteStringInternal(EscapeString(key));
            m_writer.Write(":");
            m_lastToken = UJToken.PropertyName;
        }

        /// <summary>
        /// The key is written as given, so the caller must have escaped it already; the same holds
        /// for WriteJSONStringValue.
        /// </summary>
        public void WriteJSONPropertyName(string key)
        {
            WriteDelimiter();
            WriteStringInternal(key);
            m_writer.Write(":");
            m_lastToken = UJToken.PropertyName;
        }

        public void WriteValue(float data)
        {
            WriteDelimiter();
            // The invariant culture keeps the decimal point as '.' whatever the system locale.
            m_writer.Write(data.ToString(System.Globalization.CultureInfo.InvariantCulture));
            m_lastToken = UJToken.Float;
        }

        public void WriteValue(int data)
        { 
            WriteDelimiter();
            m_writer.Write(data.ToString(System.Globalization.CultureInfo.InvariantCulture));
            m_lastToken = UJToken.Integer;
        }

        public void WriteValue(bool data)
        { 
            WriteDelimiter();
            m_writer.Write(data ? "true" : "false");
            m_lastToken = UJToken.Boolean;
        }

        public void WriteValue(string data)
        {
            // A null string becomes the JSON null literal.
            if (data == null)
            {
                WriteNull();
                return;
            }

            WriteDelimiter();
            WriteStringInternal(EscapeString(data));
            m_lastToken = UJToken.String;
        }

        public void WriteJSONStringValue(string data)
        {
            WriteDelimiter();
            WriteStringInternal(data);
            m_lastToken = UJToken.String;
        }

        public static string EscapeString(string data)
        {
            sm_sb.Length = 0;
            return EscapeString(data, sm_sb);
        }

        /// <summary>
        /// Appends to sb without clearing it and returns its whole content, so a builder that
        /// already holds text yields that text as a prefix.
        /// </summary>
        public static string EscapeString(string data, StringBuilder sb)
        {
            for (int i = 0; i < data.Length; i++)
            {
                char c = data[i];

                switch (c)
                {
                    case '\"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        int ic = (int)c;

                        if (ic < 32 || ic > 127)
                        {
                            sb.AppendFormat("\\u{0:X04}", ic);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }

            return sb.ToString();
        }

        private void WriteStringInternal(string data)
        {
            m_writer.Write("\"");
            m_writer.Write(data);
            m_writer.Write("\"");
        }

        private void WriteDelimiter()
        {
            UJToken containerToken = m_state.Peek();

            // In an array only the first element, written right after '[', has no ", ".
            // StartArray, then 1, then 2 writes "[1, 2".
            if (containerToken == UJToken.StartArray)
            {
                if (m_lastToken != UJToken.StartArray)
                {
                    m_writer.Write(", ");
                }
            }
            else if (containerToken == UJToken.StartObject)
            {
                // No separator follows a property name or the opening brace. StartObject, name a,
                // 1, name b, 2 gives {"a":1, "b":2.
                if (m_lastToken != UJToken.PropertyName && m_lastToken != UJToken.StartObject)
                {
                    m_writer.Write(", ");
                }
            }
            else
            {
                // At top level only the first token may be written; anything after a finished root
                // value throws.
                if (m_lastToken != UJToken.None)
                {
                    throw new FormatException("Malformed json!");
                }
            }
        }

        private Stack<UJToken> m_state      = new Stack<UJToken>();
        private UJToken        m_lastToken  = UJToken.None;
        private TextWriter     m_writer     = null;
    }
}
