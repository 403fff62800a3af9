/*
 * Builds a tree of JSON entities from a UJReader. It skips tokens until one starts a value, then
 * calls the matching entity constructor, which consumes that value's tokens. Arrays and objects
 * call back into Create for their elements. They pass their closing tokens as delimiters to
 * FindNextValidToken so the skip stops there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace UnityJson
{
    public static class UJDocument
    {
        private delegate UJEntity CreatorMethod(UJReader reader);

        private static Dictionary<UJToken, CreatorMethod> sm_factoryMapping = new Dictionary<UJToken, CreatorMethod>()
        {
            {UJToken.Boolean,     (UJReader reader) => new UJBool(reader)   },
            {UJToken.Float,       (UJReader reader) => new UJFloat(reader)  },
            {UJToken.Integer,     (UJReader reader) => new UJInt(reader)    },
            {UJToken.Null,        (UJReader reader) => new UJNull(reader)   },
            {UJToken.StartArray,  (UJReader reader) => new UJArray(reader)  },
            {UJToken.StartObject, (UJReader reader) => new UJObject(reader) },
            {UJToken.String,      (UJReader reader) => new UJString(reader) },
        };

        public static UJEntity Create(UJReader reader)
        { 
            if(FindNextValidToken(reader))
            {
                // With no delimiters, FindNextValidToken only returns true on a token in this map,
                // so this lookup cannot miss.
                return sm_factoryMapping[reader.TokenType](reader);
            }

            // Reached when the input ends before any value.
            return null;
        }

        public static UJEntity Create(string jsonSource)
        {
            return Create(new UJReader(new StringReader(jsonSource)));
        }

        public static bool FindNextValidToken(UJReader reader)
        { 
            return FindNextValidToken(reader, null);
        }

        public static bool FindNextValidToken(UJReader reader, HashSet<UJToken> delimiters)
        {
            while(delimiters == null || !delimiters.Contains(reader.TokenType))
            {
                if (!sm_factoryMapping.ContainsKey(reader.TokenType))
                {
                    if(!reader.Read())
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }

            return true;
        }
    }
}
