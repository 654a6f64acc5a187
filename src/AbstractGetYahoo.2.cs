namespace カブラウザもどき
{
	/// <summary>
	/// Contract for a board source: builds portal URLs from the current context and scrapes board
	/// pages into it.
	/// </summary>
	public abstract class AbstractGetYahoo : Web 
	{
		protected YahooSkin ys = new YahooSkin();

		public abstract int GetTopicId(string code);
		public abstract int GetMaxTitleNo(System.Windows.Forms.HtmlDocument doc, bool isCheckLock);
		public abstract void GetOtherInfo(string code, System.Windows.Forms.HtmlDocument doc);
		public abstract int GetSid(string code);
		public abstract int GetBorad(string code);
		public abstract bool IsValidYahooCode(string code);
		/// <summary>
		/// Rows per board list page; the scraper and the page-count arithmetic assume the same
		/// size.
		/// </summary>
		public abstract uint GetDisplayRows();

		public abstract string GetChartHtml(System.Windows.Forms.WebBrowser webBrowser1);
		public abstract void GetTitleLists(string longCode, int pageNo);
		public abstract string GetContents(string mid);



		public abstract string GetReplyUrl(string p);
		public abstract string GetThreadUrl(string p);
		public abstract string GetHalfYearChartUrl();
		public abstract string GetNewsUrl();
		public abstract string GetColum();
		public abstract string GetCompanyInfo();
		public abstract string GetDailyRankingUrl();
		public abstract string GetWeeklyRankingUrl();
		public abstract string GetMonthlyRankingUrl();
		public abstract string GetBaseUrl();
		public abstract string GetMassageUrl(string mid);
		public abstract string GetMessageListFromUserId(string sender);
		
		public abstract string GetPostedSelf();
		/// <summary>
		/// Writes a stock's whole post history to a local file.
		/// </summary>
		public abstract void SaveAllTitleList(string code);
	
	}
}
