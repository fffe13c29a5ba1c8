/*
 * Holds one scheduled task: a cron-like schedule, the expression to execute, and retry settings.
 * Setting Year, Month, MonthDay, WeekDay, Hour, Minute or Second splits the comma list and caches
 * the parsed numbers and a "*" flag, which CanRun later tests. A task manager calls CheckToRun
 * with a check time. Under a lock, that method decides whether to start, marks the task Runing and
 * starts a ProcessThread that runs Process with the given session. Process executes RunExpression
 * through SystemFunction, then either clears retry state or schedules a retry in ReRunDateTime,
 * which CanRun honours before the schedule.
 */
using Common.Logging;
using VelnoNor.ExternalServiceInterface;
using AlveLix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelnoNor.Task
{
    public class ServerTaskInfo : VelnoNor.Service.IServerTask, VelnoNor.ExternalServiceInterface.ITaskInfo
    {
        /// <summary>
        /// Consecutive failures since the last success or reset; ProcessAfterFailure uses zero to
        /// tell a first failure from later ones.
        /// </summary>
        private int _ErrorCount;
        public decimal ID { get; set; }
        /// <summary>
        /// Check time of the latest start; CanRun refuses a second start for the same value, and
        /// AfterBegin retries are measured from it.
        /// </summary>
        private DateTime? _LastRunTime = null;
        private VelnoNor.Service.ITaskManager _Manager;
        private string _Name = "";
        private bool _ReRunNoStop = false;
        private bool _ReRunOnError = false;
        /// <summary>
        /// Pending retry moment; once it is set and already past, CanRun starts the task regardless
        /// of the schedule fields.
        /// </summary>
        private DateTime? _ReRunDateTime = null;
        private string _ReRunType = "";
        private decimal _ReRunTimeSpan = 0;
        private string _RunExpression = "";
        private bool _Runing;
        private string _TaskSource = "";
        private string _TaskSourceIdMark = "";
        private string _Hour = "";
        private string _Minute = "";
        private string _Month = "";
        private string _MonthDay = "";
        private string _Second = "";
        private string _WeekDay = "";
        private string _Year = "";
        /// <summary>
        /// The parsed schedule lists and their "*" flags are built only in the matching property
        /// setters. Each field that CanRun tests must be assigned first, or Contains is called on
        /// null.
        /// </summary>
        private List<int> hourIntList;
        private bool hourStarMark;
        private List<int> minuteIntList;
        private bool minuteStarMark;
        private List<int> monthDayIntList;
        private bool monthDayStarMark;
        private List<int> monthIntList;
        private bool monthStarMark;
        private List<int> secondIntList;
        private bool secondStarMark;
        private List<int> weekDayIntList;
        private bool weekDayStarMark;
        private List<int> yearIntList;
        private bool yearStarMark;
        /// <summary>
        /// Guards the Runing check-and-set in CheckToRun so two concurrent checks cannot both start
        /// the task.
        /// </summary>
        private object LockObject = new object();
        private static readonly ILog LOG = LogManager.GetLogger("Task");

        /// <summary>
        /// Seconds are not compared; a match needs year, month, day, hour and minute. The day test
        /// passes if either MonthDay or WeekDay matches, and a "*" in either field matches every
        /// day. MonthDay "1" with WeekDay "*" runs daily, while MonthDay "1" with WeekDay "1" runs
        /// on the first of the month and on Mondays.
        /// </summary>
        private bool CanRun(DateTime checkTime)
        {
            // ReRunDateTime must be strictly earlier than now, and it is checked before the
            // duplicate-time guard.
            if (ReRunDateTime != null && ReRunDateTime < DateTime.Now)
                return true;

            if (LastRunTime == null || LastRunTime != checkTime)
                if (yearStarMark || yearIntList.Contains(checkTime.Year))
                    if (monthStarMark || monthIntList.Contains(checkTime.Month))
                        if ((monthDayStarMark || InMonthDayList(checkTime)) || (weekDayStarMark || InWeekDayList(checkTime.DayOfWeek)))
                            if (hourStarMark || hourIntList.Contains(checkTime.Hour))
                                if (minuteStarMark || minuteIntList.Contains(checkTime.Minute))
                                    return true;
            return false;
        }

        public void CheckToRun(AlveLix.PanSession session, VelnoNor.Service.ITaskManager taskManager, DateTime checkTime)
        {
            // The manager is replaced on every check, and the thread callbacks log through
            // whichever manager was stored last.
            _Manager = taskManager;
            Manager.LogProcessStatus(this, checkTime, TaskLogFlag.CheckToRun, "", 2);
            bool mustRun = false;
            lock (LockObject)
            {
                // While a previous run is active the check only logs; the slot is not queued, so a
                // missed minute is not made up later.
                if (!Runing)
                {
                    mustRun = CanRun(checkTime);
                    if (mustRun)
                    {
                        Runing = true;
                        Manager.LogProcessStatus(this, checkTime, TaskLogFlag.CheckToRunTrue, "", 1);
                    }
                    else
                    {
                        Manager.LogProcessStatus(this, checkTime, TaskLogFlag.CheckToRunFalse, "", 2);
                    }
                }
                else
                {
                    Manager.LogProcessStatus(this, checkTime, TaskLogFlag.InstanceRuning, "LastRunTime = " + LastRunTime + ".", 1);
                }
            }

            if (mustRun)
            {
                // Recorded outside the lock, after Runing is already true, so no other check can
                // start in between.
                LastRunTime = checkTime;
                // Process receives the session object; the before and after handlers clear the
                // retry time and reset Runing around the run.
                ProcessThread taskThread = new ProcessThread(new DelegateProcessThreadWithParameter(Process), session, true);
                taskThread.BeforeThread += new DelegateBeforeThread(taskThread_BeforeThread);
                taskThread.AfterThread += new DelegateAfterThread(taskThread_AfterThread);
                taskThread.Start();
            }
        }

        private bool HasStarMark(string[] values)
        {
            if (values != null)
                foreach (string v in values)
                {
                    // Entries are trimmed, so " * " counts as the wildcard.
                    if (v.Trim() == "*")
                        return true;
                }
            return false;
        }

        private bool InMonthDayList(DateTime checkTime)
        {
            int DayOfMonth = DateTime.DaysInMonth(checkTime.Year, checkTime.Month);
            // Negative entries count back from the month end. With 31 days, day 31 gives 31 - 31 -
            // 1 = -1 and day 30 gives -2, so MonthDay "-1" means the last day of any month.
            int lastDayMark = checkTime.Day - DayOfMonth - 1;
            if (monthDayIntList.Contains(lastDayMark))                      //月最后一天调度
                return true;
            else
                return monthDayIntList.Contains(checkTime.Day);
        }

        private bool InWeekDayList(DayOfWeek dayOfWeek)
        {
            // DayOfWeek numbers Sunday as 0, but the schedule uses 1 for Monday through 7 for
            // Sunday, so a WeekDay entry of 0 never matches.
            switch (dayOfWeek)
            {
                case System.DayOfWeek.Sunday:
                    return this.weekDayIntList.Contains(7);

                case System.DayOfWeek.Monday:
                    return this.weekDayIntList.Contains(1);

                case System.DayOfWeek.Tuesday:
                    return this.weekDayIntList.Contains(2);

                case System.DayOfWeek.Wednesday:
                    return this.weekDayIntList.Contains(3);

                case System.DayOfWeek.Thursday:
                    return this.weekDayIntList.Contains(4);

                case System.DayOfWeek.Friday:
                    return this.weekDayIntList.Contains(5);

                case System.DayOfWeek.Saturday:
                    return this.weekDayIntList.Contains(6);
            }
            return false;
        }

        private void Process(object session)
        {
            // ProcessTask turns exceptions into false, so every run ends in exactly one of the two
            // follow-up paths.
            if (ProcessTask(session))
                ProcessAfterSucceed();
            else
                ProcessAfterFailure();
        }

        private void ProcessAfterFailure()
        {
            // A first failure is retried only if ReRunOnError is set. Later failures keep retrying
            // only while ReRunNoStop is set; otherwise the count and retry time reset. Without
            // ReRunNoStop, a failing task gets at most one retry before it waits for its next
            // scheduled slot.
            if (ErrorCount == 0)
            {
                if (!ReRunOnError)
                {
                    Manager.LogProcessStatus(this, LastRunTime, TaskLogFlag.ReRunAfterBegin, "Need Not Rerun After Begin. Error Count = " + ErrorCount + ". Rerun On Error = False.", 1);
                    ErrorCount = 0;
                    ReRunDateTime = null;
                }
                else
                {
                    // An unrecognised ReRunType still increments the count but sets no retry time,
                    // which BeforeThread has already cleared.
                    ErrorCount = ErrorCount + 1;
                    if (ReRunType == "AfterBegin")
                    {
                        // AfterBegin retries relative to the start: LastRunTime 08:00 with
                        // ReRunTimeSpan 15 gives 08:15:00, with seconds dropped.
                        DateTime dateTime1 = LastRunTime.Value.AddMinutes(((double)ReRunTimeSpan));
                        ReRunDateTime = new DateTime(dateTime1.Year, dateTime1.Month, dateTime1.Day, dateTime1.Hour, dateTime1.Minute, 0);
                        Manager.LogProcessStatus(this, LastRunTime, TaskLogFlag.ReRunAfterBegin, "Rerun After Begin. Error Count = " + ErrorCount + ". Rerun Time = " + ReRunDateTime + ".", 1);
                    }
                    else if (ReRunType == "AfterError")
                    {
                        // AfterError counts from the failure: failing at 10:03:42 with a span of 5
                        // gives 10:08:00.
                        DateTime dateTime1 = DateTime.Now.AddMinutes(((double)ReRunTimeSpan));
                        ReRunDateTime = new DateTime(dateTime1.Year, dateTime1.Month, dateTime1.Day, dateTime1.Hour, dateTime1.Minute, 0);
                        Manager.LogProcessStatus(this, LastRunTime, TaskLogFlag.ReRunAfterBegin, "Rerun After Error. Error Count = " + ErrorCount + ". Rerun Time = " + ReRunDateTime + ".", 1);
                    }
                }
            }
            else if (ReRunNoStop)
            {
                ErrorCount = ErrorCount + 1;
                if (ReRunType == "AfterBegin")
                {
                    DateTime dateTime1 = LastRunTime.Value.AddMinutes(((double)ReRunTimeSpan));
                    ReRunDateTime = new DateTime(dateTime1.Year, dateTime1.Month, dateTime1.Day, dateTime1.Hour, dateTime1.Minute, 0);
                    Manager.LogProcessStatus(this, LastRunTime, TaskLogFlag.ReRunAfterBegin, "Rerun After Begin. Error Count = " + ErrorCount + ". Rerun Time = " + ReRunDateTime + ".", 1);
                }
                else if (ReRunType == "AfterError")
                {
                    DateTime dateTime1 = DateTime.Now.AddMinutes(((double)ReRunTimeSpan));
                    ReRunDateTime = new DateTime(dateTime1.Year, dateTime1.Month, dateTime1.Day, dateTime1.Hour, dateTime1.Minute, 0);
                    Manager.LogProcessStatus(this, LastRunTime, TaskLogFlag.ReRunAfterBegin, "Rerun After Error. Error Count = " + ErrorCount + ". Rerun Time = " + ReRunDateTime + ".", 1);
                }
            }
            else
            {
                Manager.LogProcessStatus(this, LastRunTime, TaskLogFlag.ReRunAfterBegin, "Need Not Rerun After Begin. Error Count = " + ErrorCount + ". Rerun No Stop = False.", 1);
                ErrorCount = 0;
                ReRunDateTime = null;
            }
        }

        private void ProcessAfterSucceed()
        {
            ErrorCount = 0;
            ReRunDateTime = null;
            Manager.LogProcessStatus(this, LastRunTime, TaskLogFlag.Succeed, "", 1);
        }

        /// <summary>
        /// A new facade is built for each run and given the session captured at CheckToRun, so the
        /// run does not depend on any request context.
        /// </summary>
        private bool ProcessTask(object session)
        {
            try
            {
                Service.RunServerFunctionClass runFuntionClass = new VelnoNor.Service.RunServerFunctionClass();
                runFuntionClass.UserSession = (AlveLix.PanSession)session;
                string message = "";
                object[] par = new object[] { };
                // The task ID and RunExpression are passed to SystemFunction.RunExecutive, and its
                // message becomes the log text for either outcome.
                if (runFuntionClass.SystemFunction.RunExecutive(this.RunExpression, "", ID, "", -1, ref par, ref message))
                {
                    Manager.LogProcessStatus(this, LastRunTime, TaskLogFlag.Succeed2, message, 1);
                    return true;
                }
                Manager.LogProcessStatus(this, LastRunTime, TaskLogFlag.Failure, message, 0);
                return false;
            }
            catch (Exception e)
            {
                Manager.LogProcessStatus(this, LastRunTime, TaskLogFlag.RunException, e.Message, 0);
                return false;
            }
        }

        private void taskThread_AfterThread()
        {
            // Resetting Runing here is what lets the next CheckToRun start the task again.
            Runing = false;
            Manager.LogProcessStatus(this, LastRunTime, TaskLogFlag.TaskInstanceDispose, "Thread Disposed", 1);
        }

        private void taskThread_BeforeThread()
        {
            // Clearing the retry time consumes it once; a failure of this run may set a new one in
            // ProcessAfterFailure.
            ReRunDateTime = null;
            Manager.LogProcessStatus(this, LastRunTime, TaskLogFlag.TaskInstanceBegin, "Error Count = " + ErrorCount, 1);
        }

        private List<int> ToIntList(string[] values)
        {
            List<int> result = new List<int>();
            if (values != null)
                foreach (string v in values)
                {
                    if (v.Trim() != "*")
                    {
                        int i = 0;
                        // Entries that do not parse as integers are dropped silently, so "5,x"
                        // yields only 5, and a list with no number and no "*" leaves that field
                        // matching nothing.
                        if (Int32.TryParse(v, out i))
                            result.Add(i);
                    }
                }
            return result;
        }

        private int ErrorCount
        {
            get { return _ErrorCount; }
            set { _ErrorCount = value; }
        }

        public string Hour
        {
            get { return _Hour; }
            set
            {
                _Hour = value;
                string[] values = AlveLix.StringProecss.SplitBy(value, ",", false);
                hourIntList = ToIntList(values);
                hourStarMark = HasStarMark(values);
            }
        }

        private DateTime? LastRunTime
        {
            get { return _LastRunTime; }
            set { _LastRunTime = value; }
        }

        private VelnoNor.Service.ITaskManager Manager
        {
            get { return _Manager; }
        }

        public string Minute
        {
            get { return _Minute; }
            set
            {
                _Minute = value;
                string[] values = AlveLix.StringProecss.SplitBy(value, ",", false);
                minuteIntList = ToIntList(values);
                minuteStarMark = HasStarMark(values);
            }
        }

        public string Month
        {
            get { return _Month; }
            set
            {
                _Month = value;
                string[] values = AlveLix.StringProecss.SplitBy(value, ",", false);
                monthIntList = ToIntList(values);
                monthStarMark = HasStarMark(values);
            }
        }

        public string MonthDay
        {
            get { return _MonthDay; }
            set
            {
                _MonthDay = value;
                string[] values = AlveLix.StringProecss.SplitBy(value, ",", false);
                monthDayIntList = ToIntList(values);
                monthDayStarMark = HasStarMark(values);
            }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private DateTime? ReRunDateTime
        {
            get { return _ReRunDateTime; }
            set { _ReRunDateTime = value; }
        }

        public bool ReRunNoStop
        {
            get { return _ReRunNoStop; }
            set { _ReRunNoStop = value; }
        }

        public bool ReRunOnError
        {
            get { return _ReRunOnError; }
            set { _ReRunOnError = value; }
        }

        /// <summary>
        /// Minutes, converted to double for AddMinutes; zero makes an AfterBegin retry land on the
        /// original start minute, which is already past.
        /// </summary>
        public decimal ReRunTimeSpan
        {
            get { return _ReRunTimeSpan; }
            set { _ReRunTimeSpan = value; }
        }

        public string ReRunType
        {
            get { return _ReRunType; }
            set { _ReRunType = value; }
        }

        public string RunExpression
        {
            get { return _RunExpression; }
            set { _RunExpression = value; }
        }

        /// <summary>
        /// Public setter; CheckToRun sets it inside LockObject, while taskThread_AfterThread clears
        /// it outside the lock.
        /// </summary>
        public bool Runing
        {
            get { return _Runing; }
            set { _Runing = value; }
        }

        public string Second
        {
            get { return _Second; }
            set
            {
                _Second = value;
                string[] values = AlveLix.StringProecss.SplitBy(value, ",", false);
                secondIntList = ToIntList(values);
                secondStarMark = HasStarMark(values);
            }
        }

        public string TaskSource
        {
            get { return _TaskSource; }
            set { _TaskSource = value; }
        }

        public string TaskSourceIdMark
        {
            get { return _TaskSourceIdMark; }
            set { _TaskSourceIdMark = value; }
        }

        public string WeekDay
        {
            get { return _WeekDay; }
            set
            {
                _WeekDay = value;
                string[] values = AlveLix.StringProecss.SplitBy(value, ",", false);
                weekDayIntList = ToIntList(values);
                weekDayStarMark = HasStarMark(values);
            }
        }

        public string Year
        {
            get { return _Year; }
            set
            {
                _Year = value;
                string[] values = AlveLix.StringProecss.SplitBy(value, ",", false);
                yearIntList = ToIntList(values);
                yearStarMark = HasStarMark(values);
            }
        }
    }
}
