using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using カブラウザもどき;

namespace BoardBrowser.Tests
{
    /// <summary>
    /// The board jobs, through GetYahoo joined as Form1 joins it, against the stand-ins that
    /// stubs/run.sh puts in place (the portal through http_proxy, and the browser engine).
    /// </summary>
    public class BoardJobsTests
    {
        private class Board
        {
            public CurrentContext context = new CurrentContext();
            public TextBox console = new TextBox();
            public NonDispBrowser list;
            public GetYahoo yahoo;

            public Board()
            {
                // Relative paths, as in Form1, so the tests run from a folder holding
                // edinetlist.txt.
                Directory.CreateDirectory(@"Logs/kabu");
                Hashtable edinetlist = new Hashtable();
                foreach (string line in File.ReadAllLines("edinetlist.txt"))
                {
                    edinetlist[line.Split(',')[0]] = line;
                }
                StatusStrip status = new StatusStrip();
                list = new NonDispBrowser(status);
                yahoo = new GetYahoo(context, console, status, new WebBrowserController(list), edinetlist);
            }

            // Form1's 表示 button
            public bool Open(string code)
            {
                if (!yahoo.IsValidYahooCode(code))
                {
                    return false;
                }
                yahoo.GetBoard(code);
                yahoo.GetSid(code);
                yahoo.GetTitleLists(code, 0);
                // Same order as OpenBoard: the topic id comes from the page the list browser holds
                // after GetTitleLists.
                yahoo.GetTopicId(list.Document, true);
                return true;
            }

            public string[] Rows()
            {
                // Message numbers of the filled slots, newest first, leaving out the empty ones.
                return context.titleLists.Select(t => t.titleNo).Where(no => no != "").ToArray();
            }

            // A save while another job holds the lock: refused with a message (closed here), and the
            // lock stays with its holder.
            public void SaveWhileLocked(System.Action<string> save)
            {
                // The test takes the lock itself, so the save meets a held lock.
                Assert.True(context.Lock());
                using (Timer ok = new Timer { Interval = 200 })
                {
                    // A WinForms Timer ticks on the UI thread while the modal message box runs its
                    // loop, closing every open form so that save can return.
                    ok.Tick += (s, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().ToArray()) box.Close(); };
                    ok.Start();
                    save("4321");
                }
                // The file was deleted before, so its absence shows that the refused save wrote
                // nothing.
                Assert.False(File.Exists(@"Logs/kabu/4321.dat"));
                Assert.False(context.Lock());
                // Released so that the test's own save that follows can take the lock.
                context.UnLock();
            }
        }

        private static string[] Numbers(int from, int to)
        {
            // Numbers(95, 56) is Range(56, 40) reversed: "95" down to "56", forty strings with
            // both ends included.
            return Enumerable.Range(to, from - to + 1).Reverse().Select(n => n.ToString()).ToArray();
        }

        [Fact]
        public void OpeningABoardListsItsNewestFortyPosts()
        {
            Board board = new Board();
            Assert.True(board.Open("4321"));
            Assert.Contains("&tid=bbk3s0c4321&", board.list.Url.ToString());
            Assert.Equal("サンプル工業", board.context.companyName);
            Assert.Equal("4321.T", board.context.GetCodeAndExchange());
            // Forty rows, newest first.
            Assert.Equal(Numbers(95, 56), board.Rows());
            Assert.Equal("決算の見通し 95", board.context.titleLists[0].title);
            Assert.Equal("1,234", board.context.close);
            Assert.Equal("+12", board.context.change);

            // another stock replaces the first one's values
            Assert.True(board.Open("1301"));
            Assert.Equal("みほん水産", board.context.companyName);
            // Opening 1301 replaces 4321's company and rows; only six posts fill the page.
            Assert.Equal(Numbers(7, 2), board.Rows());

            // Rejected codes return false before loading, and the console gets the message checked
            // below.
            Assert.False(board.Open("9999"));
            Assert.False(board.Open(""));
            Assert.Contains("そんなもんねぇよ", board.console.Text);
        }

        [Fact]
        public void PagingMovesToOlderRowsAndKeepsTheRowsWhereThereIsNoPage()
        {
            Board board = new Board();
            board.Open("4321");
            // From the newest page, 1 finds no newer page and leaves the rows as they were.
            board.yahoo.GetTitleLists("4321", 1);
            Assert.Equal(Numbers(95, 56), board.Rows());
            // -1 moves to the next forty older posts.
            board.yahoo.GetTitleLists("4321", -1);
            Assert.Equal(Numbers(55, 16), board.Rows());
            board.yahoo.GetTitleLists("4321", 1);
            Assert.Equal(Numbers(95, 56), board.Rows());
        }

        [Fact]
        public void ReadingAPostShowsItsBodyThroughTheSkin()
        {
            Board board = new Board();
            board.Open("4321");
            board.context.selectedTitle = board.context.titleLists[1].title;
            string body = board.yahoo.GetContents("94");
            // The body keeps its <br> markup.
            Assert.Equal("サンプル工業（4321）の話題：チャート分析。<br>kabu_taroの94番目の投稿です。", body);

            YahooSkin skin = board.context.GetSkin();
            skin.set("&MESSAGE", body);
            string html = skin.getConvertedHtml();
            Assert.Contains(body, html);
            // The page title is selectedTitle, set above from row 1.
            Assert.Contains("<title>チャート分析 94</title>", html);
        }

        [Fact]
        public void TopicIdIsReadFromTheListPageAndLogged()
        {
            // Deleted first so the Contains check sees only this run's entry.
            File.Delete(@"Logs/kabu/TitleList.txt");
            Board board = new Board();
            board.Open("1301");
            Assert.Equal("bbq1a0b1301", board.context.tid);
            Assert.Contains("1301: http://messages.yahoo.co.jp/bbs?action=topics&board=1001301&tid=bbq1a0b1301&sid=1001301",
                File.ReadAllText(@"Logs/kabu/TitleList.txt"));
        }

        [Fact]
        public void SavingAllPostsFiveAtATimeWritesEachOnceNewestFirst()
        {
            File.Delete(@"Logs/kabu/4321.dat");
            Board board = new Board();
            board.Open("4321");
            board.SaveWhileLocked(board.yahoo.SaveAllTitleList);
            board.yahoo.SaveAllTitleList("4321");

            string[] lines = File.ReadAllLines(@"Logs/kabu/4321.dat");
            Assert.Equal(Numbers(95, 0), lines.Select(l => l.Split('\t')[0]).ToArray());
            // lines[95], the last, has titleNo 0 and holds the tid, the code with exchange and the
            // company name instead of a post.
            Assert.Equal("0\tbbk3s0c4321\t4321.T\tサンプル工業", lines[95]);
            // lines[88] is post 7, because the lines run 95, 94 and so on, and 95 - 88 = 7.
            Assert.Equal("7\t出来高増加 7\tnight_owl\t強く買いたい\t2026/11/05 23:00\tサンプル工業（4321）の話題：出来高増加。<br>night_owlの7番目の投稿です。", lines[88]);
        }

        [Fact]
        public void SavingAllListPagesWritesTheirRowsWithBodies()
        {
            File.Delete(@"Logs/kabu/4321.dat");
            Board board = new Board();
            board.Open("4321");
            board.SaveWhileLocked(board.yahoo.SaveAllTitleList2);
            board.yahoo.SaveAllTitleList2("4321");

            string[] lines = File.ReadAllLines(@"Logs/kabu/4321.dat");
            // This save gives 95 down to 2, then the 0 line; no line starts with 1.
            Assert.Equal(Numbers(95, 2).Concat(new[] { "0" }), lines.Select(l => l.Split('\t')[0]));
            // Post 7's line matches the one from the five-at-a-time save exactly.
            Assert.Equal("7\t出来高増加 7\tnight_owl\t強く買いたい\t2026/11/05 23:00\tサンプル工業（4321）の話題：出来高増加。<br>night_owlの7番目の投稿です。", lines[88]);
        }
    }
}
