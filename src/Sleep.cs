/*
 * Blocks inside its constructor for sec seconds while calling DoEvents, so the UI and browser
 * events keep running; making the object is its whole effect.
 */
using System;
using System.Windows.Forms;

namespace カブラウザもどき
{
    public class Sleep
    {
        public Sleep(int sec)
        {
            bool done = false;
            TimeSpan timeout = new TimeSpan(0, 0, sec);
            DateTime fromTime = System.DateTime.Now;
            while (done == false)
            {
                if (System.DateTime.Now - fromTime > timeout)
                {
                    return;
                }
                Application.DoEvents();
            }
        }
    }
}
