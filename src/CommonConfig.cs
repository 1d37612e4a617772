/*
 * Exposes the IsTest flag, read from the IsTest app setting, and a fixed SiteInfoID of 26.
 */
using System;
using System.Configuration;

namespace ElteTor.Aliexpress.Common.Utility
{
    public static class CommonConfig
    {
        /// <summary>
        /// 是否测试站？
        /// </summary>
        public static bool IsTest
        {
            get
            {
                string isTest = System.Configuration.ConfigurationManager.AppSettings["IsTest"];

                // A missing setting counts as test, as does "true" in any casing. Any other value,
                // including an empty one, means false.
                if (isTest == null || isTest.ToLower() == "true")
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// 当前数据应用 站点ID
        /// </summary>
        public static int SiteInfoID = 26;
    }
}
