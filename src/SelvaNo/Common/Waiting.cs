/*
 * Shows a waiting form while a caller's work runs. The private constructor starts a
 * BackgroundWorker whose DoWork creates and shows the form on the worker thread, then pumps
 * messages until _Working is cleared. The constructor then runs the delegate on the calling thread
 * and calls End in a finally block, which clears that flag. After that the worker closes the form
 * and finishes.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace SelvaNo.Common
{
    public delegate void WaitingDelegate();

    public class Waiting
    {
        public static void Show(WaitingDelegate waitingEvent, string msg)
        {
            new Waiting(waitingEvent, msg);

        }

        public static void Show(WaitingDelegate waitingEvent)
        {
            Show(waitingEvent, "等待请求...");
        }

        public static Waiting Show(string msg)
        {
            return new Waiting(null, msg);
        }

        public void RefreshText(string msg)
        {
            // wf is set and cleared on the worker thread, so it is null before the form exists and
            // after it closes.
            if (wf != null)
            {
                wf.RefreshText(msg);
            }
        }

        public void End()
        {
            this._Working = false;

        }

        private bool _Working = true;

        private WaitingForm wf = null;
        private BackgroundWorker backWorker = null;
        /// <summary>
        /// 实例化等待对话框
        /// </summary>
        private Waiting(WaitingDelegate waitingEvent, string msg)
        {
            backWorker = new BackgroundWorker();
            backWorker.WorkerSupportsCancellation = true;
            backWorker.DoWork += new DoWorkEventHandler(backWorker_DoWork);
            backWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backWorker_RunWorkerCompleted);
            backWorker.RunWorkerAsync(msg);
            // The 100 ms pause gives the worker a head start to show the form before the delegate
            // runs, but it does not guarantee the form is shown.
            Thread.Sleep(100);//此代码能够防止原程序还没有执行完毕就执行waitingEvent方法的现象
            try
            {
                if (waitingEvent != null)
                {
                    waitingEvent();
                }
            }
            finally
            {
                // Calling End in finally stops the form loop even when the delegate throws.
                this.End();
            }

        }



        void backWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (wf != null)
            {
                wf.Hide();
            }
        }


        public bool Working
        {
            get { return _Working; }
        }

        void backWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            wf = new WaitingForm((string)e.Argument);

            wf.Show();
            wf.TopMost = true;
            wf.Refresh();
            // Polls the flag every 10 ms; DoEvents keeps the form painting and responsive on the
            // worker thread.
            while (_Working)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            wf.Close();
            wf = null;


        }
    }
}
