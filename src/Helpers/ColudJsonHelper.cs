/*
 * Wraps Newtonsoft.Json so that every call here shares one lazily created settings object that
 * omits null values. Each public method calls InitSettings first and then passes those settings to
 * JsonConvert.
 */
using Newtonsoft.Json;
using System;

namespace LCT.Utils.Helpers
{
    /// <summary>
    /// json序列化封装类
    /// </summary>
    public static class ColudJsonHelper
    {


        /// <summary>
        /// Shared by all methods. It stays null until the first InitSettings call creates it.
        /// </summary>
        private static Newtonsoft.Json.JsonSerializerSettings jsetting = null;
        /// <summary>
        /// 序列化对象
        /// </summary>
        /// <param name="obj">要序列化的对象</param>
        /// <param name="formatting">格式 1-Indented,0-None</param>
        /// <returns></returns>
        public static string SerializeObject(object obj, int formatting = (int)Newtonsoft.Json.Formatting.Indented)
        {
            InitSettings();
            // Only 1 (Indented) gives indented output. Zero or any other number, such as 5, falls
            // through to compact Formatting.None.
            if (formatting == (int)Newtonsoft.Json.Formatting.Indented)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented, jsetting);

            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None, jsetting);

        }

        /// <summary>
        /// 反序列化对象
        /// </summary>
        /// <param name="json">object序列化后字符串</param>
        /// <param name="type">对象类型</param>
        /// <returns></returns>
        public static object DeserializeObject(string json,Type type)
        {
            InitSettings();
            return Newtonsoft.Json.JsonConvert.DeserializeObject(json, type, jsetting);
        }
        /// <summary>
        /// 反序列化对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json">对象序列化的字符串</param>
        /// <returns></returns>
        public static T DeserializeObject<T>(string json)
        {
            // A null string returns default(T), such as null for classes or 0 for int, without
            // reaching JsonConvert.
            if (json == null) return default(T);
            InitSettings();
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json, jsetting);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private static void InitSettings()
        {
            if (jsetting == null)
                jsetting = new Newtonsoft.Json.JsonSerializerSettings();
            // This is set on every call, not only at creation, so null values are ignored each
            // time.
            jsetting.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore; //忽略空值   
        }
    }
}
