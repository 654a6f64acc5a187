/*
 * Builds Yahoo board and finance URLs from the stock code held in the shared context, and scrapes
 * the pages that hidden WebBrowsers load. The results go into that context, the console and
 * per-code .dat files. The URL builders read code, pad, tid, board and sid from the context, so
 * GetTopicId, GetSid and GetBoard must fill those values first. Page readers take the context lock
 * where asked and switch a browser's download flags, restoring the flags in finally blocks.
 * GetTitleLists fills context.titleLists one page at a time, while the two SaveAllTitleList
 * methods walk back through earlier pages and append posts to a file.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Threading;




namespace カブラウザもどき
{
	/// <summary>
	/// Yahoo掲示板情報を取得するクラス
	/// </summary>
	public class GetYahoo :AbstractGetYahoo
	{

		// グラフ表示用の非表示WebBrowser
		static private NonDispBrowser ndbLocal = null;
		/// <summary>
		/// ndbLocal is static and is replaced by every constructor call, so IsValidYahooCode in any
		/// instance uses the latest browser. This per-instance controller keeps the browser that
		/// existed when it was built, and GetContents navigates through it.
		/// </summary>
		private WebBrowserController ndbLocalControl =null;

		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public GetYahoo()
		{
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GetYahoo(CurrentContext context,    TextBox console, StatusStrip statusStrip,
			WebBrowserController ndbControl, Hashtable edinetlist)
		{
			this.context      =context;
			this.console      =console;
			this.statusStrip  =statusStrip;
			this.ndbControl   =ndbControl;
			this.edinetlist   =edinetlist;

			// Registers this instance with the shared context.
			context.SetYahooInstance(this);

			// 非表示WebBrowserの初期化をする
			ndbLocal = new NonDispBrowser(statusStrip);
			// A second, separate browser lets GetContents load single messages without replacing
			// the list page that the shared ndbControl browser holds during SaveAllTitleList2.
			this.ndbLocalControl = new WebBrowserController(ndbLocal);
		}

		/// <summary>
		/// Builds the reply URL: board and sid are each "1" + pad + code, and tid is whatever
		/// GetTopicId last stored. An empty code yields "" instead of a URL.
		/// </summary>
		public override string GetReplyUrl(string mid) {
			if (context.GetCode().Equals("")) {
				return "";
			}
			return "http://post.messages.yahoo.co.jp/bbs?mm=FN&action=r"
				+ "&board=1" + context.GetPad() +  context.GetCode()
				+ "&tid=" + context.tid
				+ "&sid=1"+ context.GetPad() + context.GetCode()
				+ "&mid=" + mid;
		}

		/// <summary>
		/// Same scheme as GetReplyUrl but with action=m, and the mid repeated as thr and cur.
		/// </summary>
		public override string GetThreadUrl(string mid) {
			if (context.GetCode().Equals("")) {
				return "";
			}
			return "http://post.messages.yahoo.co.jp/bbs?mm=FN&action=m"
				+ "&board=1" + context.GetPad() +  context.GetCode()
				+ "&tid=" + context.tid
				+ "&sid=1"+ context.GetPad() + context.GetCode()
				+ "&mid=" + mid
				+ "&thr=" + mid
				+ "&cur=" + mid;
		}

		// 半年のチャートURLを取得
		public override string GetHalfYearChartUrl() {
			if (context.GetCode().Equals("")) {
				return "";
			}
			// Uses the code with its exchange suffix, which is set by IsValidYahooCode or
			// GetOtherInfo; before either has run it holds the context's earlier value.
			return "http://stocks.finance.yahoo.co.jp/stocks/chart/?code=" + context.GetCodeAndExchange()
			       + "&ct=z&t=6m&q=c&l=off&z=m&p=m5,m25,s&a=v";
		}

		// ニュースURLを取得
		public override string GetNewsUrl() {
			if (context.GetCode().Equals("")) {
				return "";
			}
			return "http://stocks.finance.yahoo.co.jp/stocks/news/?code=" + context.GetCode();
		}

		// コラムURLを取得
		public override string GetColumn() {
			if (context.GetCode().Equals("")) {
				return "";
			}
			return "http://news.finance.yahoo.co.jp/search/?q="
			       + context.GetCode();
		}

		// 企業情報URLを取得
		public override string GetCompanyInfo() {
			if (context.GetCode().Equals("")) {
				return "";
			}
			return "http://stocks.finance.yahoo.co.jp/stocks/profile/"
 			+ "?code=" + context.GetCode();
		}

		// 日間ランキングを取得
		public override string GetDailyRankingUrl() {
			// The ranking page does not depend on the code, yet an empty code still returns "", as
			// in the weekly and monthly variants.
			if (context.GetCode().Equals("")) {
				return "";
			}
			return "http://messages.yahoo.co.jp/ranking/stocks/postranking_daily.html";
		}

		// 週間ランキングを取得
		public override string GetWeeklyRankingUrl() {
			if (context.GetCode().Equals("")) {
				return "";
			}
			return "http://messages.yahoo.co.jp/ranking/stocks/postranking_weekly.html";
		}

		// 月間ランキングを取得
		public override string GetMonthlyRankingUrl() {
			if (context.GetCode().Equals("")) {
				return "";
			}
			return "http://messages.yahoo.co.jp/ranking/stocks/postranking_monthly.html";
		}

		// 現SessionのBaseURLを返す
		public override string GetBaseUrl() {
			if (context.GetCode().Equals("")) {
				return "";
			}
			// Topic list URL: with code 1234 and pad P, board and sid both become "1P1234", and
			// tid sits between them.
			return "http://messages.yahoo.co.jp/bbs?action=topics&board=1" + context.GetPad() + context.GetCode() + 
				"&tid="   + context.tid +
				"&sid=1"   + context.GetPad() + context.GetCode();
		}

		// mid番号のメッセージを取得するURLを返す
		public override string GetMessageUrl(string mid) {
			if (context.GetCode().Equals("")) {
				return "";
			}
			// Single-message URL that GetContents loads; it uses the board/tid/sid scheme of
			// GetBaseUrl and adds the mid.
			return "http://messages.yahoo.co.jp/bbs?.mm=FN&action=m" +
				"&board=1" + context.GetPad() + context.GetCode()+
				"&tid=" + context.tid +
				"&sid=1"+ context.GetPad() + context.GetCode() +
				"&mid="+ mid;
		}

		// 選択された投稿者のメッセージを取得するURLを返す
		public override string GetMessageListFromUserId(string sender) {
			if (context.GetCode().Equals("")) {
				return "";
			}
			// The query is only the sender name; the code plays no part except that an empty code
			// returns "".
			return "http://search.messages.yahoo.co.jp/search/"+
				"?p=" + sender;
		}

		// 最初の40件を取得するURLを返す
		public  string GetLoadUrl() {
			// Board, sid and tid are fixed here; no context value is used.
			return "http://messages.yahoo.co.jp/bbs?.mm=FN&action=l&board=1003864&sid=1003864&tid=bb0ia9c0bdbbf";
		}

		// 5件まとめて取得するURLを返す
		public string GetMatomeUrl(string mid) {
			// Five-post page ending at mid. Unlike the other builders, it takes board and sid from
			// GetBoard and GetSid rather than from pad and code, and it does no empty-code check.
			return "http://messages.yahoo.co.jp/bbs?.mm=FN&action=5"
			+ "&board=" + context.board
			+ "&tid=" + context.tid
			+"&sid=" + context.sid
			+"&mid=" + mid;
		}
		/// <summary>
		/// 自分が投稿した投稿一覧を取得するためのURLを返す
		/// </summary>
		public override string GetPostedSelf() {
			return "http://messages.yahoo.co.jp/my.html";
		}

        public override bool IsValidYahooCode(string code)
        {
		    // Loads the mobile board page for the code in the static browser. The error-page title
		    // means the code is unknown, so false is returned with a console note.
		    bool result = false;
			string _url = "http://m.finance.yahoo.co.jp/stock/bbs?code="+code;
			HtmlDocument doc = null;
			try {
				ndbLocal.NavigateAndWait(_url);
				doc = ndbLocal.Document;
				if (doc.Title.ToString()=="エラー - Y!ファイナンス") {
					console.AppendText("( ・益・)ﾉ > そんなもんねぇよ。　 " +code+"\r\n");
				}
				else {
					// とりあえず会社名をセット
					string company = doc.Title.ToString();
					// The company name is the title text before the first '【'; a title without
					// that character is kept whole.
					context.companyName = company.Split(new char[] {'【'})[0];
					console.AppendText(doc.Title.ToString()+ "\r\n");
					string attrib = "";
					HtmlElementCollection anchors = doc.GetElementsByTagName("A");
					foreach (HtmlElement elem in anchors) {
						attrib = elem.GetAttribute("href");
						// The code is stored inside the anchor loop, so the context takes the new
						// code only when the page has at least one A element.
						context.SetCode(code);
						// An href equal to the stock URL plus one of three suffixes gives the code
						// with exchange: "...stock?code=1234.T" stores "1234.T".
						if (attrib.ToString()=="http://m.finance.yahoo.co.jp/stock?code="+ context.GetCode()+".T"
						    || attrib.ToString()=="http://m.finance.yahoo.co.jp/stock?code="+ context.GetCode()+".O"
						    || attrib.ToString()=="http://m.finance.yahoo.co.jp/stock?code="+ context.GetCode()+".Q") {
							context.SetCodeAndExchange(elem.GetAttribute("href").Replace("http://m.finance.yahoo.co.jp/stock?code=",""));
						}
					}
					// Any non-error title counts as valid, even when no matching stock link was
					// found.
					result=true;
				}
			} finally {
			}
			return result;
		}

  
        /// <summary>
        /// Rows per list page. SaveAllTitleList2 divides the highest message number by this value
        /// to bound its page loop.
        /// </summary>
        public override uint GetDisplayRows() {
        	return 40;
        }

		// yahooグラフイメージのHTML生成
		public override string GetChartHtml(WebBrowser webBrowser1) {

			int majorVersion = webBrowser1.Version.Major;

			string str ="";
			// Browser versions above 6 get fixed image widths of 400 and 200 pixels; older ones
			// get none, as the note below explains.
			if (majorVersion > 6) {
				str="<style type='text/css'>TD.y_chart { font-size: 12px; background: #EEEEDD; border: 1px; }</style>";
				str+="<br><table border='1' cellspacing='0'><tr>";
				str+="<td class='y_chart'>日足</td><td class='y_chart'>1週間</td></tr><tr>";
				// The three chart images share one query and differ only in the path letter (z, g,
				// f) and in width.
				str+="<td rowspan='3'>"+"<img src='http://rchart.yahoo.co.jp/z?s="+context.GetCodeAndExchange()+"&t=6m&l=off&z=m&q=c&a=v&c=' width='400'></img>";
				str+="</td><td rowspan='1'>";
				str+="<img src='http://rchart.yahoo.co.jp/g?s="+context.GetCodeAndExchange()+"&t=6m&l=off&z=m&q=c&a=v&c=' width='200'></img>";
				str+="</tr><tr><td class='y_chart'>日中足</td></tr><tr><td rowspan='1'>";
				str+="<img src='http://rchart.yahoo.co.jp/f?s="+context.GetCodeAndExchange()+"&t=6m&l=off&z=m&q=c&a=v&c=' width='200'></img>";
				str+="</td></tr></table>";
			} else {
				// グラフ全体のゆがみのバグの回避策として
				// widthを指定しないようにしている
				str="<style type='text/css'>TD.y_chart { font-size: 12px; background: #EEEEDD; border: 1px; }</style>";
				str+="<br><table border='1' cellspacing='0'><tr>";
				str+="<td class='y_chart'>日足</td><td class='y_chart'>1週間</td></tr><tr>";
				str+="<td rowspan='3'>"+"<img src='http://rchart.yahoo.co.jp/z?s="+context.GetCodeAndExchange()+"&t=6m&l=off&z=m&q=c&a=v&c='></img>";
				str+="</td><td rowspan='1'>";
				str+="<img src='http://rchart.yahoo.co.jp/g?s="+context.GetCodeAndExchange()+"&t=6m&l=off&z=m&q=c&a=v&c=' ></img>";
				str+="</tr><tr><td class='y_chart'>日中足</td></tr><tr><td rowspan='1'>";
				str+="<img src='http://rchart.yahoo.co.jp/f?s="+context.GetCodeAndExchange()+"&t=6m&l=off&z=m&q=c&a=v&c=' ></img>";
				str+="</td></tr></table>";
			}
			return str;
		}

		//  Board番号取得
		public override int GetTopicId(string code) {

			int ret = 0;

			// edinetlist values are comma-separated, and the fourth field (index 3) becomes tid,
			// so "a,b,c,d" gives "d". A code not in the list is used as tid itself. Either way 0
			// is returned.
			if (edinetlist.ContainsKey(code)) {
				context.tid = ((string)edinetlist[code]).Split(new Char[]{','})[3];
				return ret;
			}

			context.tid = code;
			return ret;
		}


		//  HTMLから　TopicID番号取得
		public int GetTopicId(HtmlDocument doc, bool isCheckLock) {

			bool flag = false;
			string line = "";

			// An error page returns -1 before any lock is taken, so nothing needs releasing.
			if (doc.Title.ToString().Equals("Yahoo!掲示板 - エラー")) {
				console.AppendText("（｡・-・）ﾖｲﾖｲ...変な値が返ってるよ...\r\n");
				return -1;
			}


			// Callers that already hold the lock pass false, and the finally block unlocks only
			// when the lock was taken here.
			if (isCheckLock) {
				if (! context.Lock()) {
					MessageBox.Show("銘柄コードは現在ロックされています\nしばらくお待ちください");
					return -1;
				}
			}

			try	{
				foreach (HtmlElement elem in doc.GetElementsByTagName("LINK")) {
					// Only alternate LINK tags are read. The &amp; entity is decoded so the tag
					// splits on '&' into its query parameters.
					line = elem.OuterHtml.Replace("&amp;","&");
					if (line.IndexOf("rel=alternate") == -1) {
						continue;
					}
		
					string [] arry = line.Split('&');
		
					foreach (string str in arry) {
						// Pieces of three characters or fewer are skipped, which keeps
						// Substring(0,3) in range.
						if (str.Length <= 3) {
							continue;
						}
						if (str.Substring(0,3).Equals("tid")) {
							// The value runs from the first '=' up to the next quote, so the piece
							// tid=abc" gives "abc".
							string tid = str.Split('=')[1].Split('"')[0];
							context.tid = tid;

							Console.WriteLine(context.GetCode() + ": "+ GetBaseUrl() + "&tid=" + context.tid);

							// Each found tid appends one line to TitleList.txt. The Logs\kabu
							// folder must exist under the working directory, or StreamWriter
							// throws.
							using (StreamWriter writer = new StreamWriter(@".\Logs\kabu\TitleList.txt",true)) {
								writer.WriteLine(context.GetCode() + ": "+ GetBaseUrl() + "&tid=" + context.tid);
								writer.Close();
							}
							flag = true;
						}
						if (flag) {
							break;
						}
					}
					if (flag) {
						break;
					}
				}
			} finally {		
				if (isCheckLock) {
					context.UnLock();
				}
			}
	   
			// Returns 0 whether or not a tid was found; if none was found, context.tid keeps its
			// earlier value.
			return 0;
		}


		public override int GetMaxTitleNo(HtmlDocument doc,bool isCheckLock) {
			// Scans every anchor for the highest message number on the page, and stores the last
			// post-host link seen in context.postUrl.
			int maxNo = -1;
			string line = "";

			if (doc.Title.ToString().Equals("Yahoo!掲示板 - エラー")) {
				console.AppendText("（｡・-・）ﾖｲﾖｲ...変な値が返ってるよ...\r\n");
				return -1;
			}

			if (isCheckLock) {
				if (! context.Lock()) {
					MessageBox.Show("銘柄コードは現在ロックされています\nしばらくお待ちください");
					return -1;
				}
			}
			try {
				foreach (HtmlElement elem in doc.GetElementsByTagName("A")) {
					line = elem.GetAttribute("href");
					// 33 is the length of the post-host prefix, and the length test keeps
					// Substring in range.
					if (line.Length > 33 && line.Substring(0,33).Equals("http://post.messages.yahoo.co.jp/")) {
						context.postUrl = line.ToString();
					}
					// Message links are recognised by their first 47 characters, and only hrefs
					// longer than 50 characters are checked.
					if (line.Length > 50 && line.Substring(0,47).Equals("http://messages.yahoo.co.jp/bbs?.mm=FN&action=m")) {
						// Splitting the anchor HTML on "mid=" and "\">" leaves the number as the
						// second piece, so href="...&mid=123"> gives "123". A piece that does not
						// parse as an integer is ignored.
						string [] arry = {"mid=","\">"};
						string [] splitstring = elem.OuterHtml.Split(arry,System.StringSplitOptions.None);
						if (splitstring.Length > 1) {
							line = splitstring[1];
							int no = 0;
							if (int.TryParse(line, out no)) {
								if (maxNo < no) {
									maxNo = no;
								}
							}
						}
					}
				}
				// When no message link is found, maxTitleNo becomes "-1" and -1 is returned.
				context.maxTitleNo = maxNo.ToString();
			} finally {
				if (isCheckLock) {
					context.UnLock();
				}
			}
			return maxNo;
		}

		public override void GetOtherInfo(string code,HtmlDocument doc) {
			try {
				foreach (HtmlElement elem in doc.GetElementsByTagName("IMG")) {
					string  strSrc = elem.GetAttribute("src");
					try
					{
						// The first chart image whose src starts with either chart-host prefix
						// gives the code with exchange: "...t?s=1234.T&t=..." yields "1234.T".
						if (strSrc.Length >= 36 && (strSrc.Substring(0,30).Equals("http://rchart.yahoo.co.jp/t?s=") 
						                            || strSrc.Substring(0,30).Equals("http://gchart.yahoo.co.jp/t?s="))==true) {
							string line = strSrc.ToString().Substring(30, strSrc.Length-30) ;
							context.SetCodeAndExchange(line.Split('&')[0]);
							break;
						}
					}
					catch(NullReferenceException)
					{
						// An image with a null src resets the code with exchange to "", and the
						// scan goes on to the next image.
						context.SetCodeAndExchange("");
					}
				}
		
		
		
				// DIV scanning stops after four labelled DIVs have been read. A kabu_meigara DIV
				// counts only when it contains a link, whose text becomes the company name.
				int count = 0;
				foreach (HtmlElement elem in doc.GetElementsByTagName("DIV")) {
					if (count == 4) {
						break;
					}
					string line = elem.GetAttribute("className");
					switch (line) {
						case "kabu_meigara" :
							context.title = elem.InnerText;
							if (elem.GetElementsByTagName("A").Count > 0) {
								context.companyName = elem.GetElementsByTagName("A")[0].InnerText;
								count ++;
							}
							break;
						case "kabu_date" :
							// Date, price and change go into the skin as raw HTML; price and
							// change also go to the context as plain text.
							context.GetSkin().set("&DATE",elem.InnerHtml);
							count ++;
							break;
						case "kabu_number_price" :
							context.GetSkin().set("&CLOSE",elem.InnerHtml);
 							context.close= elem.InnerText;
							count ++;
							break;
						case "kabu_number_change" :
 							context.GetSkin().set("&CHANGE",elem.InnerHtml);
							context.change= elem.InnerText;
							count ++;
							break;
						default:
							break;
					}
				}
			} catch (IndexOutOfRangeException e) {
			    // Index and null errors are printed to the console instead of propagating, so
			    // fields already set keep their new values.
			    console.AppendText(e.ToString()+ "\r\n");
			} catch (NullReferenceException  n) {
			    console.AppendText(n.ToString()+ "\r\n");
			}
		}


		// TopicID用のSession番号取得
		public override int GetSid(string code) {

			int ret = -1;
			if (edinetlist.ContainsKey(code)) {
				// Field index 2 of the edinetlist entry becomes sid.
				context.sid = ((string)edinetlist[code]).Split(new Char[]{','})[2];
			}
			// If sid is still empty, it becomes "100" + code (1234 gives "1001234") and -1 is
			// returned. A sid kept from an earlier code counts as found and returns 0.
			if (! context.sid.Equals("")) {
				ret = 0;
			} else {
				context.sid = "100"+ code;
			}
			return ret;
		}

		// TopicID用のSession番号取得
		public override int GetBoard(string code) {

			int ret = -1;
			if (edinetlist.ContainsKey(code)) {
				// Same rule as GetSid, using field index 1 for board.
				context.board = ((string)edinetlist[code]).Split(new Char[]{','})[1];
			}
			if (! context.board.Equals("")) {
				ret = 0;
			} else {
				context.board = "100"+ code;
			}
			return ret;
		}


		// 前後のTitleListを取得する
		// 1:　次の40件をgetする
		// -1:　前の40件をgetする
		// 0:　最初の40件をgetする
		public override void GetTitleLists(string longCode,int pageNo) {

			string targetUrl="";
			// ret stays 0 unless the stored next or previous link is missing, or GetTopicId
			// returns otherwise.
			int    ret=0;

			// List pages load in the shared browser that was passed to the constructor.
			NonDispBrowser ndb = (NonDispBrowser)ndbControl.GetBrowser();  


			switch(pageNo) {
				case (1) :
					// The old list is cleared only when a target URL exists, so a missing link
					// leaves the current list as it was.
					if (context.nextPage == null || context.nextPage.Equals("")) {
						ret = -1;
					} else {
						targetUrl = context.nextPage;
						context.ClearTitleList();
					}
					break;
				case (-1) :
					if (context.prevPage == null || context.prevPage.Equals("")) {
						ret = -1;
					} else {
						context.ClearTitleList();
						targetUrl = context.prevPage;
					}
					break;
				case (0):
				default :
					// For the first page, the lock is held only while tid and the base URL are
					// worked out; it is released and taken again below for the download.
					if (! context.Lock()) {
						MessageBox.Show("銘柄コードは現在ロックされています\nしばらくお待ちください");
						return;
					}
					try {
						ret = GetTopicId(context.GetCode());
						targetUrl = GetBaseUrl();
					} finally {
						context.UnLock();
					}
					break;
			}

			// 戻しておく
			ComConstants dlControlBackup  = ndbControl.DlControl;

			if (ret == 0) {

				if (! context.Lock()) {
					MessageBox.Show("銘柄コードは現在ロックされています\nしばらくお待ちください");
					return;
				}

				try {

					// Images are allowed, while scripts, Java and ActiveX are blocked for the list
					// page. The flags saved above are restored in finally.
					ComConstants dlControl  = ComConstants.DLCTL_DLIMAGES | ComConstants.DLCTL_NO_SCRIPTS |
					                           ComConstants.DLCTL_NO_JAVA | ComConstants.DLCTL_NO_RUNACTIVEXCTLS |
					                           ComConstants.DLCTL_NO_DLACTIVEXCTLS;
					ndbControl.DlControl = dlControl;

					// A failed navigation is only reported; parsing goes on with whatever document
					// the browser holds.
					if (! ndb.NavigateAndWait(targetUrl))
					{
						console.AppendText("（｡・-・）失敗ｼﾀﾖｳﾀﾞ...もう一回やって！\r\n");
					}

					console.AppendText("( ･∀･)ﾉ > げっと！　 "+ context.GetCode() + "\r\n");

					HtmlDocument doc = ndb.Document;

					// Returning here still runs the finally block, so the lock and the flags are
					// restored.
					if (doc.Title.Equals("Yahoo!掲示板 - エラー")) {
						console.AppendText("（｡・-・）ﾖｲﾖｲ...変な値が返ってるよ...\r\n");
						return;
					}

					// Rows come from the fourth TABLE whose text contains the posting-time header;
					// the earlier matches are passed over.
					int count = 0;
					int index=0;
					foreach (HtmlElement  elem in doc.GetElementsByTagName("TABLE") ) {
						if (elem.InnerText != null && elem.InnerText.IndexOf("投稿時間") != -1) {
							count ++;
							if (count == 4) {
								HtmlElementCollection trs = elem.GetElementsByTagName("TR");
								foreach (HtmlElement  tr in trs ) {
									HtmlElementCollection tds = tr.GetElementsByTagName("TD");
									int titleNo =0;
									bool succ = false;
									if (tds.Count > 0)
										succ = int.TryParse(tds[0].InnerText, out titleNo);
									// Only nine-cell rows with a number above 1 are kept; index
									// grows past context.titleLists' size on long pages.
									if (tds.Count == 9 && succ && titleNo > 1) {
										context.titleLists[index].titleNo = titleNo.ToString();          // メッセージ番号
										context.titleLists[index].title = tds[1].InnerText;          // タイトル
										context.titleLists[index].sender = tds[4].InnerText;          // ハンドル
										context.titleLists[index].emotion = tds[5].InnerText;          // 気分
										context.titleLists[index].sendTime = tds[8].InnerText;          // 投稿時間
										index++;
									}
								}
							}
						}
					}

					// Links are found by their visible labels. A label missing from the page
					// leaves the earlier prevPage or nextPage value in place.
					foreach (HtmlElement elem in doc.GetElementsByTagName("A")) {
						if (elem.InnerText == "前の40件") context.prevPage = elem.GetAttribute("href");
						if (elem.InnerText == "次の40件") context.nextPage = elem.GetAttribute("href");
					}
		
					// Header data is read from this page only while the company name is still
					// empty.
					if (context.companyName == "") {
						GetOtherInfo(context.GetCode(),doc);
					}
				} finally {
					context.UnLock();
					ndbControl.DlControl= dlControlBackup;
				}
	
			} else {
				console.AppendText("( ・益・)　ﾉ > ﾖｲﾖｲわかんねぇよ。\r\n");
			}


		}

		// mid単位のYahoo掲示板内容取得
		public override string GetContents(string mid) {

			// Possible results: the error title on an error page, "Navigate 失敗" on a failed
			// navigation, "contents get error!" on a null reference, "" when no s130 cell exists,
			// and otherwise the first s130 cell's HTML.
			string ret="";
			ComConstants dlControlBackup  = ndbLocalControl.DlControl;

			// 画像抑止
			ComConstants dlControl  = ComConstants.DLCTL_NO_SCRIPTS | ComConstants.DLCTL_NO_JAVA |
			                          ComConstants.DLCTL_NO_RUNACTIVEXCTLS | ComConstants.DLCTL_NO_DLACTIVEXCTLS;
			ndbLocalControl.DlControl = dlControl;
			// The local browser is used so that list pages held by the shared browser stay loaded;
			// the flags are restored in finally.
			NonDispBrowser ndb = (NonDispBrowser)ndbLocalControl.GetBrowser();  

			try {
				string url= GetMessageUrl(mid);

				statusStrip.Text = url;
				if (! ndb.NavigateAndWait(url))
				{
					console.AppendText("（｡・-・）失敗ｼﾀﾖｳﾀﾞ...もう一回やって！\r\n");
					return "Navigate 失敗";
				} 

				HtmlDocument doc2 = ndb.Document;
				if (doc2.Title=="Yahoo!掲示板 - エラー")
				{
					return doc2.Title;
				}
				// The context title and the skin are updated before the body is searched, so they
				// change even when no body cell is found.
				context.title = doc2.Title;

				HtmlElementCollection tds = doc2.GetElementsByTagName("TD");

				YahooSkin yahooSkin = context.GetSkin();
				yahooSkin.ContextToSkin(context);
				bool found=false;
				foreach (HtmlElement elem in tds) {
					string line = elem.GetAttribute("className");
					if (line == null){
						continue;
					}

					switch (line) {
						case "s130" :
							// CRLF becomes <BR> so the line breaks survive when the body is shown
							// as HTML.
							ret = elem.InnerHtml.Replace("\r\n","<BR>");
							found=true;
							break;
						default:
							break;
					}
					if (found) {
						break;
					}
				}
			} catch (NullReferenceException e) {
				console.AppendText(e.ToString()+ "\r\n");
				return "contents get error!";
				
			} finally {
				ndbLocalControl.DlControl = dlControlBackup;
			}
			return ret;
		}

		// mid単位のYahoo掲示板内容取得
		// M Yahooをパースして取得する方法
		private string GetContentsFromMobileSite(string mid) {
			// Tries three searches on the mobile board page and returns the first hit, or
			// "contents get error!" when none matches.
			NonDispBrowser ndb = (NonDispBrowser)ndbControl.GetBrowser();  

			try {
				string targetUrl = "http://m.finance.yahoo.co.jp/stock/bbs?code="+context.GetCode();
				ndb.NavigateAndWait(targetUrl);
				bool found=false;
				HtmlDocument doc = ndb.Document;
				HtmlElementCollection all   = doc.All;
				HtmlElementCollection divs  = doc.GetElementsByTagName("article");
				HtmlElementCollection divs2 = doc.GetElementsByTagName("h3");

				Console.WriteLine("message id: "+mid);
				
				//  MIDから  <h3 class="title">　
				//  〜 <p id="...">　から告知の取得
				for (int i=0;i<all.Count;i++) {
					// First pass: find an element of class title whose text contains the mid, then
					// check the ten elements starting at it, in document order, for one of class
					// text.
					if (all[i].GetAttribute("classname") == "title" && all[i].InnerText.IndexOf(mid) != -1){
						for(int k =0;k<10;k++) {
							Console.WriteLine(all[i+k].InnerText);
							if (all[i+k].GetAttribute("classname") =="text") {
								return all[i+k].InnerText;
							}
						}
					}
				}

				// Second pass: the nth h3 is paired with the nth article, whose HTML is returned.
				for (int i=0;i<divs2.Count;i++) {
					if (divs2[i].InnerText.IndexOf(mid)!=-1) {
						return divs[i].InnerHtml;
					}
				}
				// Third pass: a title article containing the mid sets found, then the first text
				// article that also contains the mid is returned.
				foreach (HtmlElement elem in divs) {


					if (elem.GetAttribute("className")=="title")
					{
						if (elem.InnerText.IndexOf(mid)!=-1) {
							found=true;
						}
					}
					if (elem.GetAttribute("className")=="text" && found==true) {
						if (elem.InnerText.IndexOf(mid)!=-1) {
							return elem.InnerHtml;
						}
					}
				}

			} finally {
			}
			return "contents get error!";
		}

		// 全タイトルリストの取得
		public void SaveAllTitleList2(string code) {

			// Does nothing for an empty code, when the .dat file already exists, or when the lock
			// is busy. Once taken, the lock is held for the whole download.
			if (code == "" || code == null) {
				return;
			}

			NonDispBrowser ndb = (NonDispBrowser)ndbControl.GetBrowser();  
			bool breakFlag = false;
			string localPath = @".\Logs\kabu\"+ code + ".dat";
			if (File.Exists(localPath)) {
				return;
			}
			if (! context.Lock()) {
				MessageBox.Show("銘柄コードは現在ロックされています\nしばらくお待ちください");
				return;
			}
			try {
				// Sets tid so that GetBaseUrl points at this code's topic list.
				GetTopicId(code);
				TitleLists list = new TitleLists();
				ndb.NavigateAndWait(GetBaseUrl());
				string tPath = @".\Logs\kabu\"+ code + ".dat";
				using (StreamWriter writer = new StreamWriter(tPath,true)) {
					// The header line holds "0", tid, code with exchange and company name, joined
					// by Form1.delimiter.
					writer.WriteLine("0" + Form1.delimiter
					                 + context.tid + Form1.delimiter
					                 + context.GetCodeAndExchange()  + Form1.delimiter
					                 + context.companyName );
					// false is passed because the lock is already held here.
					context.maxTitleNo = GetMaxTitleNo(ndb.Document,false).ToString();
					int i =0;

					// Page bound: a maximum of 85 with 40 rows per page gives 85/40+1 = 3 pages at
					// most. The loop also ends when no previous-page link is found.
					for(i=0;i<(context.GetMaxTitleNo()/GetDisplayRows()+1);i++)  {
						statusStrip.Text = ndb.Url.ToString();
						HtmlDocument doc = ndb.Document;
						// Reset first, so a page without the link ends the loop below.
						context.prevPage = "";
						foreach (HtmlElement elem in doc.GetElementsByTagName("A")) {
							if (elem.InnerText == "前の40件") {
								context.prevPage = elem.GetAttribute("href");
								break;
							}
						}

						int count = 0;
						int index = 0;
						foreach (HtmlElement  elem in doc.GetElementsByTagName("TABLE") ) {
							if (elem.InnerText != null && elem.InnerText.IndexOf("投稿時間") != -1) {
								count ++;
								if (count == 4) {
									HtmlElementCollection trs = elem.GetElementsByTagName("TR");
									foreach (HtmlElement  tr in trs ) {
										HtmlElementCollection tds = tr.GetElementsByTagName("TD");
										int titleNo =0;
										bool succ = false;
										if (tds.Count > 0)
											succ = int.TryParse(tds[0].InnerText, out titleNo);

										// Rows numbered above the maximum read at the start are
										// skipped.
										if (tds.Count == 9 && succ && titleNo > 1 && titleNo <= context.GetMaxTitleNo()) {
											list.titleNo =titleNo.ToString();          // メッセージ番号
											list.title = tds[1].InnerText;          // タイトル
											list.sender = tds[4].InnerText;          // ハンドル
											list.emotion = tds[5].InnerText;          // 気分
											list.sendTime = tds[8].InnerText;          // 投稿時間
											// Each kept row loads its body through GetContents,
											// one navigation per message in the separate browser.
											list.content = GetContents(list.titleNo);
											list.WriteLine2(writer);
											index++;
											if (index % 100 == 0) {
												writer.Flush();
											}
										}
									}
								}
							}
							if (breakFlag) {
								break;
							}

						}
						if (breakFlag) {
							break;
						}
						console.AppendText(context.prevPage + "\r\n");
						if (context.prevPage!="") {
							ndb.NavigateAndWait(context.prevPage);
						} else {
							break;
						}
					}
					// The writer is closed before the sort so that Utils.SortUniqTitleList gets
					// the complete file.
					writer.Close();
					Utils.SortUniqTitleList(tPath);
				}
			} finally {
				context.UnLock();
			}
		}



		// 全タイトルリストの取得（5件分）
		public override void SaveAllTitleList(string code) {

			// Same preconditions, lock and header line as SaveAllTitleList2, but each page holds
			// up to five full posts, so no separate fetch per message is needed.
			int maxNo = 0;
			if (code == "" || code == null) {
				return;
			}

			NonDispBrowser ndb = (NonDispBrowser)ndbControl.GetBrowser();  
			string localPath = @".\Logs\kabu\" + code + ".dat";
			if (File.Exists(localPath)) {
				return;
			}
			if (! context.Lock()) {
				MessageBox.Show("銘柄コードは現在ロックされています\nしばらくお待ちください");
				return;
			}
			try {
				// Reads the highest number from the topic list, then opens the five-post page that
				// ends at that number.
				ndb.NavigateAndWait(GetBaseUrl());
				context.maxTitleNo = GetMaxTitleNo(ndb.Document,false).ToString();
				ndb.NavigateAndWait(GetMatomeUrl(context.maxTitleNo));

				string tPath = @".\Logs\kabu\" + code + ".dat";
				using (StreamWriter writer = new StreamWriter(tPath,true)) {
					writer.WriteLine("0" + Form1.delimiter
					                 + context.tid + Form1.delimiter
					                 + context.GetCodeAndExchange()  + Form1.delimiter
					                 + context.companyName );

					int i =0;

					// At most max/5+1 pages, so 12 gives 3. On an error page the method returns at
					// once: the writer is disposed and the lock released, but the file is not
					// sorted.
					for(i=0;i<(context.GetMaxTitleNo()/5+1);i++)  {
						statusStrip.Text = ndb.Url.ToString();
						HtmlDocument doc = ndb.Document;
						if (doc.Title=="Yahoo!掲示板 - エラー")
						{
							return;
						}
						context.prevPage = "";
						// The previous-five link, reset to "" above, decides whether the walk
						// continues.
						foreach (HtmlElement elem in doc.GetElementsByTagName("A")) {
							if (elem.InnerText == "前の5件") {
								context.prevPage = elem.GetAttribute("href");
								break;
							}
						}
						int index = 0;
						TitleLists list= new TitleLists();
//5番目
						HtmlElement el6 = Utils.GetElementByClassName(doc,"s130","TD", 5);
						if (el6 != null)
						{
							// Six parents up from the body cell is the post's container. Its first
							// TR holds the title in TD[1] and the time line in TD[2].
							HtmlElement ptParent2 = el6.Parent.Parent.Parent.Parent.Parent.Parent;
							HtmlElement el5 = ptParent2.GetElementsByTagName("TR")[0];
							// Sender and emotion stay unset when the nameId link or the emotion
							// element is missing.
							HtmlElement el6_nameId = Utils.GetElementByClassName(ptParent2,"nameId");
							if (el6_nameId != null)
							{
								list.sender = el6_nameId.GetElementsByTagName("A")[0].InnerText.Trim();
							}
							HtmlElement el7 = Utils.GetEmotionElement(ptParent2);
							if (el7 != null)
							{
								list.emotion = el7.InnerText.Replace("投稿時の気持ち: ","").Trim();
							}
							// タイトル
							list.title = el5.GetElementsByTagName("TD")[1].InnerText.Trim();
							// ParseTitle's first part is the send time, the second must parse as an
							// integer, the third is the message number.
							string[] str =Utils.ParseTitle(el5.GetElementsByTagName("TD")[2].InnerText);
							list.sendTime = str[0];
							maxNo = int.Parse(str[1]);
							list.titleNo = str[2];
							// Body HTML with CRLF turned into <BR>, as in GetContents.
							list.content = el6.InnerHtml.Replace("\r\n","<BR>");
							list.WriteLine2(writer);
							// References are dropped after writing, and the next position starts
							// from a new TitleLists.
							el7 = null;
							ptParent2 = null;
							el6_nameId = null;
							el5 = null;
							el6 = null;
							index++;
						}

//4番目
						list = new TitleLists();

						// Fourth post, read with the same steps as the fifth.
						HtmlElement el8 = Utils.GetElementByClassName(doc,"s130","TD", 4);
						if (el8 != null)
						{
							HtmlElement ptParent3 = el8.Parent.Parent.Parent.Parent.Parent.Parent;
							HtmlElement el9 = ptParent3.GetElementsByTagName("TR")[0];
							HtmlElement el0 = Utils.GetElementByClassName(ptParent3,"nameId");
							if (el0 != null)
							{
								list.sender = el0.GetElementsByTagName("A")[0].InnerText.Trim();
							}
							HtmlElement el1 = Utils.GetEmotionElement(ptParent3);
							if (el1 != null)
							{
								list.emotion = el1.InnerText.Replace("投稿時の気持ち: ","").Trim();
							}
							// タイトル
							list.title = el9.GetElementsByTagName("TD")[1].InnerText.Trim();
							string[] str =Utils.ParseTitle(el9.GetElementsByTagName("TD")[2].InnerText);
							list.sendTime = str[0];
							maxNo = int.Parse(str[1]);
							list.titleNo = str[2];
							list.content = el8.InnerHtml.Replace("\r\n","<BR>");
							list.WriteLine2(writer);
							el1 = null;
							ptParent3 = null;
							el0 = null;
							el9 = null;
							el8 = null;
							index++;
						}
						
//3番目
						list = new TitleLists();
						HtmlElement el10 = Utils.GetElementByClassName(doc,"s130","TD", 3);
						if (el10 != null)
						{
							HtmlElement ptParent4 = el10.Parent.Parent.Parent.Parent.Parent.Parent;
							HtmlElement elA = ptParent4.GetElementsByTagName("TR")[0];
							HtmlElement elB = Utils.GetElementByClassName(ptParent4,"nameId");
							if (elB != null)
							{
								list.sender = elB.GetElementsByTagName("A")[0].InnerText.Trim();
							}
							HtmlElement elC = Utils.GetEmotionElement(ptParent4);
							if (elC != null)
							{
								list.emotion = elC.InnerText.Replace("投稿時の気持ち: ","").Trim();
							}
							// タイトル
							list.title = elA.GetElementsByTagName("TD")[1].InnerText;
							string[] str =Utils.ParseTitle(elA.GetElementsByTagName("TD")[2].InnerText);
							list.sendTime = str[0];
							maxNo = int.Parse(str[1]);
							list.titleNo = str[2];
							list.content = el10.InnerHtml.Replace("\r\n","<BR>");
							list.WriteLine2(writer);
							ptParent4 = null;
							elB = null;
							elC = null;
							elA = null;
							el10 = null;
							index++;

						}
//2番目
						list = new TitleLists();
						HtmlElement el13 = Utils.GetElementByClassName(doc,"s130","TD", 2);
						if (el13 != null)
						{
							HtmlElement ptParent5 = el13.Parent.Parent.Parent.Parent.Parent.Parent;
							HtmlElement elD = ptParent5.GetElementsByTagName("TR")[0];
							HtmlElement elE = Utils.GetElementByClassName(ptParent5,"nameId");
							if (elE != null)
							{
								list.sender = elE.GetElementsByTagName("A")[0].InnerText.Trim();
							}
							HtmlElement elF = Utils.GetEmotionElement(ptParent5);
							if (elF != null)
							{
								list.emotion = elF.InnerText.Replace("投稿時の気持ち: ","").Trim();
							}
							// タイトル
							list.title = elD.GetElementsByTagName("TD")[1].InnerText.Trim();
							string[] str =Utils.ParseTitle(elD.GetElementsByTagName("TD")[2].InnerText);
							list.sendTime = str[0];
							maxNo = int.Parse(str[1]);
							list.titleNo = str[2];
							list.content = el13.InnerHtml.Replace("\r\n","<BR>");
							list.WriteLine2(writer);
							elF = null;
							ptParent5 = null;
							elE = null;
							elD = null;
							el13 = null; 
							index++;
						}
//1番目
						list = new TitleLists();
						// The first s130 cell, which is the last one read on each page.
						HtmlElement el16 = Utils.GetElementByClassName(doc,"s130","TD", 1);
						if (el16 != null)
						{
							HtmlElement ptParent6 = el16.Parent.Parent.Parent.Parent.Parent.Parent;
							HtmlElement elG = ptParent6.GetElementsByTagName("TR")[0];
							HtmlElement elH = Utils.GetElementByClassName(ptParent6,"nameId");
							if (elH != null)
							{
								list.sender = elH.GetElementsByTagName("A")[0].InnerText.Trim();
							}
							HtmlElement elI = Utils.GetEmotionElement(ptParent6);
							if (elI != null)
							{
								list.emotion = elI.InnerText.Replace("投稿時の気持ち: ","").Trim();
							}
							// タイトル
							list.title = elG.GetElementsByTagName("TD")[1].InnerText.Trim();
							string[] str =Utils.ParseTitle(elG.GetElementsByTagName("TD")[2].InnerText);
							list.sendTime = str[0];
							maxNo = int.Parse(str[1]);
							list.titleNo = str[2];
							list.content = el16.InnerHtml.Replace("\r\n","<BR>");
							list.WriteLine2(writer);

							elI = null;
							ptParent6 = null;
							elH = null;
							elG = null;
							el16 = null;
							index++;
						}
						if (index % 100 == 0) {
							writer.Flush();
						}

						// The previous-five link moves the walk back one page; an empty link ends
						// it.
						console.AppendText(context.prevPage + "\r\n");
						if (context.prevPage!="") {
							ndb.NavigateAndWait(context.prevPage);
						} else {
							break;
						}
					}
					// Closed before the sort, as in SaveAllTitleList2.
					writer.Close();
					Utils.SortUniqTitleList(tPath);
				}
			} finally {
				context.UnLock();
			}
		}
	}
}
