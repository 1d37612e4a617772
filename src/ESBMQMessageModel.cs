/*
 * Defines the JSON envelope exchanged with the broker: source, scope, expectScopes and untyped
 * data, plus an integer Event on ESBMessageModel. Incoming text first has its lower-case event key
 * renamed to "Event" so that it binds to the Event property. It is then parsed as an envelope, and
 * its data is serialized back to JSON and parsed again as T or T[], replacing data. Outgoing
 * ToJson serializes the envelope and turns the key back into lower-case "event". Parse failures
 * are logged and give null.
 */
using System;

namespace ElteTor.Aliexpress.Common.Utility
{
    /// <summary>
    /// 协议所用的实体类型 Type属性类型一定要对应
    /// </summary>
    [Serializable]
    public class MQMessageBaseModel
    {

        private string _source = "";
        public string source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }

        private string _scope = "";

        public string scope
        {
            get { return _scope; }
            set { _scope = value; }
        }

        private string[] _expectScopes = new string[]{};

        public string[] expectScopes
        {
            get { return _expectScopes; }
            set { _expectScopes = value; }
        }

        private object d;
        public object data
        {
            get { return d; }
            set { d = value; }
        }
        /// <summary>
        /// 协议数据 转于 json 字符串
        /// </summary>
        /// <returns></returns>
        protected string Json(int eventNumber)
        {
            // Removing a newline plus two spaces flattens the first indentation level. Output
            // starting {"Event":1 has '{', '"' and 'E' trimmed to vent":1, and the prefix {"e
            // restores {"event":1. Otherwise, for example with {"source":"a"}, the key is
            // prepended as {"event":5,"source":"a"}.
            string jsonStr = JsonConvert.ToJson(this, null).Replace(Environment.NewLine + "  ", "");
            if (jsonStr.IndexOf("{\"Event\":") == 0)
                return ("{\"e" + jsonStr.TrimStart(new char[] { '{', '\"', 'E' }));
            else
                return ("{\"event\":" + eventNumber + "," + jsonStr.TrimStart(new char[] { '{' }));
        }
    }

    /// <summary>
    /// 中间件情况下用的协议
    /// </summary>
    public class ESBMessageModel : MQMessageBaseModel
    {

        /// <summary>
        /// 过滤非标送数据
        /// 之前中间件上传的不正确
        /// </summary>
        /// <param name="receiverContent"></param>
        /// <returns></returns>
        public static string GetMessageModel(string receiverContent)
        {
            // Renames only the first "event": key, preferring the double-quoted form when both
            // forms appear. The 8 replaced characters are the key with its quotes and colon, so
            // {'event':3} becomes {"Event":3}. A key already spelled "Event" is left alone, and
            // null or empty input gives null.
            if (!string.IsNullOrEmpty(receiverContent))
            {
                int doubleQuotedIndex = receiverContent.IndexOf("\"event\":");
                int singleQuotedIndex = receiverContent.IndexOf("'event':");
                if (doubleQuotedIndex > -1 || singleQuotedIndex > -1)
                {
                    if (doubleQuotedIndex > -1)
                    {
                        receiverContent = receiverContent.Substring(0, doubleQuotedIndex) + "\"Event\":" +
                        receiverContent.Substring(doubleQuotedIndex + 8);
                    }
                    else
                    {
                        if (singleQuotedIndex > -1)
                        {
                            receiverContent = receiverContent.Substring(0, singleQuotedIndex) + "\"Event\":" +
                            receiverContent.Substring(singleQuotedIndex + 8);
                        }
                    }
     
                }

                return receiverContent;
            }
            return null;
        }


        /// <summary>
        /// 反序列化 终端用户数据
        /// </summary>
        /// <returns></returns>
        public static ESBMessageModel GetMessageModel<T>(string receiverContent, string customDateTimeFormat = null)
            where T : class, new()
        {
            try
            {
                // receiverContent is reassigned here, so the error log shows the renamed text
                // rather than the text as received.
                receiverContent = GetMessageModel(receiverContent);

                ESBMessageModel esbItem = JsonConvert.ParseJson<ESBMessageModel>(receiverContent, customDateTimeFormat);
                // data comes out of the envelope parse untyped, so it is serialized again and
                // reparsed as T with the same date format.
                string json = JsonConvert.ToJson(esbItem.data, customDateTimeFormat);
                T data = JsonConvert.ParseJson<T>(json, customDateTimeFormat);
                esbItem.data = data;

                return esbItem;
            }
            catch (Exception exp)
            {
                Common.Utility.Log.Write("解释出协议中的数据 出错 GetMessageModel<T>(string receiverContent) where T : class,new() 数据如下:\r\n" + receiverContent);
                Common.Utility.Log.WriteError(exp, "解释出协议中的数据 出错 GetMessageModel<T>(string receiverContent) where T : class,new() ");
                return null;
            }

        }

        /// <summary>
        /// 反序列化 终端用户数据 Array格式
        /// </summary>
        /// <returns></returns>
        public static ESBMessageModel GetMessageModelArray<T>(string receiverContent, string customDateTimeFormat = null)
            where T : class, new()
        {
            try
            {
                receiverContent = GetMessageModel(receiverContent);

                ESBMessageModel esbItem = JsonConvert.ParseJson<ESBMessageModel>(receiverContent, customDateTimeFormat);
                string json = JsonConvert.ToJson(esbItem.data, customDateTimeFormat);
                // Same round trip, but the data JSON must be an array and yields T[].
                T[] data = JsonConvert.ParseJsonArray<T>(json, customDateTimeFormat);
                esbItem.data = data;

                return esbItem;
            }
            catch (Exception exp)
            {
                Common.Utility.Log.Write("解释出协议中的数据 出错 GetMessageModelArray<T>(string receiverContent) where T : class,new() 数据如下:\r\n" + receiverContent);
                Common.Utility.Log.WriteError(exp, "解释出协议中的数据 出错 GetMessageModelArray<T>(string receiverContent) where T : class,new() ");
                return null;
            }

        }


        public static T GetUserEntity<T>(string receiverContent, string customDateTimeFormat = null)
            where T : class, new()
        {
            // GetMessageModel<T> already logs and swallows parse errors, so both a bad message and
            // a message without data give null here.
            ESBMessageModel model = GetMessageModel<T>(receiverContent,customDateTimeFormat);
            if (null != model && null != model.data)
            {
                return model.data as T;
            }
            return null;
        }

        public static T[] GetUserEntityArray<T>(string receiverContent, string customDateTimeFormat = null)
            where T : class, new()
        {
            ESBMessageModel model = GetMessageModelArray<T>(receiverContent, customDateTimeFormat);
            if ((null != model) && null != model.data)
            {
                return model.data as T[];
            }
            return null;
        }

        private int _event;
        public int Event
        {
            get { return _event; }
            set { _event = value; }
        }
        /// <summary>
        /// The Event value is used only when the serialized text does not already start with the
        /// Event key. Otherwise that key is just renamed in place.
        /// </summary>
        public string ToJson()
        {
            return Json(this.Event);
        }
    }


}
