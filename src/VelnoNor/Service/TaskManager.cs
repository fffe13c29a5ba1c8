/*
 * Keeps an in-memory list of scheduled server tasks built from AD_ServerTask rows, plus a timer
 * that periodically hands every listed task to its own thread to decide whether it is due.
 * ExectueTasks loads the rows with EnableRun = 'Y' once, fills the list through AddTask and starts
 * the static timer. After that, EnableTask sets EnableRun in the database and adds or removes the
 * matching entry. On each tick TaskTimer_Elapsed rounds the current time down to a five-minute
 * mark, and Process passes that time to each task's CheckToRun along with the shared TaskSession
 * and this manager. LogProcessStatus sends task events to the database, to the Task logger or
 * nowhere, depending on PanEnvironment settings, and serviceStub must be supplied through
 * setServiceStub before tasks are loaded or enabled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlveLix;
using System.Timers;
using System.Data;
using VelnoNor.Framework;
using VelnoNor.Utils;
using VelnoNor.Task;
using VelnoNor;
using VelnoNor.ExternalServiceInterface;
using Spring.Transaction.Support;
using PanSchema.DomainObject;
using Spring.Data.Common;
using Spring.Transaction;
using VelnoNor.FileManipuLation;

namespace VelnoNor.Service {
    public class TaskManager : ITaskManager {
        /// <summary>
        /// Logger named "Task"; it receives the startup check message, "file"-style task log
        /// entries and database logging failures, all at Fatal level.
        /// </summary>
        private static readonly Common.Logging.ILog LOG = Common.Logging.LogManager.GetLogger("Task");
        
        /// <summary>
        /// Static, so database log inserts from every task thread and every TaskManager instance
        /// are written one at a time.
        /// </summary>
        private static object LogDBLockObject = new object();
        private static readonly object syncRoot = new object(); 
        private static object thislock = new object();
        /// <summary>
        /// Backing field for TaskSession, created on first read of that property.
        /// </summary>
        private AlveLix.PanSession _TaskSession;
        /// <summary>
        /// Source of card data, SQL execution and transactions; assigned by setServiceStub and used
        /// by ExectueTasks, EnableTask and database logging, so it must be set before any of them
        /// runs.
        /// </summary>
        public IMetaServiceStub serviceStub;
        /// <summary>
        /// 任务检查执行计时器
        /// </summary>
        static System.Timers.Timer TaskTimer = null;

        /// <summary>
        /// Set while ExectueTasks is loading, so a call arriving during a load returns false
        /// instead of loading again; it is cleared at the end whether the load succeeded or not.
        /// </summary>
        private static bool TaskServiceLoadingLock = false;
        /// <summary>
        /// Null until ExectueTasks loads it; code reads it through ServerTaskList, which triggers
        /// that load.
        /// </summary>
        public List<IServerTask> _ServerTaskList = null;
        

        #region 功能函数
        /// <summary>
        /// 任务添加
        /// </summary>
        /// <param name="taskRow"></param>
        private void AddTask(DataRow taskRow) {
            // Looks the ID up first so the list never holds two entries for one task; re-enabling
            // a listed task replaces its entry, which is logged as D and then N.
            IServerTask serverTask = this.GetTask((decimal)taskRow["ID"]);
            if (serverTask != null) {//如果列表中已存在相同的则删除原有的任务
                this.RemoveTask(serverTask.ID);
            }
            AddTaskToList(taskRow);
        }
        /// <summary>
        ///  将Task添加到队列
        /// </summary>
        /// <param name="taskRow"></param>
        private void AddTaskToList(DataRow taskRow) {
            ServerTaskInfo serverTaskInfo = new ServerTaskInfo();
            // ID, Year, Month, Hour, Minute and Name are cast directly, so those columns must hold
            // values of exactly those types; the remaining columns go through
            // ProcessValueType.ToString.
            serverTaskInfo.ID = (decimal)taskRow["ID"];
            serverTaskInfo.Year = (string)taskRow["OnYear"];
            serverTaskInfo.Month = (string)taskRow["OnMonth"];
            serverTaskInfo.WeekDay = ProcessValueType.ToString(taskRow["OnWeekDay"]);
            serverTaskInfo.MonthDay = ProcessValueType.ToString(taskRow["OnMonthDay"]);
            serverTaskInfo.Hour = (string)taskRow["OnHour"];
            serverTaskInfo.Minute = (string)taskRow["OnMinute"];
            serverTaskInfo.Second = ProcessValueType.ToString(taskRow["OnSecond"]);
            serverTaskInfo.Name = (string)taskRow["Name"];
            // Only the exact value "Y" turns rerun on; "y", "N" or an empty value leave it off.
            serverTaskInfo.ReRunOnError = ProcessValueType.ToString(taskRow["ReRunOnError"]) == "Y";
            serverTaskInfo.RunExpression = ProcessValueType.ToString(taskRow["RunExpression"]);
            serverTaskInfo.TaskSource = ProcessValueType.ToString(taskRow["TaskSource"]);
            serverTaskInfo.TaskSourceIdMark=ProcessValueType.ToString(taskRow["TaskSourceIDMark"]);
            if (serverTaskInfo.ReRunOnError) {  //上次运行失败重新运行
                // The rerun settings are read only when rerun is on; otherwise ServerTaskInfo
                // keeps its own defaults for them.
                serverTaskInfo.ReRunNoStop = (string)taskRow["ReRunNoStop"] == "Y";
                serverTaskInfo.ReRunTimeSpan = (decimal)taskRow["ReRunTimeSpan"];
                serverTaskInfo.ReRunType = (string)taskRow["ReRunType"];
            }
            // Going through ServerTaskList can start a load; if the list is still null (tasks
            // disabled in config, load failed or a load in progress) the task is dropped and
            // nothing is logged.
            List<IServerTask> taskList = this.ServerTaskList;
            if (taskList == null) {
                return;
            }
            taskList.Add(serverTaskInfo);
            // A level-0 entry with flag N records the addition.
            this.LogProcessStatus(serverTaskInfo, null, TaskLogFlag.N, "", 0);
        }
        /// <summary>
        /// Server端任务开启关闭状态控制
        /// </summary>
        /// <param name="session"></param>
        /// <param name="taskId"></param>
        /// <param name="enable"></param>
        /// <returns></returns>
        public bool EnableTask(AlveLix.PanSession session, decimal taskId, bool enable) {
            // Enabling rereads the row from AD_ServerTask rather than using the listed entry, and
            // checks it before anything is changed.
            if (enable) {
                DataTable dt = this.serviceStub.GetCardData(session, "AD_ServerTask", taskId);
                if (dt == null || dt.Rows.Count <= 0) {
                    throw new Exception("Can not get task (ID = " + taskId.ToString() + ")");
                }
                // Each problem found is appended as its own line, so a single exception reports
                // all of them at once.
                System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                DataRow taskRow = dt.Rows[0];
                if (StringProecss.IsTrimBlankOrNull((string)taskRow["OnYear"])) {
                    strBuilder.AppendLine("Year value is null");
                }
                if (StringProecss.IsTrimBlankOrNull((string)taskRow["OnMonth"])) {
                    strBuilder.AppendLine("Month value is null");
                }
                string weekDate = ProcessValueType.ToString(taskRow["OnWeekDay"]);
                string monthDay = ProcessValueType.ToString(taskRow["OnMonthDay"]);
                // Exactly one of WeekDay and MonthDay must be filled: WeekDay "2" with an empty
                // MonthDay passes, while both empty or both set fails.
                if (StringProecss.IsTrimBlankOrNull(weekDate) && StringProecss.IsTrimBlankOrNull(monthDay)) {
                    strBuilder.AppendLine("WeekDay and MonthDay are both null.");
                }
                if (!StringProecss.IsTrimBlankOrNull(weekDate) && !StringProecss.IsTrimBlankOrNull(monthDay)) {
                    strBuilder.AppendLine("WeekDay and MonthDay are both defined.");
                }
                if (StringProecss.IsTrimBlankOrNull((string)taskRow["OnHour"])) {
                    strBuilder.AppendLine("Hour value is null");
                }
                if (StringProecss.IsTrimBlankOrNull((string)taskRow["OnMinute"])) {
                    strBuilder.AppendLine("Minute value is null");
                }
                if (strBuilder.Length != 0) {
                    throw new Exception(strBuilder.ToString());
                }
                // The database flag is set first; AddTask then replaces any listed entry with one
                // built from the freshly read row.
                this.serviceStub.DomainDao.exec_sql(session, "update AD_ServerTask set EnableRun = 'Y' where id = "+taskId.ToString());
                this.AddTask(taskRow);
                return true;
            }
            else {
                // Disabling needs no row check; RemoveTask does nothing if the ID is not listed,
                // and the method returns true either way.
                this.serviceStub.DomainDao.exec_sql(session, "update AD_ServerTask set EnableRun = 'N' where id = " + taskId.ToString());
                this.RemoveTask(taskId);
                return true;
            }
        }
        /// <summary>
        /// 初始化Task状态
        /// </summary>
        /// <returns></returns>
        public bool ExectueTasks() {
            //参数中是否开启计划任务,如果不开启计划任务则直接返回
            if (!AppConfigUtil.appConfigXML.ProjectInfo.TaskEnable) {
                return false;
            }
            LOG.Fatal("Check Task Service.");
            bool result = false;
            // A call arriving while another load is in progress skips all of this and returns
            // false.
            if (!TaskServiceLoadingLock)
            {
                TaskServiceLoadingLock = true;
                // Once loaded the list is kept, and later calls return true without rereading the
                // table, so after the first load changes reach the list only through EnableTask.
                if (this._ServerTaskList == null)
                {
                    DataTable taskTable = this.serviceStub.GetCardData(TaskSession, "AD_ServerTask", "AD_ServerTask.EnableRun = 'Y'");
                    if (taskTable == null)
                    {
                        // Logged with no task, so a database log row gets no ServerTask_xID;
                        // result stays false and the loading flag is cleared below, letting a
                        // later ServerTaskList read try again.
                        this.LogProcessStatus(null, null, TaskLogFlag.Error, "Get Server Task List Table Error." + DateTime.Now.ToString(), 0);
                        result = false;
                    }
                    else
                    {
                        this.LogProcessStatus(null, null, TaskLogFlag.S, "Start Task Service.", 0);
                        // The list must be assigned before AddTask runs, because AddTask reaches
                        // it through ServerTaskList. If the field were still null there, a nested
                        // load would return at once while the loading flag is set, and no row
                        // would be added.
                        this._ServerTaskList = new List<IServerTask>();
                        foreach (DataRow taskRow in taskTable.Rows)
                        {
                            AddTask(taskRow);
                        }
                        //服务器设置定时循环
                        TaskTimer = new System.Timers.Timer();
                        TaskTimer.Enabled = false;
                        TaskTimer.Elapsed += TaskTimer_Elapsed;
                        if (PanEnvironment.TaskTime > 0)
                        {
                            // TaskTime is in minutes; for example, a TaskTime of 5 gives an
                            // interval of 300000 ms.
                            TaskTimer.Interval = 60000 * Convert.ToDouble(PanEnvironment.TaskTime);
                            TaskTimer.Start();
                        }
                        TaskTimer.AutoReset = true;
                        // With a TaskTime of 0 or less the timer stays disabled, so the tasks are
                        // listed but never checked.
                        TaskTimer.Enabled = PanEnvironment.TaskTime > 0;
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
                TaskServiceLoadingLock = false;
            }
            return result;
        }
        /// <summary>
        ///  根据taskId获取task信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IServerTask GetTask(decimal id) {
            List<IServerTask> taskList = this.ServerTaskList;
            if (taskList == null) {
                return null;
            }
            // Linear scan that returns the first match; AddTask keeps IDs unique, so at most one
            // entry matches.
            foreach (IServerTask ta in taskList) {
                if (id == ta.ID) {
                    return ta;
                }
            }
            return null;
        }
        /// <summary>
        /// 根据taskId获取task信息
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public ITaskInfo GetTask(string taskId) {
            decimal ID = 0;
            if (decimal.TryParse(taskId, out ID))
            {
               // Delegates to the decimal overload; "12" finds task 12, while "abc" or an empty
               // string returns null without searching.
               return this.GetTask(ID);
            }
            return null;
        }
        /// <summary>
        /// 队列LOG
        /// </summary>
        /// <param name="serverTask"></param>
        /// <param name="checkTime"></param>
        /// <param name="logLevel"></param>
        public void LogProcessStatus(IServerTask serverTask, Nullable<DateTime> checkTime, TaskLogFlag resultFlag, string message, int logLevel) {
            // Entries whose level is above PanEnvironment.TaskLogLevel are dropped; every call in
            // this class passes 0.
            if (logLevel <= PanEnvironment.TaskLogLevel)
            {
                string serverTaskName = serverTask == null ? "" : serverTask.Name;
                string serverTaskCheckTime = !checkTime.HasValue ? "" : checkTime.ToString();
                
                // The style is matched without regard to case; any value other than none, database
                // or file writes nothing.
                switch (PanEnvironment.TaskLogStyle.ToLower()) {
                    case "none":
                        break;
                    case "database":
                        #region 数据库写入LOG
                        try
                        {
                            AD_SERVERTASKLOG tasklog = new AD_SERVERTASKLOG();
                            tasklog.LogContent = message;
                            tasklog.LogTime = new Nullables.NullableDateTime(DateTime.Now);
                            // With no task, ServerTask_xID is left unset and TaskName is empty.
                            if (serverTask != null) {
                                tasklog.ServerTask_xID = serverTask.ID;
                            }
                            tasklog.TaskName = serverTaskName;
                            tasklog.LogLevel = (decimal)logLevel;
                            tasklog.LogStatus = resultFlag.ToString();
                            if (checkTime.HasValue) {
                                tasklog.CheckTime = new Nullables.NullableDateTime(checkTime.Value);
                            }
                            object[] parameters = { tasklog };   
                            
                            // The shared lock serializes inserts, and ExecTx runs SaveLogToDB
                            // inside a transaction on the shared TaskSession.
                            lock (LogDBLockObject)
                            {
                                TransactionDelegate TxDlg = null;
                                if (TxDlg == null)
                                {
                                    TxDlg = delegate(ITransactionStatus txStatus)
                                    {
                                        return SaveLogToDB(parameters);
                                    };
                                }
                                this.serviceStub.ExecTx(this.TaskSession, TxDlg);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors from database logging stop here, so a failed insert never
                            // reaches the task thread or EnableTask; only this logger line records
                            // it.
                            LOG.Fatal("Task (" + serverTaskName + ")Database Log Error. " + ex.Message);
                        }
                        #endregion
                        break;
                    case "file":
    #region 写入File 
                    // The file style writes through the Task logger; a null checkTime shows up as
                    // an empty CheckTime.
                    LOG.Fatal("Task (" + serverTaskName + ", CheckTime:" + serverTaskCheckTime + ")" +
                        resultFlag + ". " + message);
    #endregion
                        break;
                }
                
            }
        }


        /// <summary>
        /// 任务线程循环
        /// </summary>
        /// <param name="parameterObjs"></param>
        private void Process(object parameterObjs) {
            object[] objs = (object[])parameterObjs;
            // The cast holds because AddTaskToList is the only code in this class that adds to the
            // list, and it adds only ServerTaskInfo objects.
            ServerTaskInfo serverTask = (ServerTaskInfo)objs[0];
            // Every task in one tick receives the same rounded time, so each one judges whether it
            // is due against a single common moment.
            DateTime checkOnTime = (DateTime)objs[1];
            
                //操作开始时间轴
                serverTask.CheckToRun(TaskSession, this, checkOnTime);
 
        }

        /// <summary>
        /// 队列中删除Task
        /// </summary>
        /// <param name="taskId"></param>
        void RemoveTask(decimal taskId) {
            IServerTask serverTask = this.GetTask(taskId);
            if (serverTask != null) {//如果列表中已存在相同的则删除原有的任务
                // ServerTaskList is non-null here, because GetTask has just found an entry in it.
                this.ServerTaskList.Remove(serverTask);
                this.LogProcessStatus(serverTask, null, TaskLogFlag.D, "", 0);
            }
        }
        /// <summary>
        ///  保存Log到数据库
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private bool SaveLogToDB(object[] parameters) {
            AD_SERVERTASKLOG tasklog = (AD_SERVERTASKLOG)parameters[0];
            // Runs inside the transaction opened by ExecTx; returning true reports success to the
            // delegate.
            this.serviceStub.DomainDao.insert(this.TaskSession, tasklog);
            return true;
        }
        //线程循环触发时间
        private void TaskTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            // Skips the tick entirely if the timer has been disabled.
            if (TaskTimer.Enabled) {
                DateTime checkOnTime = DateTime.Now; //获取当前时间
                //将操作时间轴锁定为秒为0和在5分钟内的第一个时刻（比如当前时间为15:41:33，则变为15:40:00）
                int remainder = 0;
                // Rounds down to the five-minute mark: at 09:58:12 the remainder is 3, giving
                // 09:55:00; at 10:00:40 it is 0, giving 10:00:00.
                Math.DivRem(checkOnTime.Minute, 5, out remainder);
                checkOnTime = new DateTime(checkOnTime.Year, checkOnTime.Month, checkOnTime.Day, checkOnTime.Hour, checkOnTime.Minute - remainder, 0);
                //开启队列中的task线程
                foreach (IServerTask serverTask in ServerTaskList.ToArray()) {
                    object[] parameterObjs = { serverTask, checkOnTime };
                    ProcessThread thread = new ProcessThread(Process, parameterObjs, true);
                    thread.BeforeThread += new DelegateBeforeThread(thread_BeforeThread);
                    thread.AfterThread += new DelegateAfterThread(thread_AfterThread);
                    thread.Start();
                }
            }
        }
        void thread_AfterThread() {
        }
        void thread_BeforeThread() {
        }
        #endregion




        #region 属性
        /// <summary>
        /// 取得队列中全部Task
        /// </summary>
        public List<IServerTask> ServerTaskList {
            get {
                // The first read runs ExectueTasks, but the result can still be null when tasks
                // are disabled in config, loading failed or another load is in progress.
                if (this._ServerTaskList == null) {
                    this.ExectueTasks();
                }
                return this._ServerTaskList;
            }
        }
        public AlveLix.PanSession TaskSession {
            get {
                if (_TaskSession == null) {
                    // A fixed administrator session with a loopback address, created on first use
                    // and shared by loading, task runs and database logging.
                    this._TaskSession = new AlveLix.PanSession("admin", "0", "admin", "001", "0", "admin", "127.0.0.1", DateTime.Now);
                }
                return this._TaskSession;
            }
        }
        #endregion

        /// <summary>
        /// Injection point for the service stub; call it before ServerTaskList, ExectueTasks or
        /// EnableTask is used.
        /// </summary>
        public void setServiceStub(IMetaServiceStub metaService)
        {
            serviceStub = metaService;
        }
    }
}
