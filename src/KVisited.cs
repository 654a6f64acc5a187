/*
 * Keeps, for each code string, the list of message numbers marked as read. The list is loaded once
 * from the binary file Logs\save.dat by the constructor and written back by Save. The file is a
 * flat run of 4-byte ints in the machine's byte order. Each entry is the code's ASCII bytes padded
 * to a 4-byte boundary, then an int -2, then each number followed by an int -1. The constructor
 * parses this layout by remembering the last two ints, and ToStream builds it, so both must change
 * together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace カブラウザもどき
{
    public class KVisited
    {
        /// <summary>
        /// Maps each code string to a List&lt;int&gt; of read numbers; GetCodes and GetMessages
        /// hand out these same objects, so changes callers make to them are what Save writes.
        /// </summary>
        public Hashtable codes = new Hashtable();

        public KVisited()
        {

            // 存在チェック
            if (!File.Exists(@".\Logs\save.dat"))
            {

                // 新規ファイル作成
                File.Create(@".\Logs\save.dat").Close();

            }
            else
            {

                // Holds the code of the latest -2 marker across loop turns, so every later -1
                // entry is added to that code's list.
                String code = "";


                // ファイル読み込みモード
                using (FileStream fs = new FileStream(@".\Logs\save.dat", FileMode.Open, FileAccess.Read))
                {
                    // バイナリストリームに変換
                    BinaryReader br = new BinaryReader(fs);

                    try
                    {

                        // number is the latest non-marker int and last the one before it, or -1
                        // when only one int came since the previous marker; for "12345" the ints
                        // are [c1..c4] and [c5,0xff,0,0], so at the -2 marker last holds the first
                        // and number the second.
                        int number = 0;
                        int last = 0;

                        // True right after a marker, so the next int starts a new group instead of
                        // shifting into last.
                        bool endFlag = true;

                        // The loop ends only when ReadInt32 runs out of bytes and throws
                        // EndOfStreamException; the values -1 and -2 are always taken as markers,
                        // never as numbers.
                        while (true)
                        {
                            int value = br.ReadInt32();

                            if (value == -2)
                            {

                                if (last == -1)
                                {
                                    // Only one int came before the marker, so all four bytes
                                    // become the code; a code shorter than four characters keeps
                                    // its zero padding as '\0' characters in the key.
                                    code = Encoding.ASCII.GetString(BitConverter.GetBytes(number));
                                }
                                else
                                {
                                    // A marker after two ints means a longer code: the first int
                                    // gives four bytes and the first two bytes of the second are
                                    // kept, or one when the second is the 0xff padding of a
                                    // five-character code, so codes up to six characters round-trip.
                                    code = Encoding.ASCII.GetString(BitConverter.GetBytes(last));
                                    byte[] rest = BitConverter.GetBytes(number);
                                    code += Encoding.ASCII.GetString(rest, 0, rest[1] == 0xff ? 1 : 2);
                                }

                                // A code that appears again in the file replaces its earlier list
                                // with a new empty one.
                                codes[code] = new List<int>();

                                endFlag = true;
                            }
                            else if (value == -1)
                            {
                                ((List<int>)codes[code]).Add(number);
                                // The number read just before this -1 marker now belongs to the
                                // current code, and the flag makes the next int start a fresh
                                // pair.
                                endFlag = true;
                            }
                            else
                            {
                                // A second int since the marker shifts the first into last, which
                                // lets the -2 branch tell a one-int code from a two-int one.
                                last = endFlag ? -1 : number;
                                number = value;
                                endFlag = false;
                            }
                        }

                    }
                    catch (EndOfStreamException ex)
                    {
                        // Reaching the end of the file is the normal way out of the loop; any
                        // other exception propagates out of the constructor.
                        br.Close();
                        fs.Dispose();
                    }
                }

            }

        }
        
        
        /// <summary>
        /// コードの一覧を返す
        /// </summary>
        /// <returns>コードの一覧</returns>
        public Hashtable GetCodes()
        {
            // Returns the live table, not a copy.
            return codes;
        }

        /// <summary>
        /// 既読リストを返す
        /// </summary>
        /// <param name="code">証券コード</param>
        /// <returns>対象証券コードの既読リスト</returns>
        public List<int> GetMessages(String code)
        {
            // Returns null for an unknown code, since the Hashtable indexer gives null for a
            // missing key.
            return (List<int>)codes[code];
        }

        /// <summary>
        /// 既読リストを番号文字列をキーとしたハッシュテーブルで返す
        /// </summary>
        /// <param name="code">証券コード</param>
        /// <returns>対象証券コードの既読番号のハッシュテーブル</returns>
        public Hashtable GetMessagesHt(String code)
        {
            Hashtable ht = new Hashtable();

            // An unknown code yields an empty table rather than null.
            if (codes[code] != null)
            {
                String key; 

                foreach(int number in ((List<int>)codes[code]))
                {
                    key = number.ToString();

                    // Keys are the decimal text of each number, so repeats collapse: [5, 12, 5]
                    // gives the keys "5" and "12".
                    ht[key] = number;

                }
            }

            return ht;
        }

        /// <summary>
        /// 証券コードに関連する番号を記憶する
        /// </summary>
        /// <param name="code">証券コード</param>
        /// <param name="mid">番号</param>
        public void AddMessage(String code, String mid)
        {


            // The first number for a code creates its list; a number already present is appended
            // again, and int.Parse throws FormatException for text that is not an integer.
            if (codes[code] == null)
            {
                codes[code] = new List<int>();
            }
            ((List<int>)codes[code]).Add(int.Parse(mid));


        }

        public byte[] ToStream(ref int size)
        {

            int number = 0;

            // The buffer holds every code (at most its length plus 3 padding bytes and the 4-byte
            // marker) and 8 bytes for each message number.
            int capacity = 0;
            // For example, "12345" with two numbers needs 5+7+16=28 bytes exactly, while "1234"
            // with none reserves 11 but fills 8, so callers must use size rather than the array
            // length.
            foreach (String c in codes.Keys) capacity += c.Length + 7 + ((List<int>)codes[c]).Count * 8;
            byte[] bytes = new byte[capacity];

            for (int i = 0; i < capacity; i++) bytes[i] = 0;

            foreach (String c in codes.Keys)
            {
                int length = c.Length;

                foreach (byte b in Encoding.ASCII.GetBytes(c))
                {
                    bytes[number++] = b;
                }

                // Pads the code to a multiple of four bytes; a 5-character code gets 0xff first,
                // so the reader, seeing 0xff as the second byte of the last int, keeps one
                // character instead of two.
                switch (length % 4)
                {
                    case 1:
                        bytes[number++] = 0xff;
                        bytes[number++] = 0;
                        bytes[number++] = 0;
                        break;
                    case 2:
                        bytes[number++] = 0;
                        bytes[number++] = 0;
                        break;
                    case 3:
                        bytes[number++] = 0;
                        break;
                }

                // The -2 marker ends the code bytes; the reader decodes the one or two ints before
                // it as the code.
                foreach (byte b in BitConverter.GetBytes(-2))
                {
                    bytes[number++] = b;
                }

                List<int> lst = (List<int>)codes[c];

                foreach (int num in lst)
                {
                    foreach (byte b in BitConverter.GetBytes(num))
                    {
                        bytes[number++] = b;
                    }

                    // Each number is followed by a -1 marker, 8 bytes per number in all.
                    foreach (byte b in BitConverter.GetBytes(-1))
                    {
                        bytes[number++] = b;
                    }
                }
            }

            // Reports how many bytes were actually filled, which can be below the array length.
            size = number;
            
            return bytes;
        }

        public void Save()
        {
            // 存在チェック
            if (!File.Exists(@".\Logs\save.dat"))
            {

                // 新規ファイル作成
                File.Create(@".\Logs\save.dat").Close();

            }

            // ファイル書き込みモード
            using (FileStream fs = new FileStream(@".\Logs\save.dat", FileMode.Open, FileAccess.Write))
            {

                int size = 0;

                byte[] bytes = ToStream(ref size);

                // Writes only the filled part of the buffer, starting at the beginning of the
                // file.
                fs.Write(bytes, 0, size);

                fs.Dispose();


            }


        }
        
    }
}
