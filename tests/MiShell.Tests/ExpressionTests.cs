/*
 * Runs small scripts in a Shell and checks variable values and journal lines, covering arithmetic,
 * qualifiers, jumps, text substitution and built-in MISH_ variables. It also checks compile errors
 * with their line numbers and run-time type errors. Two static constant scanners are called
 * directly, outside any window.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace MiShell.Tests
{
    public class ExpressionTests
    {
        [Fact]
        public void Assignments_compute_with_operators_qualifiers_and_unary_minus()
        {
            Ui.Run(() =>
            {
                // Lines run in order, so @b is computed from @a = 8, giving 16. @c is bit 3 of 8,
                // which is 1. The last line sets bit 0, so @a ends as 9. 0x1F && 0x0F gives 15, so
                // && acts bitwise on integers.
                using (var s = new Shell("@a := 5 + 3\n@b := @a * 2\n@t := \"abc\"\n@c := @a.B3\n@d := -@a\n@e := 0x1F && 0x0F\n@f := 7 % 4\n@u := @t + \"def\"\n@a.B0 := 1\n"))
                {
                    s.Run();
                    Assert.Equal(new[] { "9", "16", "abc", "1", "-8", "15", "3", "abcdef" },
                        new[] { s.Value("a"), s.Value("b"), s.Value("t"), s.Value("c"), s.Value("d"), s.Value("e"), s.Value("f"), s.Value("u") });
                }
            });
        }

        [Fact]
        public void If_and_question_lines_compare_and_jump()
        {
            Ui.Run(() =>
            {
                // Each taken jump skips one "$journal rateN" line. The false ?@b != 16 falls
                // through to "$journal fin" and $end, so the journal must show fin and no rate
                // line.
                using (var s = new Shell("@b := 16\n@t := \"abc\"\n$if @b == 16 $then ok1\n$journal rate1\nok1:\n$if @b < 10 $then rate2 $else ok2\nrate2:\n$journal rate2\nok2:\n?@t == \"abc\" ok3\n$journal rate3\nok3:\n?@b != 16 rate4\n$journal fin\n$end\nrate4:\n$journal rate4\n"))
                {
                    s.Run();
                    Assert.Contains("fin", s.Journal);
                    Assert.DoesNotContain("rate", s.Journal);
                }
            });
        }

        [Fact]
        public void Substitution_formats_values_in_texts()
        {
            Ui.Run(() =>
            {
                // 255 gives 00FF with .H4 and 00255 with .D5. .S5 right-aligns "mot" in five
                // columns. .\_4CHARS reads 0x41424344 as the bytes "ABCD". .YYMD prints the date
                // as day/month/year, and an unknown variable prints ???.
                using (var s = new Shell("@n := 255\n@t := \"mot\"\n@x := 0x41424344\n@d := @MISH_Date\n$journal [@n] [@n.H4] [@n.D5] [@t.S5] [@x._4CHARS] [@d.YYMD] [@inconnue]\n"))
                {
                    s.Run();
                    Assert.Contains($"255 00FF 00255   mot ABCD {DateTime.Now:dd/MM/yyyy} ???", s.Journal);
                }
            });
        }

        [Fact]
        public void Built_in_variables_follow_the_run()
        {
            Ui.Run(() =>
            {
                // After $count 4, $call sous and $return, MISH_Count is expected to be 4 and
                // MISH_CallReturn 2. $savejournal with no name writes MishellJournal.txt in the
                // script's folder.
                using (var s = new Shell("$count 4\n$call sous\n$savejournal\n$end\nsous:\n$return\n"))
                {
                    s.Run();
                    Assert.Equal("4", s.Value("MISH_Count"));
                    Assert.Equal("2", s.Value("MISH_CallReturn"));
                    Assert.Equal(s.PathOf("script.MiShell"), s.Value("MISH_ScriptPath"));
                    Assert.Equal(s.PathOf("MishellJournal.txt"), s.Value("MISH_JnlSaveFile"));
                    Assert.Equal(typeof(DaldeTia.MiShell_2020.MiShell).Assembly.GetName().Version.ToString(3), s.Value("MISH_Version"));
                    // Only checks that MISH_MiShellPath is not empty; the path itself depends on
                    // where the tests run.
                    Assert.Equal(typeof(Xunit.Assert).Assembly.Location.Length > 0, s.Value("MISH_MiShellPath").Length > 0);
                }
            });
        }

        [Fact]
        public void Set_hands_its_text_to_the_setting_handler()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("$set Driver = MIMU\n$set Couleur = rouge\n"))
                {
                    s.Run();
                    Assert.Equal("MIMU", s.Get<DaldeTia.MiComm_2022>("com").DriverMidi);
                    Assert.Contains("Réglage inconnu : Couleur = rouge", s.Journal);
                }
            });
        }

        [Fact]
        public void Bad_variable_names_and_incomplete_expressions_are_compile_errors()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("@1a := 1\n@abcdefghijklmnopqrstuvwxyz := 1\n@MISH_Rien := 1\n$if @a == $then x\nx:\n@a = 1\n@a := 1 +\n@a := 1 2\n? @a\n"))
                {
                    s.Window.CompileOnly();
                    Assert.Contains("Erreur ligne 1 : le nom de variable commence par un chiffre", s.Journal);
                    Assert.Contains("Erreur ligne 2 : nom de variable trop long", s.Journal);
                    Assert.Contains("Erreur ligne 3 : variable MISH_ inconnue", s.Journal);
                    Assert.Contains("Erreur ligne 4 : opérande attendu", s.Journal);
                    Assert.Contains("Erreur ligne 6 : ':=' attendu", s.Journal);
                    Assert.Contains("Erreur ligne 7 : opérande attendu", s.Journal);
                    Assert.Contains("Erreur ligne 8 : opérateur attendu", s.Journal);
                    Assert.Contains("Erreur ligne 9 : label incorrect : @a", s.Journal);
                    Assert.Contains("Compilation : 8 erreur(s)", s.Journal);
                    string seul = "@seul";
                    int index = 0;
                    // TryInstallVariable is expected to take the whole name off the line, leaving
                    // it empty.
                    Assert.True(s.Variables.TryInstallVariable(ref seul, ref index, 1));
                    Assert.Equal("", seul);
                }
            });
        }

        [Fact]
        public void Constants_end_with_the_line_and_take_either_decimal_separator_in_any_culture()
        {
            // A constant must fill the line: "12" and "0" are read to the end with nothing left
            // over.
            string ligne = "12";
            int entier = 0, what = 0;
            float flottant = 0;
            Assert.True(DaldeTia.Mishell_Constantes.MiShell_Constantes.ScanForCte_IntOrFloat(ref ligne, ref entier, ref flottant, ref what));
            Assert.Equal(12, entier);
            ligne = "0";
            Assert.True(DaldeTia.Mishell_Constantes.MiShell_Constantes.ScanForCte(ref ligne, ref entier));
            Assert.Equal(0, entier);
            Ui.Run(() =>
            {
                var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                // Under fr-FR the comma is the culture's decimal separator. Both 1.5 and 1,25 must
                // still parse, and the sum is printed with a dot. The old culture is restored in
                // finally.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
                try
                {
                    using (var s = new Shell("@f := 1.5 + 1,25\n$journal f=[@f]\n"))
                    {
                        s.Run();
                        Assert.Contains("f=2.75", s.Journal);
                    }
                }
                finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            });
        }

        [Fact]
        public void Mismatched_operand_types_fail_at_run_time()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("@t := \"abc\"\n$if @t == 5 $then x\n@n := @t + 1\n$journal suite\nx:\n"))
                {
                    s.Run();
                    Assert.Contains("Erreur ligne 2 : comparaison impossible (types incompatibles)", s.Journal);
                    Assert.Contains("Erreur ligne 3 :", s.Journal);
                    Assert.Contains("suite", s.Journal);
                }
            });
        }
    }
}
