/*
 * Builds the main window and joins the user's actions to GetYahoo. The constructor reads
 * edinetlist.txt into a table keyed by stock code. It gives that table to GetYahoo along with the
 * shared CurrentContext, the console, the status strip and the list browser wrapped in
 * WebBrowserController. Opening or paging a board fills context.titleLists, which FillList copies
 * into the list view, greying posts that KVisited has recorded as read. Selecting a row fetches
 * that post's body, shows it through the context's skin in viewer and marks it read; KVisited
 * saves its record when the form closes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace カブラウザもどき
{
    /// <summary>
    /// メインウィンドウ
    /// </summary>
    public class Form1 : Form
    {
        // 保存ファイルの区切り文字
        public static char delimiter = '\t';

        private CurrentContext context = new CurrentContext();
        private TextBox console = new TextBox();
        private StatusStrip statusStrip = new StatusStrip();
        private WebBrowserController ndbControl;
        private Hashtable edinetlist = new Hashtable();
        private KVisited visited;
        private GetYahoo yahoo;
        private DispBrowser viewer = new DispBrowser();
        private TextBox codeBox = new TextBox();
        private ListView listView = new ListView();

        public Form1()
        {
            // 既読リストと保存ファイルの置き場所
            Directory.CreateDirectory(@".\Logs\kabu");
            // 1行1銘柄: コード,board,sid,tid
            foreach (string line in File.ReadAllLines("edinetlist.txt"))
            {
                // The key is the text before the first comma and the whole line is the value; a
                // repeated code keeps its last line.
                edinetlist[line.Split(',')[0]] = line;
            }
            visited = new KVisited();
            // The list browser that GetYahoo loads board pages into, apart from viewer, which
            // shows pages to the user.
            ndbControl = new WebBrowserController(new NonDispBrowser(statusStrip));
            yahoo = new GetYahoo(context, console, statusStrip, ndbControl, edinetlist);
            InitializeComponent();
        }

        /// <summary>
        /// The status label copies statusStrip.Text with each &amp; doubled so it shows literally
        /// instead of as a mnemonic underline. split is added before bar, menu and statusStrip
        /// because WinForms docks the last-added controls first, leaving the Fill control the space
        /// that remains.
        /// </summary>
        private void InitializeComponent()
        {
            Text = "カブラウザもどき";
            Size = new Size(1024, 720);

            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            bar.Controls.Add(new Label { Text = "銘柄コード", AutoSize = true, Margin = new Padding(3, 8, 3, 3) });
            codeBox.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; OpenBoard(); } };
            bar.Controls.Add(codeBox);
            AddButton(bar, "表示", OpenBoard);
            AddButton(bar, "前の40件", () => Page(-1));
            AddButton(bar, "次の40件", () => Page(1));

            listView.View = View.Details;
            listView.FullRowSelect = true;
            listView.MultiSelect = false;
            listView.HideSelection = false;
            listView.Dock = DockStyle.Fill;
            listView.Columns.Add("No.", 50);
            listView.Columns.Add("タイトル", 180);
            listView.Columns.Add("投稿者", 90);
            listView.Columns.Add("気持ち", 80);
            listView.Columns.Add("投稿時間", 110);
            listView.SelectedIndexChanged += (s, e) => ShowMessage();

            console.Multiline = true;
            console.ReadOnly = true;
            console.ScrollBars = ScrollBars.Vertical;
            console.Dock = DockStyle.Fill;
            viewer.Dock = DockStyle.Fill;

            SplitContainer right = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            right.Panel1.Controls.Add(viewer);
            right.Panel2.Controls.Add(console);
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(listView);
            split.Panel2.Controls.Add(right);

            ToolStripStatusLabel status = new ToolStripStatusLabel();
            statusStrip.Items.Add(status);
            statusStrip.TextChanged += (s, e) => status.Text = statusStrip.Text.Replace("&", "&&");

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("ファイル");
            file.DropDownItems.Add("全件保存（5件ずつ）", null, (s, e) => yahoo.SaveAllTitleList(context.GetCode()));
            file.DropDownItems.Add("全件保存（40件ずつ・本文付き）", null, (s, e) => yahoo.SaveAllTitleList2(context.GetCode()));
            file.DropDownItems.Add("終了", null, (s, e) => Close());
            ToolStripMenuItem page = new ToolStripMenuItem("ページ");
            page.DropDownItems.Add("掲示板", null, (s, e) => viewer.NavigateAndWait(yahoo.GetBaseUrl()));
            page.DropDownItems.Add("ニュース", null, (s, e) => viewer.NavigateAndWait(yahoo.GetNewsUrl()));
            page.DropDownItems.Add("コラム", null, (s, e) => viewer.NavigateAndWait(yahoo.GetColumn()));
            page.DropDownItems.Add("企業情報", null, (s, e) => viewer.NavigateAndWait(yahoo.GetCompanyInfo()));
            page.DropDownItems.Add("半年チャート", null, (s, e) => viewer.NavigateAndWait(yahoo.GetHalfYearChartUrl()));
            page.DropDownItems.Add("チャート画像", null, (s, e) => viewer.DocumentText = yahoo.GetChartHtml(viewer));
            page.DropDownItems.Add("日間ランキング", null, (s, e) => viewer.NavigateAndWait(yahoo.GetDailyRankingUrl()));
            page.DropDownItems.Add("週間ランキング", null, (s, e) => viewer.NavigateAndWait(yahoo.GetWeeklyRankingUrl()));
            page.DropDownItems.Add("月間ランキング", null, (s, e) => viewer.NavigateAndWait(yahoo.GetMonthlyRankingUrl()));
            page.DropDownItems.Add("自分の投稿", null, (s, e) => viewer.NavigateAndWait(yahoo.GetPostedSelf()));
            page.DropDownItems.Add("最初の40件（固定掲示板）", null, (s, e) => viewer.NavigateAndWait(yahoo.GetLoadUrl()));
            ToolStripMenuItem post = new ToolStripMenuItem("投稿");
            post.DropDownItems.Add("メッセージ", null, (s, e) => OpenPost(0, yahoo.GetMessageUrl));
            post.DropDownItems.Add("返信一覧", null, (s, e) => OpenPost(0, yahoo.GetReplyUrl));
            post.DropDownItems.Add("スレッド", null, (s, e) => OpenPost(0, yahoo.GetThreadUrl));
            post.DropDownItems.Add("投稿者の書き込み", null, (s, e) => OpenPost(2, yahoo.GetMessageListFromUserId));
            menu.Items.AddRange(new ToolStripItem[] { file, page, post });

            Controls.Add(split);
            Controls.Add(bar);
            Controls.Add(menu);
            Controls.Add(statusStrip);
            MainMenuStrip = menu;
            split.SplitterDistance = 480;
            right.SplitterDistance = 430;
            FormClosed += (s, e) => visited.Save();
        }

        private void AddButton(Control parent, string text, Action action)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => action();
            parent.Controls.Add(button);
        }

        // 銘柄の掲示板を開く
        private void OpenBoard()
        {
            string code = codeBox.Text.Trim();
            // An invalid code returns before anything is loaded, so the list keeps the previous
            // board.
            if (!yahoo.IsValidYahooCode(code))
            {
                return;
            }
            yahoo.GetBoard(code);
            yahoo.GetSid(code);
            yahoo.GetTitleLists(code, 0);
            // Reads the document that the calls above left in the list browser, so it must come
            // after them.
            yahoo.GetTopicId(((NonDispBrowser)ndbControl.GetBrowser()).Document, true);
            FillList();
        }

        // 1:次の40件 -1:前の40件
        private void Page(int pageNo)
        {
            // pageNo moves relative to the page now shown, while OpenBoard passes 0 to load the
            // newest page.
            yahoo.GetTitleLists(context.GetCode(), pageNo);
            FillList();
        }

        private void FillList()
        {
            Hashtable read = visited.GetMessagesHt(context.GetCode());
            listView.BeginUpdate();
            listView.Items.Clear();
            foreach (TitleLists t in context.titleLists)
            {
                // Slots past the last post stay empty; board 1301, for example, fills only six
                // rows.
                if (t.titleNo == "")
                {
                    continue;
                }
                ListViewItem item = new ListViewItem(new string[] { t.titleNo, t.title, t.sender, t.emotion, t.sendTime });
                // visited holds the read message numbers of each stock; a matching row is greyed.
                if (read.ContainsKey(t.titleNo))
                {
                    item.ForeColor = Color.Gray;
                }
                listView.Items.Add(item);
            }
            listView.EndUpdate();
        }

        // 選択した投稿をスキンで表示し、既読にする
        private void ShowMessage()
        {
            if (listView.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem item = listView.SelectedItems[0];
            // Column 0 holds the message number, used as the post id.
            string mid = item.Text;
            // Set before the skin renders; the page title it builds follows this title.
            context.selectedTitle = item.SubItems[1].Text;
            string message = yahoo.GetContents(mid);
            YahooSkin skin = context.GetSkin();
            skin.set("&MESSAGE", message);
            skin.set("&NUMBER", mid);
            skin.set("&NAME", item.SubItems[2].Text);
            skin.set("&FEELINGS", item.SubItems[3].Text);
            viewer.DocumentText = skin.getConvertedHtml();
            // The row is greyed directly because FillList does not run again here.
            visited.AddMessage(context.GetCode(), mid);
            item.ForeColor = Color.Gray;
        }

        // 選択した投稿の列の値からURLを作って表示する
        private void OpenPost(int column, Func<string, string> url)
        {
            if (listView.SelectedItems.Count > 0)
            {
                // Column 0 is the message number and column 2 the poster name; the chosen URL
                // builder turns that text into the address to show.
                viewer.NavigateAndWait(url(listView.SelectedItems[0].SubItems[column].Text));
            }
        }
    }
}
