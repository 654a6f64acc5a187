/*
 * xUnit tests that pin the board browser's rules: read marks surviving a save and reload, the HTML
 * skin filling its placeholders, post-header parsing, title-list sorting, URL building and context
 * locking. Each test builds its own objects and checks only results returned or written to disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;
using カブラウザもどき;

// The jobs share Logs\, skin\ and GetYahoo's static hidden browser: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BoardBrowser.Tests
{
    public class RulesTests
    {
        [Fact]
        public void ReadMarksAreThereAfterARestart()
        {
            Directory.CreateDirectory(@"Logs");
            // Starting with no Logs/save.dat means the marks the second KVisited reports can only
            // come from this run's Save.
            File.Delete(@"Logs/save.dat");
            KVisited visited = new KVisited();
            // Marks for 4321 are expected back in the order added (95, then 7), not sorted.
            visited.AddMessage("4321", "95");
            visited.AddMessage("4321", "7");
            // 1301 and 13010 share a prefix, so the asserts also check that one code's marks stay
            // apart from the other's.
            visited.AddMessage("1301", "3");
            visited.AddMessage("13010", "2");
            // 125000 marks under one code check that a large set comes back whole, with a count of
            // exactly 125000.
            for (int mid = 1; mid <= 125000; mid++)
            {
                visited.AddMessage("3864", mid.ToString());
            }
            visited.Save();

            // A second KVisited models the restart; the asserts read only through it.
            KVisited restarted = new KVisited();
            Assert.Equal(new List<int> { 95, 7 }, restarted.GetMessages("4321"));
            Assert.True(restarted.GetMessagesHt("1301").ContainsKey("3"));
            Assert.Equal(new List<int> { 2 }, restarted.GetMessages("13010"));
            Assert.Equal(125000, restarted.GetMessages("3864").Count);
            // A code that never had a mark gives null, not an empty list.
            Assert.Null(restarted.GetMessages("9999"));
        }

        [Fact]
        public void SkinFillsWhatIsSetAndDropsThePlaceholdersLeft()
        {
            // The skin takes the code, the code with exchange, the company name, the selected
            // title and the max number from the context; &MESSAGE is set directly on the skin.
            CurrentContext context = new CurrentContext();
            context.SetCode("4321");
            context.SetCodeAndExchange("4321.T");
            context.companyName = "サンプル工業";
            context.selectedTitle = "決算の見通し 95";
            context.maxTitleNo = "95";
            YahooSkin skin = new YahooSkin();
            skin.ContextToSkin(context);
            skin.set("&MESSAGE", "本文です");

            string html = skin.getConvertedHtml();
            Assert.Contains("<title>決算の見通し 95</title>", html);
            Assert.Contains("サンプル工業 [4321.T]", html);
            Assert.Contains("(95)", html);
            Assert.Contains("http://stocks.finance.yahoo.co.jp/stocks/chart/?code=4321.T", html);
            Assert.Contains("<div>本文です</div>", html);
            // Any & followed by a capital letter left in the page would be a placeholder that was
            // not removed.
            Assert.DoesNotMatch("&[A-Z]", html);
        }

        [Fact]
        public void ParseTitleSplitsAPostHeaderAndSkipsABlankLine()
        {
            // The header "2026/12/01 15:00 [No.94 / 95]" yields the date and time, then the total
            // 95, then the post number 94, so the total comes before the post number.
            Assert.Equal(new[] { "2026/12/01 15:00", "95", "94" }, Utils.ParseTitle("2026/12/01 15:00 [No.94 / 95]"));
            Assert.Null(Utils.ParseTitle(""));
        }

        [Fact]
        public void SortUniqTitleListKeepsEachNumberOnceNewestFirst()
        {
            string path = Path.GetTempFileName();
            using (StreamWriter writer = new StreamWriter(path))
            {
                // The first line is a "0" row with a tid; after sorting it is expected last.
                writer.WriteLine("0" + Form1.delimiter + "tid");
                // Number 3 is written twice so the sort must keep only one line for it.
                foreach (string no in new[] { "3", "5", "3", "4" })
                {
                    new TitleLists { titleNo = no, title = "t" + no, content = "本文" }.WriteLine2(writer);
                }
            }
            Utils.SortUniqTitleList(path);

            string[] lines = File.ReadAllLines(path);
            Assert.Equal(new[] { "5", "4", "3", "0" }, Array.ConvertAll(lines, l => l.Split(Form1.delimiter)[0]));
            // The surviving line for 3 keeps its title and body with three empty tab-separated
            // fields between them.
            Assert.Equal("3\tt3\t\t\t\t本文", lines[2]);
        }

        [Fact]
        public void UrlBuildersNeedACodeAndPutBoardSidAndTidInPlace()
        {
            CurrentContext context = new CurrentContext();
            StatusStrip status = new StatusStrip();
            // Only the context drives the URLs here; the other arguments just let GetYahoo be
            // constructed.
            GetYahoo yahoo = new GetYahoo(context, new TextBox(), status,
                new WebBrowserController(new NonDispBrowser(status)), new Hashtable());
            Func<string>[] builders = {
                yahoo.GetBaseUrl, yahoo.GetNewsUrl, yahoo.GetColumn, yahoo.GetCompanyInfo, yahoo.GetHalfYearChartUrl,
                yahoo.GetDailyRankingUrl, yahoo.GetWeeklyRankingUrl, yahoo.GetMonthlyRankingUrl,
                () => yahoo.GetMessageUrl("5"), () => yahoo.GetReplyUrl("5"), () => yahoo.GetThreadUrl("5"),
                () => yahoo.GetMessageListFromUserId("kabu_taro") };
            // With no code set, every builder returns an empty string instead of a partial URL.
            Assert.All(builders, build => Assert.Equal("", build()));

            context.SetCode("4321");
            context.SetCodeAndExchange("4321.T");
            context.tid = "bbk3s0c4321";
            // board and sid carry the same value ending in the code, and tid is the one set on the
            // context.
            string ids = "&board=1004321&tid=bbk3s0c4321&sid=1004321";
            Assert.Equal("http://messages.yahoo.co.jp/bbs?action=topics" + ids, yahoo.GetBaseUrl());
            Assert.Equal("http://messages.yahoo.co.jp/bbs?.mm=FN&action=m" + ids + "&mid=5", yahoo.GetMessageUrl("5"));
            Assert.Equal("http://post.messages.yahoo.co.jp/bbs?mm=FN&action=r" + ids + "&mid=5", yahoo.GetReplyUrl("5"));
            // The thread URL repeats the mid as thr and cur.
            Assert.Equal("http://post.messages.yahoo.co.jp/bbs?mm=FN&action=m" + ids + "&mid=5&thr=5&cur=5", yahoo.GetThreadUrl("5"));
            Assert.StartsWith("http://stocks.finance.yahoo.co.jp/stocks/chart/?code=4321.T&", yahoo.GetHalfYearChartUrl());
        }

        [Fact]
        public void LockRefusesWhileHeld()
        {
            CurrentContext context = new CurrentContext();
            // Lock returns true when it takes the lock and false while it is held; UnLock frees it
            // for the next Lock.
            Assert.True(context.Lock());
            Assert.False(context.Lock());
            context.UnLock();
            Assert.True(context.Lock());
        }
    }
}
