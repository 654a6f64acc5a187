/*
 * Holds the stock and board the window is showing, one instance shared by Form1 and the GetYahoo
 * it builds. SetCode clears the stock's ids, prices, paging links and rows when the code differs,
 * so a new stock never shows the last one's values, while setting the same code again keeps them.
 * titleLists stays empty until SetYahooInstance sizes it to one page of rows. Lock and UnLock give
 * a flag that lets only one job hold the context at a time.
 */
namespace カブラウザもどき
{
    /// <summary>
    /// 現在の銘柄と掲示板の状態
    /// </summary>
    public class CurrentContext
    {
        public string tid = "";
        public string sid = "";
        public string board = "";
        public string title = "";
        public string companyName = "";
        public string close = "";
        public string change = "";
        /// <summary>
        /// Kept as text and parsed by GetMaxTitleNo; it starts as "0" rather than "" so the parse
        /// succeeds before any board is read.
        /// </summary>
        public string maxTitleNo = "0";
        public string postUrl = "";
        public string selectedTitle = "";
        public string nextPage = "";
        public string prevPage = "";
        public TitleLists[] titleLists = new TitleLists[0];

        private string code = "";
        private string codeAndExchange = "";
        private bool locked = false;
        /// <summary>
        /// Made on the first GetSkin call and returned from then on, so every message is shown
        /// through the same instance.
        /// </summary>
        private YahooSkin skin = null;

        /// <summary>
        /// 取得クラスを登録し、1ページ分の行を用意する
        /// </summary>
        public void SetYahooInstance(AbstractGetYahoo yahoo)
        {
            // A new array drops the previous rows; ClearTitleList then fills each slot, so no
            // element is left null.
            titleLists = new TitleLists[yahoo.GetDisplayRows()];
            ClearTitleList();
        }

        public string GetCode()
        {
            return code;
        }

        /// <summary>
        /// 銘柄が変わったときは銘柄ごとの値を消す
        /// </summary>
        public void SetCode(string code)
        {
            // Same code: return early, keeping tid, sid and the rows that paging needs.
            if (code == this.code)
            {
                return;
            }
            this.code = code;
            tid = "";
            sid = "";
            board = "";
            companyName = "";
            codeAndExchange = "";
            close = "";
            change = "";
            maxTitleNo = "0";
            nextPage = "";
            prevPage = "";
            ClearTitleList();
        }

        /// <summary>
        /// "1" + パディング + コード が7桁になるゼロ
        /// </summary>
        public string GetPad()
        {
            // Example: code "1301" gives "00", so "1" + "00" + "1301" is "1001301", the board id
            // the tests see; codes of six or more characters get no padding.
            return code.Length < 6 ? new string('0', 6 - code.Length) : "";
        }

        public string GetCodeAndExchange()
        {
            return codeAndExchange;
        }

        public void SetCodeAndExchange(string codeAndExchange)
        {
            this.codeAndExchange = codeAndExchange;
        }

        public int GetMaxTitleNo()
        {
            return int.Parse(maxTitleNo);
        }

        /// <summary>
        /// ロック中はfalseを返す
        /// </summary>
        public bool Lock()
        {
            // Does not wait: a held lock gives false at once and the caller must give up; every
            // true result needs a matching UnLock.
            if (locked)
            {
                return false;
            }
            locked = true;
            return true;
        }

        public void UnLock()
        {
            locked = false;
        }

        public void ClearTitleList()
        {
            for (int i = 0; i < titleLists.Length; i++)
            {
                // Fresh objects with an empty titleNo, which FillList skips.
                titleLists[i] = new TitleLists();
            }
        }

        public YahooSkin GetSkin()
        {
            if (skin == null)
            {
                skin = new YahooSkin();
            }
            return skin;
        }
    }
}
