/*
 * Checks compiling and running scripts: the action and label lists, errors and their line numbers,
 * the confirmation before a faulty run, flow and journal directives, breakpoints, pauses,
 * stopping, and lines typed in the input zone. MarginClick and LineHeight read the window's
 * private margin control by reflection. MarginClick places the pointer over a line number and
 * clicks there. WindowTests reuses both helpers.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace MiShell.Tests
{
    public class ScriptTests
    {
        [Fact]
        public void Compile_makes_one_action_per_line_and_fills_the_label_list()
        {
            Ui.Run(() =>
            {
                // Five lines and a final newline give six actions, one for the empty last line
                // too.
                using (var s = new Shell("; commentaire\n$label debut:\n$goto fin\nfin:\n$goto debut\n"))
                {
                    s.Window.CompileOnly();
                    var actions = s.Get<DaldeTia.MiShell_2020.MiShell_StructureAction>("actions");
                    Assert.Equal(6, actions.Count);
                    // The comment line still gets an action, but it is flagged as not useful.
                    Assert.False(actions[0, ""].IsActionUtile);
                    var rows = s.Get<ListView>("lvLabels").Items;
                    Assert.Equal(2, rows.Count);
                    Assert.Equal(new[] { "debut", "2", "5_" }, new[] { rows[0].SubItems[0].Text, rows[0].SubItems[1].Text, rows[0].SubItems[2].Text });
                    Assert.Contains("Compilation : 0 erreur(s)", s.Journal);
                }
            });
        }

        [Fact]
        public void Unknown_lines_undefined_and_duplicate_labels_are_errors_with_their_line()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("$journal un\n$bidule\n$goto nulle_part\nL1:\n$label L1:\n!expr\n(tab\n$delay 900001\n$journal APRES_ERREUR\n"))
                {
                    s.Answer(DialogResult.OK);
                    s.Run();
                    Assert.Contains("Erreur ligne 2 : directive inconnue", s.Journal);
                    Assert.Contains("Erreur ligne 3 : label non défini : nulle_part", s.Journal);
                    Assert.Contains("Erreur ligne 5 : label déjà défini : L1", s.Journal);
                    Assert.Contains("Erreur ligne 6 : directive inconnue", s.Journal);
                    Assert.Contains("Erreur ligne 7 : directive inconnue", s.Journal);
                    Assert.Contains("Erreur ligne 8 : valeur incorrecte ou hors limites", s.Journal);
                    Assert.Contains("Fin du script : Erreur ligne 2 : directive inconnue", s.Journal);
                    Assert.DoesNotContain("APRES_ERREUR", s.Journal);
                }
            });
        }

        [Fact]
        public void A_script_with_errors_runs_only_when_confirmed_and_an_empty_script_is_refused()
        {
            Ui.Run(() =>
            {
                // Cancel on the confirmation keeps the faulty script from running at all, so
                // "ecrit" on its valid first line is never journaled.
                using (var s = new Shell("$journal ecrit\n$inconnue\n"))
                {
                    s.Answer(DialogResult.Cancel);
                    s.Run();
                    Assert.False(s.Window.Running);
                    Assert.DoesNotContain("ecrit", s.Journal);
                    // A script with only a comment and a blank line is refused through a dialog.
                    // Unanswered falling to 0 shows that the queued OK was used.
                    s.Load("script.MiShell", "; rien\n\n");
                    s.Answer(DialogResult.OK);
                    s.Run();
                    Assert.Equal(0, s.Unanswered);
                    // Comments before and after a line do not block the run, and it ends with the
                    // usual "fin du script" reason.
                    s.Load("script.MiShell", "; debut\n$journal entre commentaires\n; fin\n");
                    s.Run();
                    Assert.Contains("entre commentaires", s.Journal);
                    Assert.Contains("Fin du script : fin du script", s.Journal);
                }
            });
        }

        [Fact]
        public void Flow_directives_call_return_count_djnz_ifnotcount_goto_and_end()
        {
            Ui.Run(() =>
            {
                // Trace: $call journals "sub 1" and returns. $count 2 then gives "tour 2", and
                // $djnz lowers the count to 1 and jumps back for "tour 1". At 0 it falls through,
                // and $ifnotcount jumps past jamais1. "$goto +2" then skips jamais2 and lands on
                // $end, so the subroutine is not reached again.
                using (var s = new Shell("$call sub\n$count 2\nb:\n$journal tour [@MISH_Count]\n$djnz b\n$ifnotcount z\n$journal jamais1\nz:\n$goto +2\n$journal jamais2\n$end\nsub:\n$journal sub [@MISH_CallReturn]\n$return\n"))
                {
                    s.Run();
                    Assert.Matches("sub 1(.|\\s)*tour 2(.|\\s)*tour 1", s.Journal);
                    Assert.DoesNotContain("jamais", s.Journal);
                    Assert.Contains("Fin du script : fin du script", s.Journal);
                }
            });
        }

        [Fact]
        public void Start_label_sets_where_the_run_begins()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("$journal jamais\n$start depart\ndepart:\n$journal ici\n"))
                {
                    s.Run();
                    Assert.Contains("ici", s.Journal);
                    Assert.DoesNotContain("jamais", s.Journal);
                }
            });
        }

        [Fact]
        public void Stop_with_text_ends_the_run_and_writes_its_text()
        {
            Ui.Run(() =>
            {
                // The text after $stop becomes the end reason written in the journal.
                using (var s = new Shell("$stop arrêt voulu\n$journal apres\n"))
                {
                    s.Run();
                    Assert.Contains("Fin du script : arrêt voulu", s.Journal);
                    Assert.DoesNotContain("apres", s.Journal);
                }
            });
        }

        [Fact]
        public void Journal_directives_write_clear_time_stamp_and_save_the_journal()
        {
            Ui.Run(() =>
            {
                // Trace: $clearjournal drops "efface" and $notime removes time stamps. $outjnl and
                // $outputjournal add no line end, so A, B and C run together. "/t" becomes a run
                // of spaces. $diffrep keeps only one of the two equal X lines. $time brings stamps
                // back for the save message. $savejournal writes MishellJournal.txt in the working
                // folder and stores its path in MISH_JnlSaveFile.
                using (var s = new Shell("$journal efface\n$clearjournal\n$notime\n$outjnl A\n$outputjournal B\n$journal C/tD\n$diffrep\n$journal X\n$journal X\n$allrep\n$time\n$savejournal\n"))
                {
                    s.Run();
                    string saved = File.ReadAllText(s.PathOf("MishellJournal.txt"));
                    Assert.StartsWith("ABC        D\r\nX\r\n", saved);
                    Assert.DoesNotContain("efface", saved);
                    Assert.Matches("\\d\\d:\\d\\d:\\d\\d Journal sauvegardé : .*MishellJournal.txt", s.Journal);
                    Assert.Equal(s.PathOf("MishellJournal.txt"), s.Value("MISH_JnlSaveFile"));
                }
            });
        }

        [Fact]
        public void Breakpoint_pauses_before_its_line_until_continue_and_pause_directive_waits_too()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("$journal un\n$journal deux\n$pause\n$journal trois\n"))
                {
                    s.Window.CompileOnly();
                    Assert.True(MarginClick(s, 1));
                    s.Run();
                    Assert.True(s.Window.Paused);
                    Assert.Contains("Point d'arrêt ligne 2", s.Journal);
                    Assert.DoesNotContain("deux", s.Journal);
                    s.Window.PauseOrContinue();
                    s.Wait();
                    Assert.True(s.Window.Paused);
                    Assert.Contains("deux", s.Journal);
                    Assert.DoesNotContain("trois", s.Journal);
                    s.Window.PauseOrContinue();
                    s.Wait();
                    Assert.False(s.Window.Running);
                    Assert.Contains("trois", s.Journal);
                }
            });
        }

        /// <summary>
        /// A click on the number of the line (0 for the first) in the margin; true when a
        /// breakpoint is set there.
        /// </summary>
        internal static bool MarginClick(Shell s, int line_)
        {
            // The margin part named "n" holds the line numbers and receives the click.
            var marges = s.Get<DaldeTia.MiShell_2020.MiShell_Marges>("marges");
            var number = s.Get<SplitContainer>("splitEditor").Panel1.Controls["n"];
            int height = LineHeight(s);
            Cursor.Position = number.PointToScreen(new System.Drawing.Point(5, line_ * height + height / 2));
            // OnClick is protected, so it is called by reflection to raise the Click event as a
            // real click would.
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(number, new object[] { System.EventArgs.Empty });
            return marges.IsItBreakPoint(line_);
        }

        /// <summary>
        /// The height of one line in the margin.
        /// </summary>
        internal static int LineHeight(Shell s) =>
            (int)typeof(DaldeTia.MiShell_2020.MiShell_Marges).GetField("HauteurLigne", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(s.Get<DaldeTia.MiShell_2020.MiShell_Marges>("marges"));

        [Fact]
        public void Stop_control_ends_a_running_script()
        {
            Ui.Run(() =>
            {
                // RunScript returns while the endless loop keeps running. Pump lets it go for 200
                // ms. StopRun is expected to end it at once, with Running false right after.
                using (var s = new Shell("b:\n$delay 50\n$goto b\n"))
                {
                    s.Window.RunScript();
                    Shell.Pump(200);
                    Assert.True(s.Window.Running);
                    s.Window.StopRun("arrêt demandé");
                    Assert.False(s.Window.Running);
                    Assert.Contains("Fin du script : arrêt demandé", s.Journal);
                }
            });
        }

        [Fact]
        public void A_line_typed_in_the_input_zone_runs_on_enter()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell())
                {
                    var input = s.Get<TextBox>("tbInput");
                    input.Text = "$journal depuis la zone";
                    input.Focus();
                    // OnKeyDown with Enter is called by reflection as if the key had been pressed
                    // in the input zone, and Wait lets the typed line finish.
                    typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(input, new object[] { new KeyEventArgs(Keys.Enter) });
                    s.Wait();
                    Assert.Contains("depuis la zone", s.Journal);
                }
            });
        }

        [Fact]
        public void Delay_out_of_range_return_without_call_and_stoponerror()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("$return\n$journal continue\n@d := 900001\n$delay @d\n$stoponerror\n$return\n$journal jamais\n"))
                {
                    s.Run();
                    Assert.Contains("Erreur ligne 1 : $return sans $call", s.Journal);
                    Assert.Contains("continue", s.Journal);
                    Assert.Contains("Erreur ligne 4 : délai hors limites", s.Journal);
                    Assert.Contains("Fin du script : erreur ligne 6 ($stoponerror)", s.Journal);
                    Assert.DoesNotContain("jamais", s.Journal);
                }
            });
        }
    }
}
