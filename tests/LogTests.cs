/*
 * Tests the static Log writer and the WinServiceController launcher. Log writes run on a
 * background thread held in a private static field, so the helpers either join that thread or poll
 * the target file until the expected text appears. Tests point LogWritePath at a temporary root
 * and restore it afterwards. Settings are read in a separate AppDomain that has its own
 * configuration file. A ConsoleService stub counts starts and stops in static fields, which shows
 * how the launcher reacts to start options and to a failing start.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Xunit;

// The logger and the service launcher share static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElteTor.Aliexpress.Common.Utility.Tests
{
    public class LogTests
    {
        internal static void WaitForWriter()
        {
            // The writer thread is read by reflection; when the field is null there is nothing to
            // join.
            var writer = (Thread)typeof(Log).GetField("writerThread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (writer != null)
                writer.Join();
        }

        internal static string WaitForFile(string file, string text)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, because lines reach the file
            // asynchronously.
            for (int i = 0; i < 100; i++)
            {
                if (File.Exists(file))
                {
                    string content = FileReadWrite.FileStreamStreamRead(file);
                    if (content.Contains(text))
                        return content;
                }
                Thread.Sleep(100);
            }
            throw new System.TimeoutException(file + " has no " + text);
        }

        [Fact]
        public void WritesDailyFilesRollsOverAndRemovesOldMonths()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
            string old = root + "Log/2000-01";
            Directory.CreateDirectory(old);
            Directory.CreateDirectory(root + "Log/keep");
            // Once the last writer has finished, an hour passes since the last cleanup.
            WaitForWriter();
            // Setting the private hour to -1 makes the next write see a changed hour, which lets
            // the old month folder be removed below.
            typeof(Log).GetField("logHour", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
            string before = Log.LogWritePath;
            Log.LogWritePath = root;
            // These differ from the 20 MB default shown in the settings test, so they come from
            // this test domain's configuration.
            Assert.Equal(2000, Log.LogFileMaxLength);
            Assert.Equal(30, Log.LogFileSaveMaxTime);

            DateTime now = DateTime.Now;
            // Daily files sit in a yyyy-MM folder and are named by the day number followed by the
            // log type, for example 05OperationHintMemorize.text.
            string day = root + "Log/" + now.ToString("yyyy-MM") + "/" + now.ToString("dd");
            Log.Write("hint line");
            string content = WaitForFile(day + "OperationHintMemorize.text", "hint line");
            Assert.Contains("正常的业务提示性日志记录", content);
            Assert.False(Directory.Exists(old));
            Assert.True(Directory.Exists(root + "Log/keep"));

            Log.WriteError(new Exception("outer", new InvalidOperationException("inner cause")), "while testing");
            content = WaitForFile(day + "ErrorMemorize.text", "inner cause");
            Assert.Contains("while testing", content);
            // Only the innermost exception's message and the context text are logged; the outer
            // message is not.
            Assert.DoesNotContain("outer", content);

            // 2100 characters exceed the 2000 limit, so the next audit entry goes to a file with
            // suffix 1 that does not hold the big entry.
            string big = new string('x', 2100);
            Log.Write(big, LogMemorizeType.OperationAuditLog);
            WaitForFile(day + "OperationAuditLog.text", big);
            Log.Write("after rollover", LogMemorizeType.OperationAuditLog);
            Assert.DoesNotContain(big, WaitForFile(day + "OperationAuditLog1.text", "after rollover"));

            // Joining before restoring the path keeps a queued line from landing in the folder
            // deleted next.
            WaitForWriter();
            Log.LogWritePath = before;
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Runs inside the other domain and passes the values back through SetData, since only the
        /// data slots cross the boundary here.
        /// </summary>
        private static void ReadLogSettings()
        {
            AppDomain.CurrentDomain.SetData("max", Log.LogFileMaxLength);
            AppDomain.CurrentDomain.SetData("days", Log.LogFileSaveMaxTime);
        }

        [Fact]
        public void SettingsThatAreNoNumbersKeepTheDefaults()
        {
            string config = Path.GetTempFileName();
            File.WriteAllText(config, "<configuration><appSettings><add key=\"LogFileMaxLength\" value=\"big\" />"
                + "<add key=\"LogFileSaveMaxTime\" value=\"month\" /></appSettings></configuration>");
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain("settings", null, setup);
            try
            {
                domain.DoCallBack(ReadLogSettings);
                // 20 MB is the fallback when the length setting is not a number, and the day count
                // falls back to 30.
                Assert.Equal(1024 * 1024 * 20, domain.GetData("max"));
                Assert.Equal(30, domain.GetData("days"));
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }
    }

    /// <summary>
    /// Start counts calls and throws when Fail is set, and OnStop counts stops; the counters are
    /// static because the test never holds the instance the launcher uses.
    /// </summary>
    public class ConsoleService : ServiceBase, IServiceController
    {
        public static int Started;
        public static int Stopped;
        public static bool Fail;

        public void Start()
        {
            Started++;
            if (Fail)
                throw new InvalidOperationException("cannot start");
        }

        protected override void OnStop()
        {
            Stopped++;
        }
    }

    public class WinServiceControllerTests
    {
        [Fact]
        public void StartOptionCreatesAndStartsTheService()
        {
            ConsoleService.Fail = false;
            int started = ConsoleService.Started;
            // The short and long start options, in either case, each start the service once.
            WinServiceController.State<ConsoleService>("ConsoleService", new[] { "-S" });
            WinServiceController.State<ConsoleService>("ConsoleService", new[] { "-start" });
            Assert.Equal(started + 2, ConsoleService.Started);
        }

        [Fact]
        public void AFailedStartStopsTheService()
        {
            // A throwing Start must lead to exactly one stop and a logged line that contains the
            // exception message.
            ConsoleService.Fail = true;
            int stopped = ConsoleService.Stopped;
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
            string before = Log.LogWritePath;
            Log.LogWritePath = root;
            WinServiceController.State<ConsoleService>("ConsoleService", new[] { "-s" });
            Assert.Equal(stopped + 1, ConsoleService.Stopped);
            ConsoleService.Fail = false;

            // The failure is logged.
            DateTime now = DateTime.Now;
            LogTests.WaitForFile(root + "Log/" + now.ToString("yyyy-MM") + "/" + now.ToString("dd") + "OperationHintMemorize.text", "cannot start");
            LogTests.WaitForWriter();
            Log.LogWritePath = before;
            Directory.Delete(root, true);
        }
    }
}
