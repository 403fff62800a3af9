/*
 * Appends a four-argument format through AppendFormat with the current culture, so numbers follow
 * the machine's locale. The IConvertible constraints only narrow which argument types compile. It
 * returns the same builder, so calls can chain.
 */
using System;
using System.Globalization;
using System.Text;

namespace StringExtensions
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends format_string with {0} to {3} replaced by the arguments.
        /// </summary>
        public static StringBuilder ConcatFormat<A, B, C, D>(this StringBuilder builder, string format_string, A arg1, B arg2, C arg3, D arg4) where A : IConvertible where B : IConvertible where C : IConvertible where D : IConvertible
        {
            return builder.AppendFormat(CultureInfo.CurrentCulture, format_string, arg1, arg2, arg3, arg4);
        }
    }
}
