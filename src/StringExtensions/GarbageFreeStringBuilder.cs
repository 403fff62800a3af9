using System;
using System.Text;

namespace StringExtensions
{
    /// <summary>
    /// Every overload funnels into the four-argument version, which fills unused slots with int 0.
    /// </summary>
    public static class GarbageFreeStringBuilder
    {
        // I kept this as a thread static because you never know when you want to do
        // string stuff on another thread. At first I just appended to clear the 
        // builder but it has been tested that over time a single builder goes up in
        // memory. So every time we need to print a new string we just need to clear
        // out the existing builder and reappend the data. If we want to keep track
        // of up to 100 strings how much memory would that be? If our base lenghts
        // were only 10 (which is small) then 500ish bytes over 100 means 50000 bytes in memory
        // Over time this will grow bigger if we print longer strings and keep track over the frame.
        // only for one strings
        // I'm also shooting for efficeny not necessarily memory. I'd rather 100% of the app
        // be garbage free than 90% and not know why. So this 50kb hit is unfortunate but justified.
        [ThreadStatic]
        private static StringBuilder s_stringBuilder = new StringBuilder();

        public static string Format<A>(string format_string, A arg1) where A : IConvertible
        {
            return Format(format_string, arg1, 0, 0, 0);
        }

        public static string Format<A, B>(string format_string, A arg1, B arg2) where A : IConvertible where B : IConvertible
        {
            return Format(format_string, arg1, arg2, 0, 0);
        }

        public static string Format<A, B, C>(string format_string, A arg1, B arg2, C arg3) where A : IConvertible where B : IConvertible where C : IConvertible
        {
            return Format(format_string, arg1, arg2, arg3, 0);
        }
        
        public static string Format<A, B, C, D>(string format_string, A arg1, B arg2, C arg3, D arg4) where A : IConvertible where B : IConvertible where C : IConvertible where D : IConvertible
        {
            // A ThreadStatic initializer runs only on the first thread to touch the class. Every
            // other thread sees null here, so each one creates its own builder lazily.
            if (s_stringBuilder == null)
                s_stringBuilder = new StringBuilder();
            // Setting Length to 0 empties the builder but keeps its capacity, so it is reused
            // rather than reallocated.
            s_stringBuilder.Length = 0;
            s_stringBuilder.ConcatFormat(format_string, arg1, arg2, arg3, arg4);
            // The result is a separate string, so the next call can overwrite the shared builder
            // without changing it.
            return s_stringBuilder.ToString();
        }
    }
}
