// Stand-in for the Emoji.Wpf TextBlock (the real library is served by no registry here):
// a plain WPF TextBlock; emoji are drawn by the system font instead of colour glyphs.
namespace Emoji.Wpf
{
    public class TextBlock : System.Windows.Controls.TextBlock
    {
    }
}
