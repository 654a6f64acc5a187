/*
 * One post of a board list, with its body in content, which WriteLine2 writes as one line of the
 * save file.
 */
using System.IO;

namespace カブラウザもどき
{
    /// <summary>
    /// 掲示板の投稿1件
    /// </summary>
    public class TitleLists
    {
        public string titleNo = "";     // メッセージ番号
        public string title = "";       // タイトル
        public string sender = "";      // ハンドル
        public string emotion = "";     // 気分
        public string sendTime = "";    // 投稿時間
        public string content = "";     // 本文

        /// <summary>
        /// 1行に書き出す。先頭はメッセージ番号（Utils.SortUniqTitleListのキー）
        /// </summary>
        public void WriteLine2(StreamWriter writer)
        {
            // Read at each call, so the static Form1.delimiter, a tab by default, decides the
            // separator.
            char d = Form1.delimiter;
            writer.WriteLine(titleNo + d + title + d + sender + d + emotion + d + sendTime + d + content);
        }
    }
}
