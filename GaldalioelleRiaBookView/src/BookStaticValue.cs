/*
 * Holds process-wide state in static properties: a single shared BookConfig and several integer
 * flags and counters. BookConfig groups a book's descriptive and path settings as plain strings.
 */
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class BookStaticValue
    {
        /// <summary>
        /// Static and settable from anywhere, so every reader sees the same instance; it stays null
        /// until some code assigns it.
        /// </summary>
        public static BookConfig bconfig { get; set; }

        public static int dyn_flag { get; set; }

        public static int exit_flag { get; set; }

        public static int PageCount { get; set; }

        public static int PageFontCount { get; set; }

        public static int Percentage { get; set; }
    }

    public class BookConfig
    {
        public string Author { get; set; }

        public string BookName { get; set; }

        public string commonpath { get; set; }

        public string datapath { get; set; }

        public string readnum { get; set; }

        public string status { get; set; }
    }
}
