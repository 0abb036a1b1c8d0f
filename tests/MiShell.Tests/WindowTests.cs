/*
 * Checks the editor window: syntax colours, breakpoint toggling in the margin, palettes and
 * margins from the view menu, save, open and new, RTF conversion, saving the journal and its size
 * limit, and the About box. Menu clicks go through Menu, which walks the main menu by item text.
 * ColorAt reads one character's colour by selecting it, which moves the editor's selection.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MiShell.Tests
{
    public class WindowTests
    {
        private static Color ColorAt(RichTextBox editor_, int position_)
        {
            // Selecting one character moves the selection. Callers that type afterwards must place
            // the caret again first.
            editor_.Select(position_, 1);
            return editor_.SelectionColor;
        }

        /// <summary>
        /// Clicks the menu item at this path, as "Journal", "Enregistrer".
        /// </summary>
        internal static void Menu(Shell s_, params string[] path_)
        {
            ToolStripItemCollection items = s_.Window.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string text in path_)
            {
                // First throws when no item at this level has exactly this text.
                item = items.OfType<ToolStripMenuItem>().First(i => i.Text == text);
                items = item.DropDownItems;
            }
            // Only the last item is clicked; the parent menus do not need to be opened.
            item.PerformClick();
        }

        [Fact]
        public void A_loaded_script_is_coloured_and_a_typed_line_is_recoloured()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("; note\n$journal \"txt\" @var\n$fin:\n"))
                {
                    var e = s.Editor;
                    Assert.Equal(Color.DarkOrange.ToArgb(), ColorAt(e, 2).ToArgb());
                    Assert.Equal(Color.PaleGreen.ToArgb(), ColorAt(e, 9).ToArgb());
                    Assert.Equal(Color.Khaki.ToArgb(), ColorAt(e, 18).ToArgb());
                    Assert.Equal(Color.PaleGreen.ToArgb(), ColorAt(e, 24).ToArgb());
                    Assert.Equal(Color.PaleGreen.ToArgb(), ColorAt(e, 30).ToArgb());
                    e.Select(e.TextLength, 0);
                    // The text ends with a newline, so "$goto fin" is typed on a new last line.
                    // TextLength - 7 falls on the "o" of "goto" and TextLength - 2 on the "i" of
                    // "fin". The directive is expected green and its label white.
                    e.SelectedText = "$goto fin";
                    Assert.Equal(Color.PaleGreen.ToArgb(), ColorAt(e, e.TextLength - 7).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), ColorAt(e, e.TextLength - 2).ToArgb());
                }
            });
        }

        [Fact]
        public void Clicking_a_line_number_toggles_a_breakpoint_only_on_a_line_with_an_action()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("; commentaire\n$journal x\n"))
                {
                    Assert.False(ScriptTests.MarginClick(s, 0));
                    Assert.True(ScriptTests.MarginClick(s, 1));
                    Assert.False(ScriptTests.MarginClick(s, 1));
                    s.Load("script.MiShell", string.Concat(Enumerable.Repeat("$journal x\n", 250)));
                    s.Editor.Select(s.Editor.GetFirstCharIndexFromLine(235), 0);
                    s.Editor.ScrollToCaret();
                    Shell.Pump();
                    Assert.True(ScriptTests.MarginClick(s, 230));
                    // The margin part named "b" is drawn into a bitmap. The pixel on row 230 is
                    // expected red for the breakpoint, and the one on row 229 black.
                    var marge = s.Get<SplitContainer>("splitEditor").Panel1.Controls["b"];
                    int hauteur = ScriptTests.LineHeight(s);
                    using (var image = new Bitmap(marge.Width, marge.Height))
                    {
                        marge.DrawToBitmap(image, new Rectangle(Point.Empty, image.Size));
                        marge.DrawToBitmap(image, new Rectangle(Point.Empty, image.Size));
                        Assert.Equal(Color.Red.ToArgb(), image.GetPixel(5, 230 * hauteur + 10).ToArgb());
                        Assert.Equal(Color.Black.ToArgb(), image.GetPixel(5, 229 * hauteur + 10).ToArgb());
                    }
                }
            });
        }

        [Fact]
        public void Palettes_and_margins_switch_from_the_view_menu_and_a_refused_palette_is_reported()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("$journal x\n"))
                {
                    Menu(s, "Affichage", "Palette", "Blanc et noir");
                    Assert.Equal(Color.White.ToArgb(), s.Editor.BackColor.ToArgb());
                    Assert.Equal(Color.Black.ToArgb(), ColorAt(s.Editor, 1).ToArgb());
                    // An unknown palette name is journaled, and the default palette with its black
                    // background is used instead.
                    s.Window.SetPalette("violet");
                    Assert.Contains("Invalid Palette , Default palette is used .", s.Journal);
                    Assert.Equal(Color.Black.ToArgb(), s.Editor.BackColor.ToArgb());
                    var numbers = s.Get<SplitContainer>("splitEditor").Panel1.Controls["n"];
                    // "Aucune" hides the line numbers and "Numéros" shows them again.
                    Menu(s, "Affichage", "Marge", "Aucune");
                    Assert.False(numbers.Visible);
                    Menu(s, "Affichage", "Marge", "Numéros");
                    Assert.True(numbers.Visible);
                }
            });
        }

        [Fact]
        public void Save_and_open_round_trip_a_script_and_new_asks_before_dropping_changes()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("$journal un\n"))
                {
                    s.Editor.Select(s.Editor.TextLength, 0);
                    // Save writes CRLF line ends and no final line end, as the expected file
                    // content shows.
                    s.Editor.SelectedText = "$journal deux";
                    Menu(s, "Fichier", "Enregistrer");
                    Assert.Equal("$journal un\r\n$journal deux", File.ReadAllText(s.PathOf("script.MiShell")));
                    s.Editor.SelectedText = "\n$journal trois";
                    // Cancel answers the question about unsaved changes, so Nouveau keeps the
                    // typed "trois" line.
                    s.Answer(DialogResult.Cancel);
                    Menu(s, "Fichier", "Nouveau");
                    Assert.Contains("trois", s.Editor.Text);
                    // Reloading shows the saved text with "\n" line ends, and the title names the
                    // file.
                    s.Window.LoadScript(s.PathOf("script.MiShell"));
                    Assert.Equal("$journal un\n$journal deux", s.Editor.Text);
                    Assert.Equal("MiShell - script.MiShell", s.Window.Text);
                }
            });
        }

        [Fact]
        public void An_rtf_script_is_converted_to_a_plain_MiShell_file_beside_it()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell())
                {
                    string rtf = s.Write("ancien.rtf", @"{\rtf1\ansi{\fonttbl\f0\fswiss Helvetica;}\f0\pard $journal rtf\par $exit 0\par}");
                    // One OK answers the dialog raised while the RTF file is loaded. The plain
                    // lines are expected in ancien.MiShell in the same folder, and the window then
                    // shows that file. TrimEnd ignores any trailing line end.
                    s.Answer(DialogResult.OK);
                    Assert.True(s.Window.LoadScript(rtf));
                    Assert.Equal("$journal rtf\r\n$exit 0", File.ReadAllText(s.PathOf("ancien.MiShell")).TrimEnd());
                    Assert.Equal("MiShell - ancien.MiShell", s.Window.Text);
                }
            });
        }

        [Fact]
        public void The_journal_saves_to_its_file_and_a_missing_folder_is_reported()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell())
                {
                    var journal = s.Get<DaldeTia.MiShell_2020.MiShell_Journal>("journal");
                    s.Window.JournalWrite("ligne du journal");
                    // Name sets the file the Enregistrer menu saves to; the save is also confirmed
                    // in the journal.
                    journal.Name = s.PathOf("choisi.txt");
                    Menu(s, "Journal", "Enregistrer");
                    Assert.Contains("ligne du journal", File.ReadAllText(s.PathOf("choisi.txt")));
                    Assert.Contains("Journal sauvegardé : " + s.PathOf("choisi.txt"), s.Journal);
                    // The subfolder does not exist, so the save fails and the failure is journaled
                    // with the full path.
                    journal.Name = s.PathOf(Path.Combine("absent", "j.txt"));
                    journal.Save(32);
                    Assert.Contains("Échec de la sauvegarde du journal : " + s.PathOf(Path.Combine("absent", "j.txt")), s.Journal);
                    // After the limit text "100" and Generique, 150 writes are expected to leave
                    // the progress bar maximum at 8000.
                    journal.Limit = "100";
                    journal.Generique("script");
                    for (int i = 0; i < 150; i++) s.Window.JournalWrite("ligne " + i);
                    Assert.Equal(8000, s.Get<ProgressBar>("pgbJournal").Maximum);
                }
            });
        }

        [Fact]
        public void About_opens_and_closes()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell())
                {
                    // The queued OK closes the About dialog from within its modal loop. Once the
                    // click returns, no visible modal form is left.
                    s.Answer(DialogResult.OK);
                    Menu(s, "?", "À propos");
                    Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Visible && f.Modal);
                }
            });
        }
    }
}
