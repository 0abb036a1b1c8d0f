/*
 * Checks the directives that show dialogs, write data files, include other scripts, start programs
 * and replace the loaded script. Each test runs on the shared UI thread through Ui.Run and builds
 * a Shell with its own working folder. Dialog answers are queued before the run, in the order the
 * dialogs will appear. The run goes until the script ends or pauses, and the test then reads the
 * journal text, a variable or a written file.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace MiShell.Tests
{
    public class FileTests
    {
        [Fact]
        public void Message_goes_on_with_ok_and_cancel_stops_the_script()
        {
            Ui.Run(() =>
            {
                // @n is set first, so the first message's text expands [@n] to 2; the second
                // $message also carries a button list in braces.
                using (var s = new Shell("@n := 2\n$message \"valeur [@n]\"\n$journal apres ok\n$message \"encore\" {Oui Non}\n$journal jamais\n"))
                {
                    // The answers are used in dialog order: OK on the first $message lets the run
                    // reach "apres ok", and Cancel on the second ends it with the "annulé" reason,
                    // so "jamais" is never journaled.
                    s.Answer(DialogResult.OK);
                    s.Answer(DialogResult.Cancel);
                    s.Run();
                    Assert.Contains("apres ok", s.Journal);
                    Assert.Contains("Fin du script : $message annulé", s.Journal);
                    Assert.DoesNotContain("jamais", s.Journal);
                }
            });
        }

        [Fact]
        public void Input_stores_the_answer_in_its_variable()
        {
            Ui.Run(() =>
            {
                // $input is expected to put the typed text both in its own variable and in
                // MISH_InText, and to set MISH_Input to 1 after OK.
                using (var s = new Shell("$input \"Numéro de série ?\" {@serie}\n$journal serie=[@serie] texte=[@MISH_InText] ok=[@MISH_Input]\n$input \"encore\" {@autre}\n$journal jamais\n"))
                {
                    s.Answer(DialogResult.OK, "SN42");
                    s.Answer(DialogResult.Cancel);
                    s.Run();
                    Assert.Contains("serie=SN42 texte=SN42 ok=1", s.Journal);
                    Assert.Contains("Fin du script : $input annulé", s.Journal);
                    // After the Cancel, MISH_Input holds the integer 0; Value falls back to the
                    // integer because the text part is empty.
                    Assert.Equal("0", s.Value("MISH_Input"));
                }
            });
        }

        [Fact]
        public void Openfile_writes_a_data_file_that_starts_with_its_preamble()
        {
            Ui.Run(() =>
            {
                // $writefile adds no line end and $writelnfile adds CRLF, so "n=" and "[@n]" join
                // into the single line "n=7".
                using (var s = new Shell("@n := 7\n$openfile \"mesures.txt\" /OVERWRITE /NOCONFIRM\n$writefile n=\n$writelnfile [@n]\n$writelnfile fin\n$closefile\n"))
                {
                    // The script runs twice with /OVERWRITE, so the file is expected to hold its
                    // lines once, not twice. No answer is queued because /NOCONFIRM is expected to
                    // raise no dialog, and Wait throws on an unanswered one.
                    s.Run();
                    s.Run();
                    Assert.Equal("//MiShell_DF" + System.Environment.NewLine + "n=7\r\nfin\r\n", File.ReadAllText(s.PathOf("mesures.txt")));
                    // a.txt is never closed with $closefile, yet it is expected complete with its
                    // line once b.txt has been opened and the run has ended.
                    s.Load("script.MiShell", "$openfile \"a.txt\" /NOCONFIRM\n$writelnfile un\n$openfile \"b.txt\" /NOCONFIRM\n$writelnfile deux\n");
                    s.Run();
                    Assert.Equal("//MiShell_DF" + System.Environment.NewLine + "un\r\n", File.ReadAllText(s.PathOf("a.txt")));
                }
            });
        }

        [Fact]
        public void Openfile_errors_stop_the_run_read_only_file_bad_switch_and_write_without_open()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell())
                {
                    File.WriteAllText(s.PathOf("lecture.txt"), "//MiShell_DF\r\n");
                    new FileInfo(s.PathOf("lecture.txt")).IsReadOnly = true;
                    s.Load("script.MiShell", "$openfile \"lecture.txt\" /NOCONFIRM\n$journal jamais\n");
                    s.Run();
                    Assert.Contains("Erreur ligne 1 : $openfile : fichier en lecture seule ?", s.Journal);
                    Assert.DoesNotContain("jamais", s.Journal);
                    // An unknown switch is caught at compile time, so CompileOnly is enough to
                    // journal it.
                    s.Load("script.MiShell", "$openfile \"x.txt\" /VITE\n");
                    s.Window.CompileOnly();
                    Assert.Contains("Erreur ligne 1 : commutateur erroné", s.Journal);
                    s.Load("script.MiShell", "$writefile sans fichier\n$journal jamais2\n");
                    s.Run();
                    Assert.Contains("détection d'un $writefile sans un $openfile valide", s.Journal);
                    Assert.DoesNotContain("jamais2", s.Journal);
                    // The subfolder "absent" does not exist in the fresh working folder, so
                    // opening the file raises an exception.
                    s.Load("script.MiShell", "$openfile \"absent/x.txt\" /NOCONFIRM\n$journal jamais3\n");
                    s.Run();
                    Assert.Contains("Erreur ligne 1 : $openfile : exception", s.Journal);
                    Assert.DoesNotContain("jamais3", s.Journal);
                }
            });
        }

        [Fact]
        public void Include_runs_the_other_script_from_its_start_or_label_and_comes_back()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell())
                {
                    // The first $end ends the first include before "milieu:". The second include
                    // starts at that label. MISH_ScriptPath is expected to name second.MiShell
                    // inside the include and script.MiShell again after the return.
                    s.Write("second.MiShell", "$journal dans second [@MISH_ScriptPath]\n$end\nmilieu:\n$journal au milieu\n");
                    s.Load("script.MiShell", "$journal avant\n$include \"second\" /nc\n$include \"second\" /start=milieu /nc\n$journal retour [@MISH_ScriptPath]\n");
                    s.Run();
                    Assert.Matches("avant(.|\\s)*dans second .*second.MiShell(.|\\s)*au milieu(.|\\s)*retour .*script.MiShell", s.Journal);
                }
            });
        }

        [Fact]
        public void Include_errors_missing_file_and_bad_start_option()
        {
            Ui.Run(() =>
            {
                // Two dialogs are expected during this run and both are answered OK.
                using (var s = new Shell("$include \"absent\" /nc\n$include \"absent\" /start milieu\n"))
                {
                    s.Answer(DialogResult.OK);
                    s.Answer(DialogResult.OK);
                    s.Run();
                    Assert.Contains("Erreur ligne 2 :  aléa sur l'option /start = ....... ", s.Journal);
                    Assert.Matches("Erreur ligne 1 : \\$include : script inexistant : .*absent.MiShell", s.Journal);
                }
            });
        }

        [Fact]
        public void Runprog_waits_for_the_program_and_keeps_its_exit_code()
        {
            Ui.Run(() =>
            {
                // "/nowait" lets the run go on at once. The second $runprog waits for sh to exit
                // with code 4, which is kept in MISH_rpExitCode. Both programs must be on the
                // path.
                using (var s = new Shell("$runprog \"true\" /nowait\n$runprog \"sh\" \"-c 'exit 4'\"\n$journal code=[@MISH_rpExitCode]\n"))
                {
                    s.Run();
                    Assert.Contains("code=4", s.Journal);
                    Assert.DoesNotContain("Erreur", s.Journal);
                }
            });
        }

        [Fact]
        public void Run_replaces_the_script_and_runs_it_load_only_loads_it()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell())
                {
                    s.Write("autre.MiShell", "$journal autre script\n");
                    s.Load("script.MiShell", "$run \"autre\" /NO_CONFIRM\n");
                    s.Run();
                    Assert.Contains("autre script", s.Journal);
                    Assert.Equal("MiShell - autre.MiShell", s.Window.Text);
                    // $load puts autre's text in the editor without running it, and the rest of
                    // the calling script is dropped. The editor shows "\n" line ends although the
                    // file was written with CRLF.
                    s.Load("script.MiShell", "$load \"autre\"\n$journal jamais\n");
                    s.Run();
                    Assert.Equal("$journal autre script\n", s.Editor.Text);
                    Assert.DoesNotContain("jamais", s.Journal);
                }
            });
        }
    }
}
