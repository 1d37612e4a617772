/*
 * Checks CommonConfig, SysPathBaseClass and SyncFrequencyConfig against the test run's settings.
 * IsTest must read as false, and SysPath must be the folder that holds the library dll. The tests
 * also cover the morning and afternoon intervals read for each API, and the waits that
 * GetConfIntervalSeconds derives from a last run time. Several expectations depend on the wall
 * clock, so those assertions branch on whether the current hour is before 13.
 */
using System;
using System.IO;
using Xunit;

namespace ElteTor.Aliexpress.Common.Utility.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void IsTestIsOffWhenTheSettingSaysFalse()
        {
            Assert.False(CommonConfig.IsTest);
        }

        [Fact]
        public void SysPathIsTheProgramFolder()
        {
            Assert.EndsWith("\\", SysPathBaseClass.SysPath);
            Assert.True(File.Exists(SysPathBaseClass.SysPath + "ElteTor.Aliexpress.Common.Utility.dll"));
        }

        [Fact]
        public void GetModelConfigSplitsMorningAndAfternoonSeconds()
        {
            // GetOrderList has separate values in the settings: 60 seconds for the morning and 120
            // for the afternoon.
            SyncFrequencyModel model = SyncFrequencyConfig.GetModelConfig("GetOrderList");
            Assert.Equal("GetOrderList", model.APIName);
            Assert.Equal(60, model.IntervalSeconds);
            Assert.Equal(120, model.PMIntervalSeconds);

            // GetBadList must give a morning of 0 next to an afternoon of 30, while GetAllDayList
            // gives one value of 90 for both halves of the day.
            SyncFrequencyModel bad = SyncFrequencyConfig.GetModelConfig("GetBadList");
            Assert.Equal(0, bad.IntervalSeconds);
            Assert.Equal(30, bad.PMIntervalSeconds);

            SyncFrequencyModel allDay = SyncFrequencyConfig.GetModelConfig("GetAllDayList");
            Assert.Equal(90, allDay.IntervalSeconds);
            Assert.Equal(90, allDay.PMIntervalSeconds);

            // An API with no setting gives zero for both intervals instead of throwing.
            SyncFrequencyModel missing = SyncFrequencyConfig.GetModelConfig("NoSuchApi");
            Assert.Equal(0, missing.IntervalSeconds);
            Assert.Equal(0, missing.PMIntervalSeconds);
        }

        [Fact]
        public void GetConfIntervalSecondsWaitsForWhatIsLeftOfTheInterval()
        {
            DateTime now = DateTime.Now;
            var model = new SyncFrequencyModel { IntervalSeconds = 60 };
            // The wait comes back in milliseconds. Here 20 of the 60 seconds have passed, so a
            // morning call expects about 40000 ms.
            int wait = SyncFrequencyConfig.GetConfIntervalSeconds(now.AddSeconds(-20), model);
            // An afternoon set to zero is skipped until 23:59:59.
            if (now.Hour < 13)
                Assert.InRange(wait, 40000, 41000);
            else
                Assert.InRange(wait, (now.Date.AddSeconds(86399) - now).TotalMilliseconds - 3000, (now.Date.AddSeconds(86399) - now).TotalMilliseconds);
            // The call leaves the model's afternoon value at 0 rather than filling it in from the
            // morning value.
            Assert.Equal(0, model.PMIntervalSeconds);

            var passed = new SyncFrequencyModel { IntervalSeconds = 60, PMIntervalSeconds = 60 };
            // When more than the interval has passed (90 s against 60 s), the wait is a fixed 1000
            // ms, not zero or a negative number.
            Assert.Equal(1000, SyncFrequencyConfig.GetConfIntervalSeconds(DateTime.Now.AddSeconds(-90), passed));
            // A model with both values at 0 gives 864000000 ms, which is ten days.
            Assert.Equal(864000000, SyncFrequencyConfig.GetConfIntervalSeconds(DateTime.Now, new SyncFrequencyModel()));
        }

        [Fact]
        public void GetConfIntervalSecondsSkipsAMorningSetToZero()
        {
            DateTime now = DateTime.Now;
            var model = new SyncFrequencyModel { IntervalSeconds = 0, PMIntervalSeconds = 60 };
            int wait = SyncFrequencyConfig.GetConfIntervalSeconds(now, model);
            // With the morning set to 0, a morning call waits until 13:00 (within 3 s), and an
            // afternoon call waits the 60-second afternoon interval.
            if (now.Hour < 13)
                Assert.InRange(wait, (now.Date.AddHours(13) - now).TotalMilliseconds - 3000, (now.Date.AddHours(13) - now).TotalMilliseconds);
            else
                Assert.InRange(wait, 60000, 61000);
        }
    }
}
