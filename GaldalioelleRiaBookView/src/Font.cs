/*
 * Value holder for a font's family, style and weight, compared on all three through IEquatable.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows.Media;

namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// 该类用于存放字体原始信息内容
    /// </summary>
    public class Font : IEquatable<Font>
    {
        /// <summary>
        /// The default font has an empty family name with normal style and weight.
        /// </summary>
        public Font()
            : this("")
        {

        }

        public Font(string fontFamily)
            : this(fontFamily, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal)
        {

        }

        /// <summary>
        /// FontFamily is built from the name here, and the setters are protected, so only
        /// subclasses can change a font after construction.
        /// </summary>
        public Font(string fontFamily, System.Windows.FontStyle fontStyle,System.Windows.FontWeight fontWeight)
        {
            FontFamily = new System.Windows.Media.FontFamily(fontFamily);
            FontStyle = fontStyle;
            FontWeight = fontWeight;
        }

        /// <summary>
        /// 字体
        /// </summary>
        public FontFamily FontFamily { get; protected set; }

        /// <summary>
        /// 字体样式
        /// </summary>
        public System.Windows.FontStyle FontStyle { get; protected set; }

        /// <summary>
        /// 字体厚度
        /// </summary>
        public System.Windows.FontWeight FontWeight { get; protected set; }

        /// <summary>
        /// Two fonts are equal only when family, style and weight all match; family equality comes
        /// from System.Windows.Media.FontFamily.
        /// </summary>
        public bool Equals(Font that)
        {
            return (this.FontFamily.Equals(that.FontFamily)
                && this.FontStyle.Equals(that.FontStyle)
                && this.FontWeight.Equals(that.FontWeight));
        }
    } 
}
