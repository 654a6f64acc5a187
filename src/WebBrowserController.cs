/*
 * Keeps the one WebBrowser given to its constructor, returned as is by GetBrowser, together with a
 * DlControl value that the class only stores.
 */
using System.Windows.Forms;

namespace カブラウザもどき
{
    /// <summary>
    /// WebBrowserとそのダウンロード制御フラグを保持する
    /// </summary>
    public class WebBrowserController
    {
        private WebBrowser browser;

        public WebBrowserController(WebBrowser browser)
        {
            this.browser = browser;
        }

        /// <summary>
        /// ダウンロード制御フラグ。取得の前に設定し、後で戻す
        /// </summary>
        public ComConstants DlControl { get; set; }

        public WebBrowser GetBrowser()
        {
            return browser;
        }
    }
}
