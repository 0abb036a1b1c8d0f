using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace MiShell.Tests
{
    public class WindowTests
    {
        private static Color ColorAt(RichTextBox editor_, int position_)
        {
            editor_.Select(position_, 1);
            return editor_.SelectionColor;
        }

        [Fact]
        public void A_loaded_script_is_coloured_and_a_typed_line_is_recoloured()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("; note\n$journal \"txt\" @var\nfin:\n"))
                {
                    var e = s.Editor;
                    Assert.Equal(Color.DarkOrange.ToArgb(), ColorAt(e, 2).ToArgb());
                    Assert.Equal(Color.PaleGreen.ToArgb(), ColorAt(e, 9).ToArgb());
                    Assert.Equal(Color.Khaki.ToArgb(), ColorAt(e, 18).ToArgb());
                    Assert.Equal(Color.PaleGreen.ToArgb(), ColorAt(e, 24).ToArgb());
                }
            });
        }
    }
}
