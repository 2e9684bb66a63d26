/*
 * Guesses the text encoding of a book stream from its bytes, falling back to GB2312 when nothing
 * else is detected. GetEncoding checks the first bytes for a UTF-16 byte-order mark, then tests a
 * 100-byte sample with isUTF8 and rewinds the stream to position 0. GetType instead reads from the
 * current position to the end, tests those bytes with IsUTF8Bytes, then checks the marks and
 * closes the stream. The two paths use different UTF-8 tests, so they can return different results
 * for the same bytes.
 */
using System;
using System.IO;
using System.Windows;
using System.Text;
using System.IO.IsolatedStorage;

namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// 实现对于文件编码选择
    /// </summary>
    public class Encod
    {
        /// <summary>  
        /// 读取文本文件的编码方式(不是使用.net提供的默认方式），而是更精确地读取方式  
        /// </summary>  
        /// <param name="stream">流</param>  
        /// <returns>Encoding类型</returns>  
        public static Encoding GetEncoding(Stream stream)
        {
            //默认中文编码  
            Encoding myGB = new GB2312.GB2312Encoding();
            return GetEncoding(stream, myGB);
        }
        /// <summary>
        /// 获取文件的编码格式
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static Encoding GetType(Stream fs)
        {
            byte[] Unicode = new byte[] { 0xFF, 0xFE, 0x41 };
            byte[] UnicodeBIG = new byte[] { 0xFE, 0xFF, 0x00 };
            byte[] UTF8 = new byte[] { 0xEF, 0xBB, 0xBF }; 
            Encoding CurFENcod;
            //读取流的前几个字节
            CurFENcod = new GB2312.GB2312Encoding();
            BinaryReader r = new BinaryReader(fs, CurFENcod);
            int i;
            // fs.Length is a long; TryParse leaves i at 0 if the length does not fit in an int.
            // Reading starts at the stream's current position, not at its start.
            int.TryParse(fs.Length.ToString(), out i);
            byte[] ss = r.ReadBytes(i);
            //分析字节码
            if (IsUTF8Bytes(ss) || (ss[0] == 0xEF && ss[1] == 0xBB && ss[2] == 0xBF))
            {
                // UTF-8 is tested before the UTF-16 marks. 0xFE and 0xFF each count seven or more
                // leading ones in IsUTF8Bytes and fail there, so those files still reach the later
                // branches. Data that is all ASCII passes IsUTF8Bytes and is reported as UTF-8.
                CurFENcod = Encoding.UTF8;
            }
            else if (ss[0] == 0xFE && ss[1] == 0xFF)
            {
                CurFENcod = Encoding.BigEndianUnicode;
            }
            else if (ss[0] == 0xFF && ss[1] == 0xFE)
            {
                CurFENcod = Encoding.Unicode;
            }
            // Closing the BinaryReader also closes fs, so the caller cannot read that stream
            // again.
            r.Close();
            return CurFENcod;
        }
        /// <summary>
        /// 判断是否是不带 BOM 的 UTF8 格式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool IsUTF8Bytes(byte[] data)
        {
            // charByteCounter is 1 while the next byte should start a character. A lead byte
            // raises it to the sequence length, and each following byte lowers it by one.
            int charByteCounter = 1;　 //计算当前正分析的字符应还有的字节数  
            byte curByte; //当前分析的字节.  
            for (int i = 0; i < data.Length; i++)
            {
                curByte = data[i];
                if (charByteCounter == 1)
                {
                    // Shifting left and counting the bits that reach the top gives the number of
                    // leading 1 bits. For example, 0xC3 gives 2 and 0xE4 gives 3. A 10xxxxxx byte
                    // leaves the counter at 1 and is rejected as a lead byte, as is any byte with
                    // more than six leading ones, such as 0xFE.
                    if (curByte >= 0x80)
                    {
                        //判断当前  
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            charByteCounter++;
                        }
                        //标识位首位若为非0 则至少以2个1开始 如:110XXXXX...........1111110X　  
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    //若是UTF-8 此时第一位必须为1  
                    if ((curByte & 0xC0) != 0x80)
                    {
                        // Every following byte must match 10xxxxxx.
                        return false;
                    }
                    charByteCounter--;
                }
            }
            // Reaching the end returns true even when the last sequence is cut short.
            return true;
        }

        /// <summary>  
        /// 通过分析字符流判断是否采用的UTF8的副本，默认为GB2312  
        /// </summary>  
        /// <param name="stream"></param>  
        /// <param name="EGb"></param>  
        /// <returns></returns>  
        public static Encoding GetEncoding(Stream stream, Encoding EGb)
        {
            Encoding targetEncoding = EGb;
            // A null stream, or one shorter than 2 bytes, gets the fallback encoding with no
            // reading.
            if (stream != null && stream.Length >= 2)
            {
                byte byte1 = 0;

                byte byte2 = 0;
                byte byte3 = 0;
                byte byte4 = 0;
                //回到流的开头 读完后跳回到该位置  
                long sp = stream.Seek(0L, SeekOrigin.Begin);
                //从开始读流  
                stream.Seek(0, 0);
                // Seek returns the new position, so sp is always 0. The later Seek(sp, 0) calls
                // therefore rewind to the start of the stream.
                int header1 = stream.ReadByte();
                //将读出来的流转换成对当的数值 表示的格式不同就要进行相应的处理  
                byte1 = Convert.ToByte(header1);
                byte2 = Convert.ToByte(stream.ReadByte());
                // byte3 and byte4 stay 0 for streams of 2 or 3 bytes. Only byte3 is used later, in
                // the UTF-8 BOM test.
                if (stream.Length >= 3)
                {
                    byte3 = Convert.ToByte(stream.ReadByte());
                }
                if (stream.Length >= 4)
                {
                    byte4 = Convert.ToByte(stream.ReadByte());
                }
                // FE FF selects BigEndianUnicode and FF FE selects Unicode. The later isUTF8 call
                // rejects 0xFE and 0xFF as lead bytes, so these choices stand.
                if (byte1 == 0xfe && byte2 == 0xff)
                {
                    targetEncoding = Encoding.BigEndianUnicode;
                }
                if (byte1 == 0xff && byte2 == 0xfe)
                {
                    targetEncoding = Encoding.Unicode;
                }
                stream.Seek(sp, 0);
                // Only the first 100 bytes are sampled. For a shorter stream the unfilled entries
                // stay 0, which isUTF8 accepts as ASCII.
                byte[] check = new byte[100];
                stream.Read(check, 0, check.Length);
                if (isUTF8(check))
                {
                    if (byte1 == 0xef && byte2 == 0xbb && byte3 == 0xbf)
                    //UTF8 <=> 239 187 191  
                    {
                        // EF BB BF passes isUTF8 as one three-byte sequence. Both branches return
                        // UTF8; this one also records a BOM length of 3 in the static iUtfBom.
                        iUtfBom = 3;
                        targetEncoding = Encoding.UTF8;
                    }
                    else
                    {
                        targetEncoding = Encoding.UTF8;
                    }
                }
                //恢复流到之前的位置  
                stream.Seek(sp, 0);
            }
            return targetEncoding;
        }
        /// <summary>
        /// 判断字符串是否是UTF8
        /// </summary>
        /// <param name="abytes"></param>
        /// <returns></returns>
        private static bool isUTF8(byte[] abytes)
        {
            //At top has been BOM  
            if (abytes.Length < 3)
            {
                // Arrays shorter than 3 bytes are never reported as UTF-8.
                return false;
            }
            int iAsciieNum = 0;
            int i = 0;
            int ibyte1 = 0;
            int itemp;
            //如果流的开头是UTF-8,则BOM是一个或两个连续的控制字符  
            for (int j = 0; j < 5; j++)
            {
                // Skips up to five leading bytes whose bit 6 (0x40) is clear before any byte is
                // classified.
                itemp = abytes[i] & 0xFF;
                if ((itemp & 0xBF) == itemp)
                {
                    i++;
                }
                else
                {
                    break;
                }
            }
            while (iAsciieNum < 10000 && i < abytes.Length)
            {
                itemp = abytes[i++] & 0xFF;
                // Each mask test checks that one bit is clear. Bit 7 clear means a single byte;
                // bit 5, 4, 3, 2 or 1 clear means 1 to 5 following bytes. 0xFE and 0xFF fail every
                // test. Example: 0xE4 fails the first two tests and matches 0xEF, so two following
                // bytes are checked.
                if ((itemp & 0x7F) == itemp)
                {
                    ibyte1 = 0;
                }
                else if ((itemp & 0xDF) == itemp)
                {
                    ibyte1 = 1;
                }
                else if ((itemp & 0xEF) == itemp)
                {
                    ibyte1 = 2;
                }
                else if ((itemp & 0xF7) == itemp)
                {
                    ibyte1 = 3;
                }
                else if ((itemp & 0xFB) == itemp)
                {
                    ibyte1 = 4;
                }
                else if ((itemp & 0xFD) == itemp)
                {
                    ibyte1 = 5;
                }
                else
                {
                    return false;
                }
                // A following byte only needs bit 6 clear, so 0xB8 and 0xAD pass. The loop also
                // stops at the end of the array.
                for (int j = 0; j < ibyte1 && i < abytes.Length; j++)
                {
                    itemp = abytes[i++] & 0xFF;
                    if ((itemp & 0xBF) != itemp)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>  
        /// 全局变量，标注文件是否有 BOM 头  
        /// </summary>  
        private static int iUtfBom = 0;
    }//class结束
}
