/*
 * Defines the JSON entity tree. Each concrete type is built from a UJReader placed on its first
 * token, consumes that value's tokens and leaves the reader on the token after it. Arrays and
 * objects hold child entities made through UJDocument.Create, while scalar types box their value
 * through Value. Writing goes the other way: each entity emits itself to a UJWriter, and the base
 * ToString returns that JSON text.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace UnityJson
{
    public abstract class UJEntity
    {
        protected UJEntity()
        {
        }

        public override string ToString()
        {
            return ToJsonString();
        }

		public abstract void ToJson(UJWriter writer);

		public abstract UJContentType ContentType { get; }

        public virtual object Value { get { return null; } }

		/// <summary>
		/// The text is taken before Close, which only writes brackets for containers left open and
		/// does not close the StringWriter.
		/// </summary>
		public virtual string ToJsonString()
		{
			StringWriter sw = new StringWriter();
			UJWriter writer = new UJWriter(sw);
			ToJson(writer);
			string data = sw.ToString();
			writer.Close();
			return data;
		}

		/// <summary>
		/// An unboxing cast, so T must match the stored type exactly. A UJInt holds an int, so
		/// GetValue&lt;long&gt;() throws InvalidCastException. Entities whose Value is null throw
		/// NullReferenceException for a value-type T.
		/// </summary>
		public T GetValue<T>() { return (T)Value; }
    }

    /// <summary>
    /// Reads elements until EndArray or the end of input. FindNextValidToken stops on EndArray, so
    /// tokens that are neither values nor EndArray are skipped.
    /// </summary>
    public class UJArray : UJEntity
    {
        static UJArray()
        {
            HashSet<UJToken> set = new HashSet<UJToken>();
            set.Add(UJToken.EndArray);


            sm_relevantTokens = set;
        }

        private static HashSet<UJToken> sm_relevantTokens;

        private List<UJEntity> m_elements = new List<UJEntity>();

        public UJArray(UJReader reader)
        {
            // A reader not on StartArray leaves the array empty and the reader where it was.
            if (reader.TokenType == UJToken.StartArray)
            {
                reader.Read();
                UJDocument.FindNextValidToken(reader, sm_relevantTokens);

                // Each Create consumes a whole element, nested containers included. For [1, [2],
                // 3] the inner array reads through its own ] and leaves the reader on 3. None here
                // means the input ended.
                while (reader.TokenType != UJToken.EndArray && reader.TokenType != UJToken.None)
                {
                    UJEntity entity = UJDocument.Create(reader);
                    m_elements.Add(entity);

                    UJDocument.FindNextValidToken(reader, sm_relevantTokens);
                }

                // Moves past EndArray so the caller sees the token after this array.
                reader.Read();
            }
        }

        public override void ToJson(UJWriter writer)
        {
            writer.WriteStartArray();

            for (int i = 0; i < m_elements.Count; i++)
            { 
                m_elements[i].ToJson(writer);
            }
            writer.WriteEndArray();
        }

        public override UJContentType ContentType { get{ return UJContentType.UJArray; } }
    }

    /// <summary>
    /// Reads property/value pairs until EndObject or the end of input; the delimiter set also stops
    /// on PropertyName so each name is read before its value.
    /// </summary>
    public class UJObject : UJEntity
    {
        private static HashSet<UJToken> sm_relevantTokens;

        static UJObject()
        {
            HashSet<UJToken> set = new HashSet<UJToken>();
            set.Add(UJToken.EndObject);
            set.Add(UJToken.PropertyName);

            sm_relevantTokens = set;
        }

        private Dictionary<string,UJEntity> m_properties = new Dictionary<string, UJEntity>();

        public UJObject(UJReader reader)
        {
            if (reader.TokenType == UJToken.StartObject)
            {
                reader.Read();

                UJDocument.FindNextValidToken(reader, sm_relevantTokens);

                while (reader.TokenType != UJToken.EndObject && reader.TokenType != UJToken.None)
                {
                    if (reader.TokenType == UJToken.PropertyName)
                    { 
                        // Read moves onto the value, and Create skips anything that is not a value
                        // before building it.
                        string propertyName = (string)reader.Value;
                        reader.Read();

                        UJEntity propertyValue = UJDocument.Create(reader);
                        // Dictionary.Add throws on a repeated property name, so a document with
                        // duplicate keys fails to load. A name cut short before its value is dropped.
                        if (propertyValue != null)
                        {
                            m_properties.Add(propertyName, propertyValue);
                        }
                    }
                    else 
                    { 
                        // unknown object
                    }

                    UJDocument.FindNextValidToken(reader, sm_relevantTokens);
                }

                reader.Read();
            }
        }

        public Dictionary<string, UJEntity> Properties { get { return m_properties; } }

        public override void ToJson(UJWriter writer)
        {
            writer.WriteStartObject();

            // Dictionary enumeration order is not defined, so properties may be written in a
            // different order from the source.
            foreach (KeyValuePair<string, UJEntity> kvp in m_properties)
            {
                writer.WritePropertyName(kvp.Key);
                kvp.Value.ToJson(writer);
            }

            writer.WriteEndObject();
        }

        public override UJContentType ContentType { get{ return UJContentType.UJObject; } }
    }

    public class UJFloat : UJEntity
    {
        /// <summary>
        /// Convert.ToSingle narrows the double, so digits beyond float precision are lost, and
        /// ToJson may print a different number from the source.
        /// </summary>
        public UJFloat(UJReader reader)
        {
            // The reader boxes every float as a double.
            m_value = System.Convert.ToSingle(reader.Value);
            reader.Read();
        }

		/// <summary>
		/// Formats with the current culture, while ToJson writes the invariant form. Under German
		/// settings 1.5 prints as "1,5" here but 1.5 in JSON.
		/// </summary>
		public override string ToString()
		{
			return m_value.ToString();
		}

        public override void ToJson(UJWriter writer)
        {
            writer.WriteValue(m_value);
        }

        private float m_value;

        public override object Value { get{ return m_value; } }

        public override UJContentType ContentType { get{ return UJContentType.UJFloat; } }
    }

    public class UJInt : UJEntity
    {
        public UJInt(UJReader reader)
        {
            // The reader boxes every integer as a long; one beyond the int range throws.
            m_value = System.Convert.ToInt32(reader.Value);
            reader.Read();
        }

		public override string ToString()
		{
			return m_value.ToString();
		}

        public override void ToJson(UJWriter writer)
        {
            writer.WriteValue(m_value);
        }

        private int m_value;

        public override object Value { get{ return m_value; } }

        public override UJContentType ContentType { get{ return UJContentType.UJInt; } }
    }

    public class UJString : UJEntity
    {
        public UJString(UJReader reader)
        {
            m_value = (string)reader.Value;
            reader.Read();
        }

		/// <summary>
		/// Returns the raw text without quotes or escapes, unlike the base ToString, which returns
		/// JSON.
		/// </summary>
		public override string ToString()
		{
			return m_value;
		}

        public override void ToJson(UJWriter writer)
        {
            writer.WriteValue(m_value);
        }

        private string m_value;

        public override object Value { get{ return m_value; } }

        public override UJContentType ContentType { get{ return UJContentType.UJString; } }
    }

    public class UJBool : UJEntity
    {
        public UJBool(UJReader reader)
        {
            m_value = (bool)reader.Value;
            reader.Read();
        }

        public override string ToString()
        {
            return m_value ? "true" : "false";
        }

        public override void ToJson(UJWriter writer)
        {
            writer.WriteValue(m_value);
        }

        private bool m_value;

        public override object Value { get{ return m_value; } }

        public override UJContentType ContentType { get{ return UJContentType.UJBool; } }
    }

    public class UJNull : UJEntity
    {
        public UJNull(UJReader reader)
        {
            // Only consumes the token; Value stays null from the base class.
            reader.Read();
        }

        public override string ToString()
        {
            return "null";
        }

        public override void ToJson(UJWriter writer)
        {
            writer.WriteNull();
        }

        public override UJContentType ContentType { get{ return UJContentType.UJNull; } }
    }
}
