// Stand-in for the HTML engine of System.Windows.Forms.WebBrowser under Mono, which has none on
// Debian. Mono loads it as the assembly "mono-webkit" when MONO_BROWSER_ENGINE=webkit. It fetches a
// page over HTTP (honouring http_proxy), parses it with HtmlAgilityPack and shows the page's text in
// a read-only TextBox. It lays out nothing, loads no images and runs no scripts.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

#pragma warning disable 67 // events that this engine never raises

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        private Control host;
        private TextBox view;
        private int generation;
        private Document document;

        public WebBrowser()
        {
            document = new Document(this, "about:blank", "<html><head><title></title></head><body></body></html>");
        }

        internal static System.Exception No()
        {
            return new NotSupportedException("not in the mono-webkit stand-in");
        }

        public bool Load(IntPtr handle, int width, int height)
        {
            host = Control.FromHandle(handle);
            view = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            host.Controls.Add(view);
            return true;
        }

        internal void Show()
        {
            if (view != null)
                view.Text = document.InnerText;
        }

        // Fetches on a worker thread; the load events follow on the UI thread, unless a newer load
        // has started meanwhile.
        private void Start(string url)
        {
            int load = Interlocked.Increment(ref generation);
            ThreadPool.QueueUserWorkItem(state =>
            {
                string html = Fetch(url);
                host.BeginInvoke((Action)delegate
                {
                    if (load != generation)
                        return;
                    LoadStarted?.Invoke(this, new LoadStartedEventArgs(url, ""));
                    document = new Document(this, url, html);
                    Show();
                    LoadCommited?.Invoke(this, new LoadCommitedEventArgs(url));
                    LoadFinished?.Invoke(this, new LoadFinishedEventArgs(url));
                });
            });
        }

        private static string Fetch(string url)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                WebResponse response;
                try
                {
                    response = request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    response = e.Response;
                }
                using (response)
                {
                    Match charset = Regex.Match(response.ContentType ?? "", "charset=([^;]+)", RegexOptions.IgnoreCase);
                    Encoding encoding = charset.Success ? Encoding.GetEncoding(charset.Groups[1].Value.Trim()) : Encoding.UTF8;
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
                        return reader.ReadToEnd();
                }
            }
            catch (System.Exception e)
            {
                // An error page, as a browser shows one, so that the load still completes.
                return "<html><head><title>" + WebUtility.HtmlEncode(e.Message) + "</title></head><body>"
                    + WebUtility.HtmlEncode(url) + "</body></html>";
            }
        }

        // What WinForms itself calls.
        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public bool Initialized => host != null;
        public IDocument Document => document;
        public INavigation Navigation => this;
        public void Go(string url) { Start(url); }
        public void Go(string url, LoadFlags flags) { Start(url); }
        /// <summary>
        /// Only URLs starting with "http" are reloaded here, and the option is ignored; a browser
        /// reloads whatever page it holds.
        /// </summary>
        public void Reload(ReloadOption option) { if (document.Url.StartsWith("http")) Start(document.Url); }

        /// <summary>
        /// Render throws here; a browser engine displays the content it is given.
        /// </summary>
        public void Render(byte[] data) => throw No();
        public void Render(string html) => throw No();
        public void Render(string html, string uri, string contentType) => throw No();
        public void ExecuteScript(string script) => throw No();
        public IWindow Window => throw No();
        public bool Offline { get => throw No(); set => throw No(); }
        /// <summary>
        /// No history is kept here: CanGoBack and the other history calls throw, where a browser
        /// answers from its session history.
        /// </summary>
        public bool CanGoBack => throw No();
        public bool CanGoForward => throw No();
        public bool Back() => throw No();
        public bool Forward() => throw No();
        public void Home() => throw No();
        public void Reload() => throw No();
        /// <summary>
        /// Stop throws here, where a browser cancels the load in progress; here a started load can
        /// only be overtaken by a newer Go.
        /// </summary>
        public void Stop() => throw No();
        public void Go(int index) => throw No();
        public void Go(int index, bool relative) => throw No();
        public int HistoryCount => throw No();

        public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown,
            MouseEnter, MouseLeave, MouseMove, MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event LoadFinishedEventHandler LoadFinished;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;
    }
}
