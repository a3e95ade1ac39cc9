/*
 * Provides JSON helpers built on JavaScriptSerializer, and each call creates a new serializer
 * whose size limit comes from the shared MaxJsonLength field. AppendValueToJSONArrStr reads a JSON
 * array, adds a value only if it is not already present, and writes the array back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace Mivinex.Serializable
{
    public static class JsonHelper
    {
        /// <summary>
        /// 设置最大序列化数据的长度为48M 
        /// 序列化汉字时会将汉字转换为unicode码，故设为48M足够了
        /// </summary>
        public static int MaxJsonLength = 48 * 1024 * 1024;

        public static T1 Deserialize<T1>(this string jsonString)
        {
            return new JavaScriptSerializer() { MaxJsonLength = MaxJsonLength }.Deserialize<T1>(jsonString);
        }

        public static string Serialize(this object obj)
        {
            return new JavaScriptSerializer() { MaxJsonLength = MaxJsonLength }.Serialize(obj);
        }

        /// <summary>
        /// 避免重复的基础数据
        /// </summary>
        /// <param name="jsonArrStr"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string AppendValueToJSONArrStr(string jsonArrStr, object val)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            js.MaxJsonLength = JsonHelper.MaxJsonLength;

            // A null or empty input is treated as an empty array.
            string arrStr = string.IsNullOrEmpty(jsonArrStr) ? "[]" : jsonArrStr;
            var ary = js.Deserialize<object[]>(arrStr);
            List<object> lst = ary.ToList();
            // Contains compares boxed values with Equals, so a match needs the same runtime type
            // that the deserializer produced for the element.
            if (!lst.Contains(val))
                lst.Add(val);
            return js.Serialize(lst.ToArray());
        }
    }
}
