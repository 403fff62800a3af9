// Stand-in for what renders, plays sound, does physics or talks to a network: each such call is recorded
// here as one line, so a check can read it back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public static class Recorder
    {
        private static readonly List<string> s_calls = new List<string>();

        static Recorder()
        {
            Player.Resetting += s_calls.Clear;
        }

        // The recorded calls, oldest first, as "Type.Member(argument, ...)".
        public static IList<string> Calls
        {
            get { return s_calls.AsReadOnly(); }
        }

        internal static void Add(string call, params object[] arguments)
        {
            string[] parts = new string[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                parts[i] = Format(arguments[i]);
            }
            s_calls.Add(call + "(" + string.Join(", ", parts) + ")");
        }

        private static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }
            Object obj = value as Object;
            if ((object)obj != null)
            {
                return obj.name;
            }
            Type type = value.GetType();
            // An engine struct shows its public fields; one without any (a NetworkPlayer) shows its ToString.
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Assembly == typeof(Object).Assembly && type.GetFields(BindingFlags.Instance | BindingFlags.Public).Length > 0)
            {
                FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
                string[] parts = new string[fields.Length];
                for (int i = 0; i < fields.Length; i++)
                {
                    parts[i] = Format(fields[i].GetValue(value));
                }
                return "(" + string.Join(", ", parts) + ")";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
