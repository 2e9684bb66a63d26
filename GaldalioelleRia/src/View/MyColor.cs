/*
 * A plain data holder that pairs a brush with its color value and a display name, for example for
 * one entry in a color picker.
 */
using System.Windows.Media;

namespace Galdalio.elleRia.View
{
    public class MyColor
    {
                 public Brush ColorBrush{get;set;}
                 public Color ColorValue{get;set;}
                 public string ColorName { get; set; }
    }
}
