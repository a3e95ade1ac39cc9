/*
 * Converts between comma-separated strings and string arrays, and applies a function only to
 * values that are not null.
 */
using System;
using System.Linq;

namespace Mivinex
{
    public class SConvert
    {
        /// <summary>
        /// 当不为null时转化为数组
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string[] ConvertToStringArrayIfNotNull(string p)
        {
            // Both null and "" give null, and "a,,b" splits into three entries with an empty
            // middle one.
            if (p != null && p.Length > 0)
                return p.Split(',');

            return null;
        }

        public static string ConvertToStringIfNotNull(string[] p)
        {
            // A null or empty array gives "" rather than null, so this is not an exact inverse of
            // the method above.
            if (p != null && p.Length > 0)
                return string.Join(",", p);

            return "";
        }

        /// <summary>
        /// 当不为null时执行转换
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="obj"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        public static T2 IfNotNull<T1, T2>(T1 obj, Func<T1, T2> func)
        {
            // For a value-type T1 this test always passes.
            if (obj != null)
            {
                return func(obj);
            }

            return default(T2);
        }
    }
}
