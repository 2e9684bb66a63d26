/*
 * Holds one book's name and id next to two counts: how many chapter files the book should have and
 * how many are stored locally. The two counts sit side by side so a caller can compare them, and
 * nothing here compares or updates them.
 */
using System;

namespace Galdalio.elleRia
{
    public class CheckBook
    {
        /// <summary>
        /// 书名
        /// </summary>
        private String bookName;
        /// <summary>
        /// 书编号
        /// </summary>
        private int bookId;
        /// <summary>
        /// 书本应有文件张数
        /// </summary>
        private int chapterCount;
        /// <summary>
        /// 本地下载了文件张数
        /// </summary>
        private int localChapterCount;

        public String BookName
        {
            get { return bookName; }  
            set { bookName = value; }   
        }

        public int BookId
        {
            get { return bookId; }
            set { bookId = value; }
        }

        /// <summary>
        /// The count properties have lowercase names while their fields have full names. Both
        /// setters store any int as given.
        /// </summary>
        public int chapterCnt
        {
            get { return chapterCount; }
            set { chapterCount = value; }
        }

        public int localchapterCnt
        {
            get { return localChapterCount; }
            set { localChapterCount = value; }
        }

    }
}
