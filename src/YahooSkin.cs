/*
 * Fills an HTML skin template for a message board page. The constructor reads a skin file into
 * memory and registers a fixed set of &-prefixed placeholder keys with empty values. Callers fill
 * the values through set or ContextToSkin, then getConvertedHtml returns a copy of the skin with
 * each placeholder replaced. The stored skin text is not changed, so one instance can be refilled
 * and rendered again.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

namespace カブラウザもどき
{
    /// <summary>
    /// YAHOO掲示板文字置き換え機能
    /// </summary>
    public class YahooSkin
    {
        /// <summary>
        /// Maps placeholder text to its replacement; the constructor's keys start as empty strings,
        /// so any placeholder never filled is removed from the output rather than left as text.
        /// </summary>
        private Hashtable yTemplate = new Hashtable();
        private String skinfile = "";
        private String skinHtml = "";

        /// <summary>
        /// 既定のスキンで初期化
        /// </summary>
        public YahooSkin() : this("default.html")
        {
        }

        public YahooSkin(String skin)
        {
            yTemplate["&TITLE"] = "";
            yTemplate["&DATE"] = "";
            yTemplate["&NUMBER"] = "";
            yTemplate["&COUNT"] = "";
            yTemplate["&FEELINGS"] = "";
            yTemplate["&NAME"] = "";
            yTemplate["&MESSAGE"] = "";
            yTemplate["&RESURL"] = "";
            yTemplate["&RESNUMBER"] = "";
            yTemplate["&RESNAME"] = "";
            yTemplate["&ABUSEURL"] = "";
            yTemplate["&COMPANYNAME"] = "";
            yTemplate["&COMPANYURL"] = "";
            yTemplate["&CHARTURL"] = "";
            yTemplate["&CHARTIMG"] = "";
            yTemplate["&CHARTDATE"] = "";
            yTemplate["&CHANGE"] = "";
            yTemplate["&CLOSE"] = "";
            yTemplate["&CODE"] = "";
            yTemplate["&M_FINDMSG"] = "";
            yTemplate["&M_NICKNAME"] = "";
            yTemplate["&M_COMMENT_THM"] = "";

            // Resolved against the current working directory, so "default.html" becomes
            // .\skin\default.html.
            skinfile = ".\\skin\\" + skin;
            setSkinHtml(skinfile);

        }

        /// <summary>
        /// 置き換え元キーを返す
        /// </summary>
        /// <param name="key">置き換え元キー</param>
        /// <returns>文字列</returns>
        public string get(String key)
        {
            // Returns null for a key that was never registered or set.
            return (String)yTemplate[key];
        }

        /// <summary>
        /// 置き換え元キーと置き換え先の文字列を記憶する
        /// </summary>
        /// <param name="key">置き換え元キー</param>
        /// <param name="value">置き換え先</param>
        public void set(String key, String value)
        {
            // Any key may be added, not only the constructor's; a null value makes
            // getConvertedHtml leave that placeholder in the text.
            yTemplate[key] = value;
        }

        /// <summary>
        /// 置き換え先を適用させた文字列を返す
        /// </summary>
        /// <returns>文字列</returns>
        public String getConvertedHtml()
        {
            String result = skinHtml;

            // Keys are applied one after another in Hashtable order, which is not defined, so if a
            // value contains another key's text, that text may or may not be replaced as well.
            foreach ( String key in yTemplate.Keys){

                if (yTemplate[key] != null)
                {
                    result = result.Replace(key, yTemplate[key].ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// クリア
        /// </summary>
        public void Clear()
        {

        }

        /// <summary>
        /// スキンを設定
        /// </summary>
        /// <param name="skinfile">スキンファイル</param>
        public void setSkinHtml(String skinfile)
        {

            // The skin is decoded as Shift_JIS; a missing file makes the StreamReader constructor
            // throw, which fails construction of the skin.
            using (StreamReader sr = new StreamReader(skinfile, Encoding.GetEncoding("Shift_JIS")))
            {
                skinHtml = sr.ReadToEnd();

                sr.Close();
            }

        }

        /// <summary>
        /// コンテキストから文字置き換え
        /// </summary>
        /// <param name="context">アプリケーション状態</param>
        public void ContextToSkin(CurrentContext context)
        { 
            // クリア
            Clear();

            // Only these six keys are refreshed from the context; the others keep whatever values
            // were set earlier on this instance, and a null context value leaves its placeholder
            // unreplaced.
            yTemplate["&TITLE"] = context.selectedTitle;
            yTemplate["&CODE"] = context.GetCodeAndExchange();
            yTemplate["&COUNT"] = context.GetMaxTitleNo().ToString();
            yTemplate["&COMPANYNAME"] = context.companyName;
            yTemplate["&CHARTURL"] = "http://stocks.finance.yahoo.co.jp/stocks/chart/?code=" + context.GetCodeAndExchange();
            yTemplate["&CHARTIMG"] = "http://rchart.yahoo.co.jp/t?s=" + context.GetCodeAndExchange();

        }
    }
}
