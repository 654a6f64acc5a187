/*
 * Loads pages in a hidden browser control and blocks the caller until the requested page has
 * finished loading or ten seconds pass, pumping window messages while it waits.
 * OnDocumentCompleted sets the shared done flag that NavigateAndWait polls, and requests to open
 * new windows are cancelled so every navigation stays in this control.
 */
using System;
using System.Windows.Forms;

namespace カブラウザもどき
{
    class NonDispBrowser : WebBrowser
    {
        private bool done;
        /*** 2012/05/13 高速化で時間を縮小した ****/
        private StatusStrip status = null;
        private TimeSpan timeout = new TimeSpan(0, 0, 10);

        public NonDispBrowser(StatusStrip status)
        {
            this.ScriptErrorsSuppressed = true;
            this.status = status;
        }

        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            base.OnDocumentCompleted(e);

            /*完全に表示するURLへたどり着いたらdone変数をtrueにする*/
            if (e.Url == this.Url)
            {
                // Frames also raise DocumentCompleted with their own URL, so only the completion
                // whose URL equals the control's current URL ends the wait.
                done = true;
            }
        }

        /// <summary>
        /// 新しいウィンドウを開かないようにする
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNewWindow(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnNewWindow(e);
        }

        public bool NavigateAndWait(string url)
        {
            status.Text = url;
            /*ページ遷移*/
            this.Navigate(new Uri(url));
            // The flag is reset after Navigate is issued. Completion events are delivered only
            // through the DoEvents calls below, so a stale true from an earlier page cannot end
            // this wait.
            this.done = false;
            /*現在の時刻を保存。タイムアウトの値をチェックするために使う*/
            DateTime start = DateTime.Now;
            while (!done)
            {
                /* 現在の時刻とstartした時刻を比べて一定時間が経過していたらfalseで抜ける */
                if (DateTime.Now - start > timeout)
                {
                    return false;
                }
                // Lets the control process its messages on this same thread so OnDocumentCompleted
                // can run; without it done never changes and every call ends in the timeout.
                Application.DoEvents();
            }
            return true;
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // NonDispBrowser
            // 
            this.Visible = false;
            this.ResumeLayout(false);

        }
    }
}
