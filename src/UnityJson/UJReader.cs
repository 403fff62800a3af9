using System;
using System.IO;

using Newtonsoft.Json;

namespace UnityJson
{
    /// <summary>
    /// Exposes Newtonsoft tokens as UJToken; the hiding TokenType property is what UJDocument and
    /// the entities read.
    /// </summary>
    public class UJReader : JsonTextReader
    {
        public UJReader(TextReader reader) : base(reader) { DateParseHandling = DateParseHandling.None; }

        private bool m_ended = false;

        /// <summary>
        /// A cut-short document can leave the base reader on its last token after the end of input.
        /// </summary>
        public override bool Read() { m_ended = !base.Read(); return !m_ended; }

        public UJToken TokenType
        {
            get
            {
                // Tokens without a mapping here (comments, raw, bytes, undefined and so on)
                // read as None and so are skipped as non-values; so does every token once the
                // input has ended.
                if (m_ended) { return UJToken.None; }
                switch(base.TokenType)
                {
                    case JsonToken.Boolean: { return UJToken.Boolean; }
                    case JsonToken.Integer: { return UJToken.Integer; }
                    case JsonToken.Float: { return UJToken.Float; }
                    case JsonToken.String: { return UJToken.String; }
                    case JsonToken.Null: { return UJToken.Null; }
                    case JsonToken.StartArray: { return UJToken.StartArray; }
                    case JsonToken.EndArray: { return UJToken.EndArray; }
                    case JsonToken.StartObject: { return UJToken.StartObject; }
                    case JsonToken.EndObject: { return UJToken.EndObject; }
                    case JsonToken.PropertyName: { return UJToken.PropertyName; }
                    case JsonToken.None: { return UJToken.None; }
                }

                return UJToken.None;
            }
        }
    }
}
