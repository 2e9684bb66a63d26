// Stand-in of the Windows Phone 7 platform: namespaces that elleRia's files import without using
// anything from them, and the shapes that its XAML draws.
namespace System.Windows.Ink
{
    internal static class NamespacePlaceholder { }
}

namespace System.Windows.Documents
{
    internal static class NamespacePlaceholder { }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public Media.Brush Fill { get; set; }
    }
}
