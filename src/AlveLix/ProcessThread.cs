/*
 * Wraps one Thread that runs a caller's delegate, with or without a single parameter, between
 * optional BeforeThread and AfterThread events. The constructors store the delegate and build a
 * thread whose entry point is ProcessWithBeforeAndAfterFunction. Start launches the thread. Abort
 * sets a flag and, if the work is running, aborts the thread and raises AfterThread itself. A
 * private Status moves from UnBegin through OnBefore, Running and OnAfter to End. Writes to Status
 * take lockObject, which Abort also holds.
 */
namespace AlveLix
{
    public class ProcessThread
    {
        #region 固有属性

        private System.Threading.Thread _ThisThread = null;
        private System.Threading.Thread ThisThread
        {
            get { return _ThisThread; }
        }

        /// <summary>
        /// Set only by the initializers: false for the parameterless delegate and true for the
        /// delegate with a parameter. It chooses which delegate runs.
        /// </summary>
        private bool _HasParameter = false;
        public bool HasParameter
        {
            get { return _HasParameter; }
        }

        private object _Parameter = null;
        public object Parameter
        {
            get { return _Parameter; }
        }

        private DelegateProcessThread _ProcessThread = null;
        private DelegateProcessThreadWithParameter _ProcessThreadWithParameter = null;
        #endregion

        #region 开始前执行/完成后执行

        /// <summary>
        /// In the normal path, the handlers run on the worker thread, not on the thread that called
        /// Start.
        /// </summary>
        public event DelegateBeforeThread BeforeThread = null;

        public event DelegateAfterThread AfterThread = null;

        private ThreadStatus _Status = ThreadStatus.UnBegin;
        private ThreadStatus Status 
        {
            get { return _Status; }
            set 
            {
                // The lock is reentrant, so Abort can set Status while it already holds
                // lockObject.
                lock (lockObject)
                {
                    _Status = value;
                }
            }
        }

        private bool _IsAborting = false;
        private bool IsAborting
        {
            get { return _IsAborting; }
        }

        /// <summary>
        /// This is the worker thread's body: BeforeThread, then the work, then AfterThread, with
        /// Status updated before each phase.
        /// </summary>
        private void ProcessWithBeforeAndAfterFunction()
        {
            Status = ThreadStatus.OnBefore;
            if (BeforeThread != null)
            {
                BeforeThread();
            }

            // If Abort was called during BeforeThread, the work is skipped, but AfterThread still
            // runs and Status still reaches End.
            if (!IsAborting)
            {
                Status = ThreadStatus.Running;
                if (HasParameter)
                {
                    if (_ProcessThreadWithParameter != null)
                    {
                        _ProcessThreadWithParameter(Parameter);
                    }
                }
                else
                {
                    if (_ProcessThread != null)
                    {
                        _ProcessThread();
                    }
                }
            }

            Status = ThreadStatus.OnAfter;
            if (AfterThread != null)
            {
                AfterThread();
            }
            Status = ThreadStatus.End;
        }
        #endregion

        #region 并发控制
        /// <summary>
        /// Guards Status writes and the whole of Abort.
        /// </summary>
        private object lockObject = new object();

        #endregion

        #region 线程方法

        public ProcessThread(DelegateProcessThread processThread, bool isBackground)
        {
            InitializeProcessThread(processThread, isBackground);
        }

        private void InitializeProcessThread(DelegateProcessThread processThread, bool isBackground)
        {
            this._ProcessThread = processThread;

            System.Threading.ThreadStart stateUpdateThread = new System.Threading.ThreadStart(this.ProcessWithBeforeAndAfterFunction);
            this._ThisThread = new System.Threading.Thread(stateUpdateThread);
            this._ThisThread.IsBackground = isBackground;

            _HasParameter = false;
        }

        private void InitializeProcessThread(DelegateProcessThreadWithParameter processThread, object processThreadParameter, bool isBackground)
        {
            this._ProcessThreadWithParameter = processThread;
            this._Parameter = processThreadParameter;

            System.Threading.ThreadStart stateUpdateThread = new System.Threading.ThreadStart(this.ProcessWithBeforeAndAfterFunction);
            this._ThisThread = new System.Threading.Thread(stateUpdateThread);
            this._ThisThread.IsBackground = isBackground;

            _HasParameter = true;
        }

        /// <summary>
        /// The constructors without isBackground create a background thread, which does not keep
        /// the process alive.
        /// </summary>
        public ProcessThread(DelegateProcessThread processThread)
        {
            InitializeProcessThread(processThread, true);
        }

        public ProcessThread(DelegateProcessThreadWithParameter processThread, object processThreadParameter, bool isBackground)
        {
            InitializeProcessThread(processThread, processThreadParameter, isBackground);
        }

        public ProcessThread(DelegateProcessThreadWithParameter processThread, object processThreadParameter)
        {
            InitializeProcessThread(processThread, processThreadParameter, true);
        }

        /// <summary>
        /// A Thread can be started only once, so a second call throws ThreadStateException.
        /// </summary>
        public void Start()
        {
            _ThisThread.Start();
        }

        public void Abort()
        {
            lock (lockObject)
            {
                _IsAborting = true;
                // The thread is killed only while the work is Running. In other phases Abort only
                // sets the flag: work not yet begun is skipped, and phases past Running finish
                // normally.
                if (Status == ThreadStatus.Running)
                {
                    _ThisThread.Abort();

                    // When the worker dies inside the work, the rest of its body does not run.
                    // AfterThread then runs once, here on the caller's thread and inside the lock.
                    Status = ThreadStatus.OnAfter;
                    if (AfterThread != null)
                    {
                        AfterThread();
                    }

                    Status = ThreadStatus.End;
                }
            }
        }
        #endregion
    }
}
