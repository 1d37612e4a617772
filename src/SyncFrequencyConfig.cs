/*
 * Computes the wait before the next call to a synchronised API from per-API morning and afternoon
 * intervals kept in appSettings. GetModelConfig builds a SyncFrequencyModel from configuration.
 * GetConfIntervalSeconds combines that model with the start time of the previous run to produce
 * the delay. Despite the method's name, every value it returns is in milliseconds. Local hour 13
 * separates the morning interval from the afternoon one.
 */
using System;

namespace ElteTor.Aliexpress.Common.Utility
{
    /// <summary>
    /// 同步API调用频率设置类
    /// </summary>
    public class SyncFrequencyConfig
    {
        public static int GetConfIntervalSeconds(DateTime begin, SyncFrequencyModel sm)
        {
            DateTime dtNow = DateTime.Now;
            // Whole seconds elapsed since the previous run began, compared below against the
            // interval for the current half of the day.
            int s= (int)(dtNow - begin).TotalSeconds;

            if (sm.IntervalSeconds == 0 && sm.PMIntervalSeconds == 0)
            {
                //未设置时间时，10天后再调用此API
                return 864000000;
            }
            //当前时间小于下午一点
            if (dtNow.Hour < 13)
            {
                if (sm.IntervalSeconds == 0)
                {
                    //设置为0表示下午之前不再采集，程序有时调用到下午一点，开始采集
                    DateTime pmBegin = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 13, 0, 0);
                    // Example: at 09:30 this is 12600 s, so 12600000 ms is returned and the next
                    // run falls at 13:00.
                    int second = (int)(pmBegin - dtNow).TotalSeconds;
                    return second * 1000;
                }
                // The interval has already passed, so the next run comes after about one second.
                if (s > sm.IntervalSeconds)
                {
                    return 1000;
                }

                // Example: IntervalSeconds 600 with 240 s elapsed gives 1000 + 360 * 1000 = 361000
                // ms.
                return 1000 + (sm.IntervalSeconds - s) * 1000;
            }
            else
            {
                if (sm.PMIntervalSeconds==0)
                {
                    //设置为0表示下午不再采集，程序有时调用到第二天零点，开始采集
                    DateTime pmBegin = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 23, 59, 59);
                    // The target is 23:59:59 today, one second short of midnight. Example: at
                    // 20:00 the result is 14399000 ms.
                    int second = (int)(pmBegin - dtNow).TotalSeconds;
                    return second * 1000;
                }
                if (s > sm.PMIntervalSeconds)
                {
                    return 1000;
                }

                return 1000 + (sm.PMIntervalSeconds - s) * 1000;
            }
        }

        /// <summary>
        /// The appSettings value under the API name has the form "morning|afternoon" in seconds; a
        /// morning-only value covers the whole day. A missing key or an unparsable part leaves that
        /// interval at 0.
        /// </summary>
        public static SyncFrequencyModel GetModelConfig(string apiName)
        {
            SyncFrequencyModel model = new SyncFrequencyModel();
            model.APIName = apiName;
            string value = System.Configuration.ConfigurationManager.AppSettings[apiName];
            if (!string.IsNullOrEmpty(value))
            {
                string[] list = value.Split('|');

                if (list.Length > 0)
                {
                    int config = 0;
                    int.TryParse(list[0],out config);
                    model.IntervalSeconds = config;
                    model.PMIntervalSeconds = config;
                    if (list.Length>1)
                    {
                        int pmConfig = 0;
                        int.TryParse(list[1], out pmConfig);
                        model.PMIntervalSeconds = pmConfig;
                    }
                }
            }
            return model;
        }
    }
}
