/*
 * Holds one chapter's data for XML serialization. Each property is mapped to a short attribute
 * name, so a chapter is written as a single element with attributes. CharacterIndex gives the
 * absolute start position, and the three flags mark the first, last and current chapter.
 */
using System.Xml.Serialization;

namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// 章节信息类
    /// </summary>
    public class ChapterInfo
    {       
        [XmlAttribute(AttributeName = "T")]
        public string Title { set; get; }

        [XmlAttribute(AttributeName = "I")]
        public int I { set; get; }

        /// <summary>
        /// 章节起始绝对位置
        /// </summary>
        [XmlAttribute(AttributeName = "CI")]
        public int CharacterIndex { get; set; }

        /// <summary>
        /// 第几章的[后台章节目录排序号]
        /// </summary>
        [XmlAttribute(AttributeName = "In")]
        public int ChapterIndex { get; set; }

        /// <summary>
        /// 是否首章
        /// </summary>
        [XmlAttribute(AttributeName = "IF")]
        public bool IsFirstChapter { get; set; }

        /// <summary>
        /// 是否尾章
        /// </summary>
        [XmlAttribute(AttributeName = "IL")]
        public bool IsLastChapter { get; set; }

        /// <summary>
        /// Written as IC. If the attribute is absent, the value stays false.
        /// </summary>
        [XmlAttribute(AttributeName = "IC")]
        public bool IsCurrentChapter { get; set; }
    }
}
