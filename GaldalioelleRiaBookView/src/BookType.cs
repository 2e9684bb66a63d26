namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// A book category. BookInfo.BookTypeId refers to BookTypeID.
    /// </summary>
    public class BookType
    {
        /// <summary>
        /// 书籍类型的ID
        /// </summary>
        public int BookTypeID { get; set; }

        /// <summary>
        /// 书籍类型的名字
        /// </summary>
        public string BookTypeName { get; set; }

        /// <summary>
        /// 书籍分类下封面
        /// </summary>
        public string BookCover { get; set; }
    }
}
