using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;//regex

namespace ElteTor.Aliexpress.Common.Utility
{
	/// <summary>
    /// 异常模块
	/// </summary>
	public class ExceptionFun
	{
        /// <summary>
        /// 最终抛出异常
        /// </summary>
        /// <param name="ex"></param>
        public static Exception GetBaseException(Exception ex)
        {
            // ex must not be null. Returns the innermost exception, or ex itself when there is no
            // inner one.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex;
        }

        /// <summary>
        /// 字符拼接 2个字符素组
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static string[] CrossJoin(string[] left, string[] right)
        {
            // Joins every left item with every right item. Commas are trimmed, so empty parts
            // collapse, e.g. {"a",""} x {"1"} gives "a,1" and "1".
            return left.SelectMany(leftItem => right, (leftItem, rightItem) => string.Format("{0},{1}", leftItem, rightItem).Trim(',')).ToArray();
        }

        private static Dictionary<string, string> HtmlImageFieldSrcDict(List<string> fields)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            foreach (string s in fields)
            {
                // Maps each tag to the last src value found in it, lowercased. Only tags with at
                // least one src outside the fixed host prefix are included.
                Regex regex = new Regex("(src)=[\"|\\']([\\s\\S]*?)[\"|\\']", RegexOptions.IgnoreCase);

                MatchCollection matches = regex.Matches(s);

                string srcValue = "";
                int iCount = 0;
                for (int i = 0; i < matches.Count; i++)
                {
                    string strMatch = matches[i].Value.ToLower();

                    // Only the double-quoted src=" form is stripped. GetHtmlImageFields has
                    // already turned single quotes into double quotes.
                    srcValue = strMatch.Replace(" ", "").Replace("src=\"", "").TrimEnd('\"');
                    if (!srcValue.StartsWith("http://hz00.i.aliimg.com"))
                        iCount++;
                }

                if (iCount > 0)
                    dict[s] = srcValue;

            }

            return dict;
        }

        /// <summary>
        /// 获得 image 对象
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static List<string> GetHtmlImageFields(string str)
        {
            List<string> imgLst = new List<string>();
            Regex regex = new Regex("<img[^>]+?src=[\"|\\']([\\s\\S]+?)[\"|\\'][^>]*\\>", RegexOptions.IgnoreCase);

            MatchCollection matches = regex.Matches(str);

            for (int i = 0; i < matches.Count; i++)
            {
                // Quotes are normalized to double so that the src stripping handles single-quoted
                // attributes.
                imgLst.Add(matches[i].Value.Replace("'", "\""));
            }

            return imgLst;
        }

        /// <summary>
        /// 获得 image 对象 src 对应表
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetHtmlImageFieldSrcDict(string html)
        {
            List<string> imgStr = ExceptionFun.GetHtmlImageFields(html);

            return HtmlImageFieldSrcDict(imgStr);
        }

        /// <summary>
        /// 正则 匹配相应的 html code
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string RepHtmlImageSrc(string html)
        {
            string newHtml = html;
            List<string> imgStr = ExceptionFun.GetHtmlImageFields(newHtml);

            Dictionary<string, string> dict = HtmlImageFieldSrcDict(imgStr);

            foreach (string key in dict.Keys)
            {
                // Whole tags are removed, along with every identical occurrence of them, whichever
                // quotes they use in the HTML (the keys hold double quotes only). Tags whose every
                // src uses the fixed host prefix are kept.
                newHtml = Regex.Replace(newHtml, Regex.Escape(key).Replace("\"", "[\"']"), "");
            }

            return newHtml;
        }
    }
}
