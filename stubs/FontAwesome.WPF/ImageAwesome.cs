// Stand-in for FontAwesome.WPF's ImageAwesome (FontAwesome.WPF is not served here).
// The program only creates these spinners and sets their Visibility, so an Image is enough.
using System.Windows.Controls;

namespace FontAwesome.WPF
{
    public class ImageAwesome : Image
    {
    }
}
