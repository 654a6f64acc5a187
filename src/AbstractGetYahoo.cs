/*
 * Declares, with abstract members only, what a stock message-board backend must supply: request
 * addresses for replies, threads, charts, news, rankings and posts, code checks and lookups, and
 * values read from a loaded HtmlDocument or WebBrowser. Nothing here has a body, so each result
 * comes from the subclass. The protected fields hold state that subclasses share.
 */
using System.Collections;
using System.Windows.Forms;

namespace カブラウザもどき
{
    /// <summary>
    /// getYahoo画像およびhtml取得用抽象クラス
    /// </summary>
    public abstract partial class AbstractGetYahoo
    {
        public abstract string GetReplyUrl(string mid);          // 返信一覧リストのレスポンスアドレスを取得
        public abstract string GetThreadUrl(string mid);
        public abstract string GetHalfYearChartUrl();
        public abstract string GetNewsUrl();             // 相場ニュースを取得するレスポンスアドレスを取得
        public abstract string GetColumn();               // 日本証券アナリスト協会編　証券分析のためのコラムを取得するレスポンスアドレスを取得
        public abstract string GetCompanyInfo();         // 企業情報を取得するレスポンスアドレスを取得
        public abstract string GetDailyRankingUrl();     // 売買代金デイリーランキングを取得するレスポンスアドレスを取得
        public abstract string GetWeeklyRankingUrl();    // 売買代金ウィークリーランキングを取得するレスポンスアドレスを取得
        public abstract string GetMonthlyRankingUrl();   // 売買代金マンスリーランキングを取得するレスポンスアドレスを取得
        public abstract string GetBaseUrl();             // ベースアドレスを取得する
        public abstract string GetMessageUrl(string mid);     // 掲示板ページ1番、2番、3番
        public abstract string GetMessageListFromUserId(string sender);   // 掲示板の最初のページにおいて選択したIDの書き込みを順に表示する。
        public abstract string GetPostedSelf();          // 自分の投稿が順にレスポンスされる。
        public abstract bool IsValidYahooCode(string code);
        public abstract string GetChartHtml(WebBrowser webBrowser1);
        public abstract int GetTopicId(string code);
        public abstract uint GetDisplayRows();
        public abstract void GetOtherInfo(string code, HtmlDocument doc);
        /// <summary>
        /// The result is read from the given document, so callers need a page that has already
        /// loaded.
        /// </summary>
        public abstract int GetMaxTitleNo(HtmlDocument doc, bool isCheckLock);
        public abstract int GetSid(string code);
        public abstract int GetBoard(string code);
        public abstract string GetContents(string mid);

        public abstract void GetTitleLists(string longCode, int pageNo);

        public abstract void SaveAllTitleList(string code);

        /// <summary>
        /// Nothing here assigns these fields, so they stay null or zero until a subclass or caller
        /// sets them, and must be set before the abstract methods that use them run.
        /// </summary>
        protected CurrentContext context = null;
        protected TextBox console = null;
        protected StatusStrip statusStrip = null;
        protected WebBrowserController ndbControl = null;
        protected int displayRows = 0;
        /// <summary>
        /// A non-generic Hashtable, so readers have to cast both keys and values themselves.
        /// </summary>
        protected Hashtable edinetlist = null;
    }
}
