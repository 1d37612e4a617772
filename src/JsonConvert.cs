/*
 * Extension methods that turn JSON text into an object or an array, and turn an object, list or
 * array into indented JSON, all through Newtonsoft.Json with a new IsoDateTimeConverter built on
 * each call. The date format is the one the caller passes or, when none is passed, a default fixed
 * once by the static constructor, which an appSettings entry named CustomJsonDateTimeFormat can
 * replace. This class shares its name with Newtonsoft's JsonConvert, so every call into the
 * library spells out the full namespace.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Configuration;

namespace ElteTor.Aliexpress.Common.Utility
{
    public static class JsonConvert
    {
        /// <summary>
        /// json转换自定义DateTime格式
        /// 例如：new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:sszzz" }
        /// </summary>
        private static string customDateTimeFormat;

        static JsonConvert()
        {
            //定义获取时间转json默认格式
            customDateTimeFormat = "yyyy-MM-ddTHH:mm:sszzz";//yyyy-MM-ddTHH:mm:ss.ffffff+08:00            
            // The setting is read only at type initialization, so a config change made while the
            // process runs has no effect; a missing or empty value keeps the built-in default.
            string configCustomJsonDateTimeFormat = ConfigurationManager.AppSettings["CustomJsonDateTimeFormat"];
            if (!string.IsNullOrEmpty(configCustomJsonDateTimeFormat))
            {
                customDateTimeFormat = configCustomJsonDateTimeFormat;
            }
        }

        /// <summary>
        /// 获取json自定义时间格式
        /// </summary>
        /// <param name="DateTimeFormat"></param>
        /// <returns></returns>
        private static IsoDateTimeConverter GetDateTimeFormat(string DateTimeFormat)
        {
            // Building a new converter each time keeps one caller's format out of other calls. A
            // null, empty or whitespace-only argument falls back to the shared default, so
            // ToJson() without a format writes a local DateTime with its offset in zzz form, such
            // as +08:00.
            IsoDateTimeConverter timeConverter = new IsoDateTimeConverter();
            //这里使用自定义日期格式，默认是ISO8601格式     
            if (string.IsNullOrWhiteSpace(DateTimeFormat))
            {
                timeConverter.DateTimeFormat = customDateTimeFormat;
            }
            else
            {
                timeConverter.DateTimeFormat = DateTimeFormat;
            }
            return timeConverter;

        }

        /// <summary>
        /// 转换对象为Json格式数据  
        /// strJson.ParseJson<Product>();        
        /// 实例：        
        /// 1.strJson.ParseJson<Product>("yyyy-MM-ddTHH:mm:sszzz")  (方式1)      
        /// 2.strJson.ParseJson<Product>() （方式2）（使用默认格式：yyyy-MM-ddTHH:mm:sszzz） 
        /// 3.可在config下配置默认时间格式  
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strJson">Json字符串</param>
        /// <param name="DateTimeFormat">转换时间格式，例如："yyyy-MM-ddTHH:mm:ss.ffffff+08:00"</param>
        /// <returns></returns>
        public static T ParseJson<T>(this string strJson, string DateTimeFormat = null) where T : class, new()
        {
            IsoDateTimeConverter timeConverter = GetDateTimeFormat(DateTimeFormat);//设置时间转化格式
            // Only DateTime values pass through the converter, and a JSON literal null returns
            // null rather than a new T.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(strJson, timeConverter);
        }

        /// <summary>
        /// 转换对象为Json格式数组 
        /// strJson.ParseJson<Product>();        
        /// 实例：        
        /// 1.strJson.ParseJson<Product>("yyyy-MM-ddTHH:mm:sszzz")  (方式1)      
        /// 2.strJson.ParseJson<Product>() （方式2）（使用默认格式：yyyy-MM-ddTHH:mm:sszzz） 
        /// 3.可在config下配置默认时间格式  
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strJson">Json字符串</param>
        /// <param name="DateTimeFormat">转换时间格式，例如："yyyy-MM-ddTHH:mm:ss.ffffff+08:00"</param>
        /// <returns></returns>
        public static T[] ParseJsonArray<T>(this string strJson, string DateTimeFormat = null) where T : class, new()
        {
            IsoDateTimeConverter timeConverter = GetDateTimeFormat(DateTimeFormat);//设置时间转化格式
            // The JSON must be an array at the top level; an object at the root fails to
            // deserialize as T[] instead of being wrapped in a one-element array.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T[]>(strJson, timeConverter);
        }

        /// <summary>
        /// (序列化)转换对象为Json格式数据     
        /// strJson.ParseJson<Product>();        
        /// 实例：        
        /// 1.strJson.ParseJson<Product>("yyyy-MM-ddTHH:mm:sszzz")  (方式1)      
        /// 2.strJson.ParseJson<Product>() （方式2）（使用默认格式：yyyy-MM-ddTHH:mm:sszzz） 
        /// 3.可在config下配置默认时间格式  
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="DateTimeFormat">转换时间格式，例如："yyyy-MM-ddTHH:mm:ss.ffffff+08:00"</param>
        /// <returns></returns>
        public static string ToJson<T>(this T obj, string DateTimeFormat = null) where T : class, new()
        {
            IsoDateTimeConverter timeConverter = GetDateTimeFormat(DateTimeFormat);//设置时间转化格式
            // Formatting.Indented puts each member on its own indented line, and the same
            // converter writes every DateTime in the chosen format.
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, Formatting.Indented, timeConverter);
        }

        /// <summary>
        /// (序列化)转换对象为Json格式数组 
        /// strJson.ParseJson<Product>();        
        /// 实例：        
        /// 1.strJson.ParseJson<Product>("yyyy-MM-ddTHH:mm:sszzz")  (方式1)      
        /// 2.strJson.ParseJson<Product>() （方式2）（使用默认格式：yyyy-MM-ddTHH:mm:sszzz） 
        /// 3.可在config下配置默认时间格式  
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strJson">Json字符串</param>
        /// <param name="DateTimeFormat">转换时间格式，例如："yyyy-MM-ddTHH:mm:ss.ffffff+08:00"</param>
        /// <returns></returns>
        public static string ToJson<T>(this IList<T> obj, string DateTimeFormat = null) where T : class, new()
        {
            IsoDateTimeConverter timeConverter = GetDateTimeFormat(DateTimeFormat);//设置时间转化格式
            // All three ToJson overloads make the same serialize call, so the output depends only
            // on the runtime contents of the object, not on which overload the compiler binds.
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, Formatting.Indented, timeConverter);
        }

        /// <summary>
        /// (序列化)转换对象为Json格式数组 
        /// strJson.ParseJson<Product>();        
        /// 实例：        
        /// 1.strJson.ParseJson<Product>("yyyy-MM-ddTHH:mm:sszzz")  (方式1)      
        /// 2.strJson.ParseJson<Product>() （方式2）（使用默认格式：yyyy-MM-ddTHH:mm:sszzz） 
        /// 3.可在config下配置默认时间格式  
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strJson">Json字符串</param>
        /// <param name="DateTimeFormat">转换时间格式，例如："yyyy-MM-ddTHH:mm:ss.ffffff+08:00"</param>
        /// <returns></returns>
        public static string ToJson<T>(this T[] obj, string DateTimeFormat = null) where T : class, new()
        {
            IsoDateTimeConverter timeConverter = GetDateTimeFormat(DateTimeFormat);//设置时间转化格式
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, Formatting.Indented, timeConverter);
        }
    }
}
