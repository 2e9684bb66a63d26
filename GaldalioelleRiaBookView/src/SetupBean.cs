/*
 * Holds display settings as mutable properties; the constructor gives a new instance its starting
 * values.
 */
namespace Galdalio.elleRia.BookView
{
    public class SetupBean
    {
        public SetupBean()
        {
            this.themeimg = "1.png";
            this.themeindex = 0;
            // 0x1c is 28 in decimal.
            this.fontsize = 0x1c;
            this.fontindex = 0;
            this.screenbright = 0.0;
            this.LineHeight = 10;
            // Callers that never assign a property keep these constructor values.
            this.fontcolorindex = 0;
        }

        public int fontcolorindex { get; set; }

        public int fontindex { get; set; }

        public int fontsize { get; set; }

        public int LineHeight { get; set; }

        public double screenbright { get; set; }

        public string themeimg { get; set; }

        public int themeindex { get; set; }
    }
}
