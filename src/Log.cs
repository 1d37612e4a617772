/*
 * Background file logger. Write and WriteError wrap each message in a LogInfo, queue it under a
 * lock and start a worker thread when none is alive. The worker deletes expired month folders and
 * day files when the clock hour differs from the one recorded at the last cleanup. It then drains
 * the queue, appending each entry with a header line to a file under LogWritePath plus Log/, named
 * by month folder, day and log type. A day file that grows past LogFileMaxLength sends later
 * entries to numbered sibling files.
 */
using System.Configuration;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System;

namespace ElteTor.Aliexpress.Common.Utility
{
    /// <summary>
    /// 历史日志记录
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Hour of the last cleanup. The starting value of -1 matches no hour, so the first worker
        /// always cleans up. Only the hour is compared, so the same hour on a later day counts as
        /// unchanged.
        /// </summary>
        private static int logHour = -1;
        /// <summary>
        /// Enqueue and Dequeue on this queue both happen inside lock(logQueue).
        /// </summary>
        private static Queue<LogInfo> logQueue = new Queue<LogInfo>();
        /// <summary>
        /// The current worker, or null once a worker has found the queue empty; it is set only
        /// inside the queue lock.
        /// </summary>
        private static Thread writerThread = null;

        /// <summary>
        /// Configuration values that fail to parse leave the field at its default.
        /// </summary>
        static Log()
        {
            #region 获取LogFileMaxLength日志文件大小，默认为20MB
            // Static field initializers run before this body, so values parsed from config
            // overwrite the defaults rather than being reset by them.
            int configValue;
            string configLogFileMaxLength = ConfigurationManager.AppSettings["LogFileMaxLength"];
            if (!string.IsNullOrEmpty(configLogFileMaxLength))
            {
                if (Int32.TryParse(configLogFileMaxLength, out configValue)) _LogFileMaxLength = configValue;
            }

            string configLogFileSaveMaxTime = ConfigurationManager.AppSettings["LogFileSaveMaxTime"];
            if (!string.IsNullOrEmpty(configLogFileSaveMaxTime))
            {
                if (Int32.TryParse(configLogFileSaveMaxTime, out configValue)) _LogFileSaveMaxTime = configValue;
            }
            #endregion
        }

        #region Property内存变量定义
        /// <summary>
        /// Size in bytes that a day file may reach before it rolls over; 1024*1024*20 is 20 MB,
        /// compared against FileInfo.Length.
        /// </summary>
        private static int _LogFileMaxLength = 1024 * 1024 * 20;
        /// <summary>
        /// 日志文件最大值,根据配置文件取，默认为20M
        /// </summary>
        public static int LogFileMaxLength
        {
            get { return _LogFileMaxLength; }
            set { _LogFileMaxLength = value; }
        }

        /// <summary>
        /// Number of days kept; DeleteExpiredLogFiles subtracts it from the current time to get the
        /// cutoff.
        /// </summary>
        private static int _LogFileSaveMaxTime = 30;
        /// <summary>
        /// 日志文件最长保存天数，根据配置文件取，默认为30天
        /// </summary>
        public static int LogFileSaveMaxTime
        {
            get { return _LogFileSaveMaxTime; }
            set { _LogFileSaveMaxTime = value; }
        }

        /// <summary>
        /// Root for log files. Log/ is appended directly to it, so the value needs a trailing path
        /// separator.
        /// </summary>
        private static string _sLogWritePath = SysPathBaseClass.SysPath;
        /// <summary>
        /// 日志文件存储根节点（物理）
        /// </summary>
        public static string LogWritePath
        {
            set
            {
                lock (_sLogWritePath)
                {
                    _sLogWritePath = value;
                }
            }
            get
            {
                return _sLogWritePath;
            }
        }
        #endregion

        #region 方法
        #region 记录日志
        /// <summary>
        /// 记录日志，类型为：操作提示
        /// </summary>
        /// <param name="sLogString">日志内容</param>
        public static void Write(string sLogString)
        {
            Write(sLogString, LogMemorizeType.OperationHintMemorize);
        }

        ///<Summary>
        /// 记录日志，类型为：错误异常
        /// </Summary>
        public static void WriteError(Exception ex, string operationContent = null)
        {
            // Only the innermost exception's message and stack trace are logged, so the messages
            // of the wrapping exceptions are lost; ex must not be null.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            Write((operationContent == null ? "" : operationContent + "\r\n") + ex.Message + "\r\n" + ex.StackTrace, LogMemorizeType.ErrorMemorize);
        }

        ///<Summary>
        /// 记录日志str是提示作用
        /// </Summary>
        /// <param name="elogMType">日志内容类型__LogMemorizeType枚举</param>
        /// <param name="slogValue">日志内容</param>
        public static void Write(string slogValue, LogMemorizeType elogMType)
        {
            try
            {
                LogInfo logInfo = new LogInfo();
                logInfo.LogString = slogValue;
                logInfo.LogMType = elogMType;
                // The time is taken when the caller writes, not when the worker does, so the file
                // name and the header reflect the moment of the call.
                logInfo.LogTime = DateTime.Now;
                lock (logQueue)
                {
                    logQueue.Enqueue(logInfo);
                    // A new worker starts whenever the last one has found the queue empty or ended,
                    // so a worker that has finished draining is replaced on the next write. One
                    // that waits for this lock is still alive, so no second worker appends to the
                    // same file at the same time.
                    if (writerThread == null || !writerThread.IsAlive)
                    {
                        writerThread = new Thread(AutoDeleteOldLogAndWriteLogFile);
                        writerThread.Start();
                    }
                }
            }
            catch
            {
                // If creating or starting the thread throws, the queue is drained on the caller's
                // own thread.
                WriteLogFile();
            }
        }
        #endregion
        /// <summary>
        /// 检查fileName是否存在，如果存在且大于允许的日志文件大小，则重新生产新的日志文件
        /// </summary>
        /// <param name="spath"></param>
        /// <param name="sfileName"></param>
        /// <returns></returns>
        static private string GetMaxFileLength2FileName(string spath, string sfileName)
        {
            string sfileName_cursor = sfileName;
            for (int i = 1; i < 100000; i++)
            {
                if (System.IO.File.Exists(spath + sfileName_cursor))
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(spath + sfileName_cursor);
                    if (fileInfo.Length > LogFileMaxLength)
                    {
                        // Each candidate is the base name plus the counter, not the previous
                        // candidate plus the counter. If ddErrorMemorize.text and
                        // ddErrorMemorize1.text both exceed the limit and ddErrorMemorize2.text
                        // does not exist, the result is ddErrorMemorize2.text. The size check
                        // comes before the write, so a file can pass the limit by one entry.
                        sfileName_cursor = string.Format("{0}{1}.text", sfileName.Replace(".text", ""), i);
                    }
                    else
                    {
                        break;//跳出循环
                    }
                }
                else
                {
                    break;
                }
            }
            return spath + sfileName_cursor;
        }
        /// <summary>
        /// 获取每天日志文件名称
        /// </summary>
        /// <param name="logTime">文件时间</param>
        /// <param name="ltype">日志类型（只有一种类型文件会记录）</param>
        static private string GetLogFileName(DateTime logTime, LogMemorizeType ltype)
        {
            // Builds yyyy-MM/ddType.text with invariant digits: one folder per month and one file
            // per day and type. DeleteExpiredLogFiles parses the folder name as a date and the
            // first two characters of the file name as the day.
            return string.Format("{0}/{1}{2}.text",
            logTime.ToString("yyyy-MM", DateTimeFormatInfo.InvariantInfo),
            logTime.ToString("dd", DateTimeFormatInfo.InvariantInfo),
            ltype.ToString());
        }
        /// <summary>
        /// 记录日志文件
        /// </summary>
        private static void WriteLogFile()
        {
            try
            {
                // The drain is capped at the starting count plus five. If writes keep arriving,
                // entries left after the cap wait in the queue until the next Write starts a new
                // worker.
                int queuedCount = logQueue.Count;
                for (int i = 0; i < queuedCount + 5; i++)
                {
                    LogInfo item;
                    lock (logQueue)
                    {
                        if (logQueue.Count < 1)
                        {
                            // Cleared under the lock, so a write that comes after this empty check
                            // starts a new worker instead of waiting on this finishing one.
                            writerThread = null;
                            break;
                        }
                        // Dequeuing inside the lock and writing outside it lets callers keep
                        // enqueuing while the file is written.
                        item = logQueue.Dequeue();
                    }
                    if (null != item)
                    {
                        // The header's description comes from the FieldAttribute on the entry's
                        // log type value.
                        FieldAttribute fAttributeModel = Types.GetAttributeFirst<FieldAttribute>(item.LogMType);
                        string sMemorizeChildTypeZh = fAttributeModel.Description;
                        string strFileName = GetLogFileName(item.LogTime, item.LogMType);
                        string sLogContent = string.Format("---------------{1}----记录的日志类型为: {0} -------------------------------\r\n",
                            sMemorizeChildTypeZh, item.LogTime.ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo));

                        //处理当前日志最大值，超过最大值就另外生存一份日志

                        string filePath = GetMaxFileLength2FileName(LogWritePath + "Log/", strFileName);
                        try
                        {
                            // A failed write is swallowed and that entry is dropped, while the
                            // loop goes on to the next entry.
                            FileReadWrite.FileStreamShareWrite(filePath, sLogContent + item.LogString, System.IO.FileMode.Append);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 删除旧的日志
        /// </summary>
        /// <param name="monthDirectory"></param>
        private static void DeleteExpiredLogFiles(DirectoryInfo monthDirectory)
        {
            string directoryName = monthDirectory.Name;
            // A folder name that does not parse as a date throws here, and the caller's catch
            // leaves that folder in place.
            DateTime logDateTime = Convert.ToDateTime(directoryName);
            DateTime nowDateTime = DateTime.Now.AddDays(-_LogFileSaveMaxTime);
            // Year*100+Month turns months into integers that compare correctly across years:
            // December of year Y gives Y*100+12, which is below (Y+1)*100+1.
            long logyyyyMM = logDateTime.Year * 100 + logDateTime.Month;
            long nowyyyyMM = nowDateTime.Year * 100 + nowDateTime.Month;
            if (logyyyyMM < nowyyyyMM)
            {
                Directory.Delete(monthDirectory.FullName, true);
            }
            else if (logyyyyMM == nowyyyyMM)
            {
                //如果在同一个月份需要查到对应的dd.tex的文件进行删除
                FileInfo[] ftfiles = monthDirectory.GetFiles();
                for (int index = 0; index < ftfiles.Length; index++)
                {
                    try
                    {
                        //取前二个字符，判断是否需要删除
                        string dd = ftfiles[index].Name.Substring(0, 2);
                        int day = Convert.ToInt32(dd);
                        // Files dated on or before the cutoff day are deleted: with a cutoff day
                        // of 10, files starting with 05 and 10 are removed and 11 is kept. A name
                        // whose first two characters are not a number throws and is skipped by the
                        // catch.
                        if (day <= nowDateTime.Day)//当前日期前30天
                        {
                            File.Delete(ftfiles[index].FullName);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        private static void AutoDeleteOldLogAndWriteLogFile()
        {
            try
            {
                #region 定时去每小时检查去删除已经过期的日志文件
                // Cleanup is checked once each time a worker starts, not once per entry.
                if (logHour != DateTime.Now.Hour)
                {
                    logHour = DateTime.Now.Hour;
                    string logWritePath = LogWritePath + "Log/";
                    if (System.IO.Directory.Exists(logWritePath))
                    {
                        DirectoryInfo di = new DirectoryInfo(logWritePath);
                        DirectoryInfo[] dis = di.GetDirectories();
                        for (int i = 0; i < dis.Length; i++)
                        {
                            //每个文件夹判断目录名是否符合yyyy-MM规则，如果符合即判断是否需要删除
                            DirectoryInfo directoryInfo = dis[i];
                            try
                            {
                                // Each folder has its own catch, so one failing folder does not
                                // stop cleanup of the others.
                                DeleteExpiredLogFiles(directoryInfo);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception)
            {

            }
            // The write comes after the cleanup's try block, so a cleanup failure never stops
            // queued entries from being written.
            WriteLogFile();//写文件
        }
        #endregion 方法



    }
    /// <summary>
    /// 记录日志信息对象
    /// </summary>
    public class LogInfo
    {
        /// <summary>
        /// 日志记录时间
        /// </summary>
        public DateTime LogTime
        {
            get;
            set;
        }
        /// <summary>
        /// 历史日志内容
        /// </summary>
        public string LogString
        {
            get;
            set;
        }

        /// <summary>
        /// 日志类型
        /// </summary>
        public LogMemorizeType LogMType
        {
            get;
            set;
        }



    }
}
