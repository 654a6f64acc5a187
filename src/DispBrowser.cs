/*
 * A WebBrowser subclass that hides script errors and adds a blocking navigate, which pumps Windows
 * messages until the top-level page finishes loading or 10 seconds pass.
 */
using System;
using System.Windows.Forms;

namespace カブラウザもどき
{
    class DispBrowser : WebBrowser 
    {
        bool done = false;
        TimeSpan timeout = new TimeSpan(0, 0, 10);
        public DispBrowser()
        {
            ScriptErrorsSuppressed = true;
        }

        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            base.OnDocumentCompleted(e);
            // Frames raise their own completion events, so only the main document's URL counts as
            // loaded.
            if (e.Url == Url)
            {
                done = true;
            }
        }

        public bool NavigateAndWait(string url)
        {
            if (url == "")
                return false;
            this.Visible = true;
            Refresh(WebBrowserRefreshOption.Completely);
            Navigate(new Uri(url));
            // Clearing after Navigate is enough, because completion arrives through the message
            // loop, only once DoEvents runs.
            done = false;
            DateTime fromTime = System.DateTime.Now;
            while (done == false)
            {
                if (System.DateTime.Now - fromTime > timeout)
                {
                    return false;
                }
                Application.DoEvents();
            }
            return true;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Visible = true;
            this.ResumeLayout(false);

        }
    }
}
