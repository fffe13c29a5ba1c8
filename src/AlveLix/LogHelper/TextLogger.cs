/*
 * Appends log lines to dated text files under the application base directory. Every writing
 * overload takes one shared static ReaderWriterLock as a writer before touching a file. That lock
 * serializes writes from all threads to any of the log files. Errors while writing are swallowed,
 * so a failed write loses the message but never throws to the caller.
 */
using System;
using System.IO;
using System.Threading;

namespace AlveLix.LogHelper
{
    public sealed class TextLogger
    {
        static ReaderWriterLock rwl = new ReaderWriterLock();

        public static void WriteLog(string msg, bool writeTime)
        {

            try
            {
                // The wait is at most 100 ms. On timeout this throws ApplicationException, which
                // the outer catch absorbs, so the message is dropped and the lock, never held, is
                // not released.
                rwl.AcquireWriterLock(100);
                try
                {
                    // Month and day are not zero-padded, so month 3 day 5 produces "-3-5" in the
                    // file name rather than "-03-05".
                    string strFile = AppDomain.CurrentDomain.BaseDirectory + String.Format("AppLog {0}-{1}-{2}.txt", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

                    StreamWriter sw = new StreamWriter(strFile, true);
                    try
                    {
                        if (writeTime)
                        {
                            // The timestamp carries four fractional-second digits ("ffff") and is
                            // separated from the message by a tab.
                            sw.WriteLine(String.Format("{0}\t{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ffff"), msg));
                        }
                        else
                        {
                            sw.WriteLine(msg);
                        }
                    }
                    finally
                    {
                        sw.Close();
                    }
                }
                catch
                {
                }
                finally
                {
                    // Releasing in finally frees the lock for other writers even when opening or
                    // writing the file fails.
                    rwl.ReleaseWriterLock();
                }
            }
            catch (ApplicationException)
            {

            }

        }

        public static void WriteLog(string logFilePrefix, string msg, bool writeTime)
        {

            try
            {
                rwl.AcquireWriterLock(100);
                try
                {
                    // The prefix is joined to the zero-padded yyyy-MM-dd date with no separator,
                    // so prefix "Err" gives a name starting "Err" and ending in the date plus
                    // ".txt".
                    string strFile = AppDomain.CurrentDomain.BaseDirectory + logFilePrefix + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";

                    StreamWriter sw = new StreamWriter(strFile, true);
                    try
                    {
                        if (writeTime)
                        {
                            sw.WriteLine(String.Format("{0}\t{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ffff"), msg));
                        }
                        else
                        {
                            sw.WriteLine(msg);
                        }
                    }
                    finally
                    {
                        sw.Close();
                    }
                }
                catch
                {
                }
                finally
                {
                    rwl.ReleaseWriterLock();
                }
            }
            catch (ApplicationException)
            {

            }

        }

        /// <summary>
        /// 写日志文件
        /// </summary>
        public static void WriteLog(string msg)
        {
            // Forwards with writeTime true, so entries from this overload are always timestamped.
            WriteLog(msg, true);
        }

        /// <summary>
        /// 写日志文件
        /// </summary>
        public static void WriteLog(string DirName, string msg)
        {
            try
            {
                rwl.AcquireWriterLock(100);
                try
                {
                    // Gives each DirName its own folder per month (yyyyMM) under "Attacher".
                    // Directory.CreateDirectory also builds any missing parent folders.
                    string dirPath = AppDomain.CurrentDomain.BaseDirectory + "Attacher//" + DirName + "//" + DateTime.Now.ToString("yyyyMM") + "//";
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }

                    // The file name repeats DirName and adds the full day, so each month folder
                    // holds one file per day.
                    StreamWriter sw = new StreamWriter(dirPath + DirName + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", true);
                    try
                    {
                        sw.WriteLine(String.Format("{0}\t{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ffff"), msg));

                    }
                    finally
                    {
                        sw.Close();
                    }
                }
                catch
                {
                }
                finally
                {
                    rwl.ReleaseWriterLock();
                }
            }
            catch (ApplicationException)
            {

            }

        }

    }
}
