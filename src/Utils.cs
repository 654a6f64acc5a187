/*
 * Static helpers that search WebBrowser DOM elements by class, tag, contained text or a fixed
 * label cell, split a title line into name, rate and number fields, and rewrite a delimited text
 * file. That rewrite keeps one line per leading integer key and orders the lines by that key,
 * largest first. SortUniqTitleList relies on SortByKey for the ordering and on Form1.delimiter to
 * split each line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace カブラウザもどき
{
    class Utils
    {
        public static HtmlElement GetElementByClassName(HtmlElement elm, string className)
        {
            HtmlElement getElement = null;

            foreach (HtmlElement element in elm.All)
            {
                // The WebBrowser DOM exposes the class attribute under the name "className". The
                // comparison is exact, so an element carrying several classes does not match one
                // of them alone. The first match in document order is returned, or null if none
                // matches.
                if (element.GetAttribute("className") == className)
                {
                    getElement = element;
                    break;
                }
            }
            return getElement;
        }

        public static HtmlElement GetElementByClassName(HtmlElement elm, string className, string tagName)
        {
            HtmlElement getElement = null;

            HtmlElementCollection elements = elm.GetElementsByTagName(tagName);

            foreach (HtmlElement element in elements)
            {
                if (element.GetAttribute("className") == className)
                {
                    getElement = element;
                    break;
                }
            }
            return getElement;
        }

        /// <summary>
        /// iCount is 1-based: an iCount of 2 returns the second element with that class, and 0 or a
        /// negative value never matches, so the result is null.
        /// </summary>
        public static HtmlElement GetElementByClassName(HtmlDocument doc, string className, string tagName, int iCount)
        {
            int count = 0;
            HtmlElement getElement = null;

            HtmlElementCollection elements = doc.GetElementsByTagName(tagName);

            foreach (HtmlElement element in elements)
            {
                if (element.GetAttribute("className") == className)
                {
                    count++;
                    if (count == iCount)
                    {
                        getElement = element;
                        break;
                    }
                }
            }

            return getElement;
        }

        public static HtmlElement GetElementByText(HtmlElement elm, String txt, String tagName)
        {
            HtmlElement getElement = null;

            HtmlElementCollection elements = elm.GetElementsByTagName(tagName);

            foreach (HtmlElement element in elements)
            {
                if (element.InnerText != null)
                {
                    // This is a substring test on the full inner text, so an outer element that
                    // contains the text inside a child also matches. The first match in collection
                    // order is returned.
                    if (element.InnerText.IndexOf(txt) != -1)
                    {
                        getElement = element;
                        break;
                    }
                }

            }

            return getElement;
        }

        public static HtmlElement GetEmotionElement(HtmlElement elm)
        {
            HtmlElement getElement = null;

            HtmlElementCollection elements = elm.GetElementsByTagName("TD");

            foreach (HtmlElement element in elements)
            {
                if (element.InnerText != null)
                {
                    if (element.InnerText.IndexOf("投稿時の気持ち: ") != -1)
                    {
                        // A cell is accepted only if it holds the label text and is also
                        // left-aligned. Other cells containing the same label are passed over.
                        if (element.GetAttribute("align") == "left")
                        {
                            getElement = element;
                            break;
                        }
                    }
                }

            }

            return getElement;
        }

        public static string[] ParseTitle(string src)
        {
            string[] ret = new string[3];

            // Matches a year/month/day hour:minute stamp whose leading digits may be spaces. A
            // line without such a stamp is treated as blank.
            Regex regex = new Regex(@"[1-2][0-9]{3}/( |[0-9])[0-9]/( |[0-9])[0-9] ( |[0-9])( |[0-9])?:( |[0-9])( |[0-9])?");

            MatchCollection mc = regex.Matches(src);
            if (mc.Count == 0)
            {
                //空白行だった場合は null を返す
                return null;
            }

            //掛け率
            string strKakeritsu = src.Split(new char[] { '[' })[1].Split(new char[] { '/' })[1].Replace("]", "").TrimEnd().TrimStart();

            //No.
            string strNo = src.Split(new char[] { '[' })[1].Split(new char[] { '/' })[0].Replace("No.", "").TrimEnd().TrimStart();

            //銘柄名
            string strMeigara = src.Split(new char[] { '[' })[0].TrimStart().TrimEnd();

            // For the part after the first '[', "No.12/ 0.5]" yields a rate of "0.5" and a number
            // of "12", and the name is the trimmed text before '['. A line with no '[' or no '/'
            // after it throws IndexOutOfRangeException.
            ret[0] = strMeigara;
            ret[1] = strKakeritsu;
            ret[2] = strNo;

            return ret;
        }

        public static void SortUniqTitleList(string path)
        {
            //タイトルを並び替え
            IDictionary<int, string> dic = new Dictionary<int, string>();
            using (StreamReader sr = new StreamReader(path))
            {
                // The whole file is read into memory and the reader closed first, because the
                // StreamWriter below reopens the same path for overwriting while the using block
                // is still open.
                StringReader sreader = new StringReader(sr.ReadToEnd());
                sr.Close();
                string line;
                while ((line = sreader.ReadLine()) != null)
                {
                    string[] elements = line.Split(new char[] { Form1.delimiter });
                    // The first field is parsed as the key, so a later line with the same key
                    // replaces an earlier one and only the last duplicate survives. A non-integer
                    // first field throws FormatException.
                    dic[int.Parse(elements[0])] = line;
                }
                //日時で降順ソート
                List<KeyValuePair<int, string>> ret = SortByKey((Dictionary<int, string>)dic);

                //ファイルに出力
                StreamWriter sw = new StreamWriter(path);
                sw.Write("");
                foreach (KeyValuePair<int, string> kvp in ret)
                {
                    sw.WriteLine(kvp.Value);
                }
                sw.Close();
            }
        }

        public static List<KeyValuePair<int, string>> SortByKey(Dictionary<int, string> dic)
        {
            // Dictionary<int, string> を KeyValuePair<int, string>型のリストに変換
            List<KeyValuePair<int, string>> listPair = new List<KeyValuePair<int, string>>(dic);

            // キーの降順に並び替える
            listPair.Sort(delegate (KeyValuePair<int, string> kvp1, KeyValuePair<int, string> kvp2) { return kvp2.Key - kvp1.Key; });
            return listPair;
        }
    }
}
