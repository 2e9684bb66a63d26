using System.Windows;
using System.Windows.Controls;
using Galdalio.elleRia.BookView;

namespace Galdalio.elleRia.ViewModel
{
    /// <summary>
    /// Measures text in one font through a TextBlock. Sizes are for a font size of 1, so callers
    /// multiply them by the font size they lay out with.
    /// </summary>
    public class FontMetrics
    {
        private const double MeasureFontSize = 100;
        private readonly TextBlock textBlock = new TextBlock();

        public FontMetrics(Font font)
        {
            Font = font;
            textBlock.FontFamily = font.FontFamily;
            textBlock.FontStyle = font.FontStyle;
            textBlock.FontWeight = font.FontWeight;
            textBlock.FontSize = MeasureFontSize;
        }

        public Font Font { get; private set; }

        public Size MeasureText(string text)
        {
            textBlock.Text = text;
            return new Size(textBlock.ActualWidth / MeasureFontSize, textBlock.ActualHeight / MeasureFontSize);
        }
    }
}
