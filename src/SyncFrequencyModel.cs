/*
 * Carries one API's sync settings: its name and two intervals in seconds, one for before 13:00 and
 * one for after. SyncFrequencyConfig treats 0 as no collection in that half of the day.
 */
namespace ElteTor.Aliexpress.Common.Utility
{
    public class SyncFrequencyModel
    {
        string apiName;

        //下午之前的同步间隔秒数
        int intervalSeconds;

        /// <summary>
        /// The afternoon interval. GetModelConfig copies the morning value here when only one value
        /// is configured.
        /// </summary>
        int pmIntervalSeconds;

        /// <summary>
        /// API名称
        /// </summary>
        public string APIName
        {
            get { return apiName; }
            set { apiName = value; }
        }

        /// <summary>
        /// 下午之前的同步间隔秒数
        /// </summary>
        public int IntervalSeconds
        {
            get { return intervalSeconds; }
            set { intervalSeconds = value; }
        }

        /// <summary>
        /// 下午之后的同步间隔秒数
        /// </summary>
        public int PMIntervalSeconds
        {
            get { return pmIntervalSeconds; }
            set { pmIntervalSeconds = value; }
        }
    }
}
