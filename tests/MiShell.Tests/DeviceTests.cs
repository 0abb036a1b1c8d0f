/*
 * Drives MiShell windows against the fake board on COM9 and checks the journal, the MISH_
 * variables and the MiComm_2022 object under the "com" name. Protected or private members such as
 * OnDropDown, WndProc, tb_edit, _Value and Grid_Click are reached through reflection. This lets a
 * test act like the user or like Windows without real hardware. Each test keeps the shell and
 * board in using blocks, so the board process is stopped even when an assertion fails.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DaldeTia;
using Xunit;

namespace MiShell.Tests
{
    public class DeviceTests
    {
        private static MiComm_2022 Com(Shell s_) => s_.Get<MiComm_2022>("com");

        /// <summary>
        /// MISH_MiComStatus is held as a decimal number. For example, 33024 becomes "8100", so
        /// assertions can compare four hex digits.
        /// </summary>
        private static string Status(Shell s_) => int.Parse(s_.Value("MISH_MiComStatus")).ToString("X4");

        [Fact]
        public void Choosing_the_board_port_in_the_toolbar_list_opens_it()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell())
                using (new Board(s.Folder))
                using (var other = new Shell())
                {
                    // A second shell chooses the port while the first one's board is running, so
                    // the port list must come from the system rather than from a script.
                    var combo = other.Get<ToolStripComboBox>("cbPort");
                    var flags = BindingFlags.Instance | BindingFlags.NonPublic;
                    // Raising OnDropDown is what is expected to fill the list, and COM9 must be
                    // among the items before it can be selected.
                    typeof(ToolStripComboBox).GetMethod("OnDropDown", flags).Invoke(combo, new object[] { System.EventArgs.Empty });
                    Assert.Contains("COM9", combo.Items.Cast<string>());
                    System.Environment.CurrentDirectory = s.Folder;
                    combo.SelectedItem = "COM9";
                    // Only OnDropDownClosed is expected to open the selected port; setting
                    // SelectedItem alone is not what the test checks.
                    typeof(ToolStripComboBox).GetMethod("OnDropDownClosed", flags).Invoke(combo, new object[] { System.EventArgs.Empty });
                    Assert.True(Com(other).IsOpen);
                    Assert.Equal("COM9", other.Value("MISH_PortUsed"));
                }
            });
        }

        /// <summary>
        /// A WM_DEVICECHANGE message as Windows sends it, with a DEV_BROADCAST_PORT block of this
        /// device type and port name, handed to the window.
        /// </summary>
        private static void DeviceChange(Shell s_, int event_, int devicetype_, string port_)
        {
            // Header of three Int32 fields (size, device type, reserved) followed by the UTF-16
            // name and its terminating zero. For "COM12": 12 + 6 × 2 = 24 bytes.
            int size = 12 + (port_.Length + 1) * 2;
            IntPtr block = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.WriteInt32(block, 0, size);
                Marshal.WriteInt32(block, 4, devicetype_);
                Marshal.WriteInt32(block, 8, 0);
                // The loop runs to port_.Length inclusive so the last write is the zero
                // terminator; an empty name writes only that zero.
                for (int i = 0; i <= port_.Length; i++) Marshal.WriteInt16(block, 12 + 2 * i, i < port_.Length ? port_[i] : (char)0);
                var message = Message.Create(s_.Window.Handle, 0x0219, (IntPtr)event_, block);
                // WndProc is called directly and synchronously, so the unmanaged block is still
                // valid while the window reads it and is freed only afterwards in finally.
                typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(s_.Window, new object[] { message });
            }
            finally { Marshal.FreeHGlobal(block); }
        }

        [Fact]
        public void A_port_plugged_in_or_pulled_out_reaches_the_port_list_and_the_journal()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("$set Port = COM9\n"))
                using (new Board(s.Folder))
                {
                    s.Run();
                    Assert.True(Com(s).IsOpen);
                    // Plugging in another port must be logged without disturbing the open COM9.
                    DeviceChange(s, 0x8000, 3, "COM12");
                    Assert.Contains("Port COM12 branché", s.Journal);
                    Assert.True(Com(s).IsOpen);
                    // A block of type 5 with an empty name is expected to give the unknown-device
                    // line rather than a port line.
                    DeviceChange(s, 0x8000, 5, "");
                    Assert.Contains("Périphérique inconnu branché ou débranché", s.Journal);
                    // Removing the port in use must close it, reset MISH_PortUsed to "none" and
                    // set the toolbar indicator to "échec".
                    DeviceChange(s, 0x8004, 3, "COM9");
                    Assert.Contains("Port COM9 débranché", s.Journal);
                    Assert.False(Com(s).IsOpen);
                    Assert.Equal("none", s.Value("MISH_PortUsed"));
                    Assert.Equal("échec", s.Get<ToolStripLabel>("lbIndicateur").Text);
                }
            });
        }

        [Fact]
        public void Commands_and_send_go_to_the_board_and_their_replies_to_the_journal_and_variables()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell())
                using (var board = new Board(s.Folder))
                {
                    // Trace: VER and $send ABC reach the board. "$ifrepis ABC" jumps to bon,
                    // skipping the first "$journal rate", and "$ifrepisnot ABC" does not jump.
                    // ABQD 5 7 is sent, @s takes @MISH_SM4F[1], and $end stops before the rate
                    // label. No "rate" may appear.
                    s.Load("script.MiShell", "$set Port = COM9\nVER\n$send ABC\n$ifrepis \"ABC\" goto bon\n$journal rate\nbon:\n$ifrepisnot \"ABC\" rate\n$send ABQD 5 7\n@s := @MISH_SM4F[1]\n$end\nrate:\n$journal rate\n");
                    s.Run();
                    // Received(3) waits for the three commands and checks their order as the board
                    // logged them.
                    Assert.Equal(new[] { "VER", "ABC", "ABQD 5 7" }, board.Received(3));
                    Assert.Contains("> VER", s.Journal);
                    Assert.Contains("< VER [0x0001]", s.Journal);
                    Assert.DoesNotContain("rate", s.Journal);
                    // The last reply held in MISH_MiComResponse is the board's echo of the last
                    // command.
                    Assert.Equal("ABQD 5 7", s.Value("MISH_MiComResponse"));
                    Assert.Equal("5", s.Value("s"));
                }
            });
        }

        [Fact]
        public void Echo_modes_and_printxetat_choose_what_the_journal_shows()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell())
                using (new Board(s.Folder))
                {
                    // The port is set by assigning MISH_PortUsed rather than with $set; the test
                    // expects that alone to open it.
                    s.Load("script.MiShell", "@MISH_PortUsed := \"COM9\"\n$printxetat\nUN\n");
                    // In the Réponses echo mode the reply line "< UN" is shown and the command
                    // line "> UN" is not.
                    WindowTests.Menu(s, "Affichage", "Écho des commandes", "Réponses");
                    s.Run();
                    Assert.True(Com(s).IsOpen);
                    Assert.Contains("< UN [0x0001]", s.Journal);
                    Assert.DoesNotContain("> UN", s.Journal);
                    Assert.Contains("X_Etat = 0x00", s.Journal);
                    s.Load("script.MiShell", "DEUX\n$set Port = COM8\nTROIS\n");
                    // In the Erreurs mode DEUX, answered on COM9, must not appear, while TROIS,
                    // sent after switching to COM8, is expected in the journal with status 0x8100.
                    WindowTests.Menu(s, "Affichage", "Écho des commandes", "Erreurs");
                    s.Answer(DialogResult.OK);
                    s.Run();
                    Assert.DoesNotContain("DEUX", s.Journal);
                    Assert.Contains("> TROIS", s.Journal);
                    Assert.Contains("[0x8100]", s.Journal);
                }
            });
        }

        [Fact]
        public void A_silent_board_times_out_and_stoponerror_stops_there()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell())
                using (new Board(s.Folder, silent_: true))
                {
                    s.Load("script.MiShell", "$set Port = COM9\n/timeout=200\n$stoponerror\nVER\n$journal jamais\n");
                    s.Run();
                    Assert.Equal("A000", Status(s));
                    Assert.Equal(200, Com(s).TimeOut);
                    Assert.Contains("Fin du script : erreur ligne 4 ($stoponerror)", s.Journal);
                    Assert.DoesNotContain("jamais", s.Journal);
                }
            });
        }

        [Fact]
        public void A_bad_checksum_is_answered_by_nack_and_a_closed_port_fails()
        {
            Ui.Run(() =>
            {
                // $send X runs before any port is opened, and .H4 shows its status as 8100. The é
                // command, sent once COM9 is open, is expected to leave status 8800.
                using (var s = new Shell("$send X\n$journal ferme=[@MISH_MiComStatus.H4]\n$set Port = COM9\n$send é\n"))
                using (new Board(s.Folder))
                {
                    s.Run();
                    Assert.Contains("ferme=8100", s.Journal);
                    Assert.Equal("8800", Status(s));
                }
            });
        }

        [Fact]
        public void Driver_lines_set_driver_speed_and_timeout_and_an_unknown_one_is_an_error()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell("/BMAC\n/baudrate=9600\n/timeout=300\n/FOO\n"))
                using (new Board(s.Folder))
                {
                    s.Window.CompileOnly();
                    Assert.Contains("Erreur ligne 4 : directive inconnue", s.Journal);
                    s.Load("script.MiShell", "/MAC23\n/BMAC\n/baudrate=9600\n/timeout=300\n/timeout=5\n");
                    s.Run();
                    Assert.Equal(new[] { "BMAC", "9600", "300" }, new[] { Com(s).DriverMidi, Com(s).BaudRate, Com(s).TimeOut.ToString() });
                    Assert.Contains("Erreur ligne 5 : timeout hors limites : 5", s.Journal);
                    // After /MAC23, a line holding only the number 12 must not be reported as an
                    // error.
                    s.Load("script.MiShell", "/MAC23\n12\n$journal apres\n");
                    s.Run();
                    Assert.DoesNotContain("Erreur ligne 2", s.Journal);
                    // A MiComm_2022 built directly, outside any shell: with DriverMidi
                    // "SIMULATION", Open takes its driver and speed arguments as given.
                    var com = new MiComm_2022();
                    com.DriverMidi = "SIMULATION";
                    com.Open("MIMU", "COM9", "115200");
                    Assert.Equal(new[] { "MIMU", "115200" }, new[] { com.DriverMidi, com.BaudRate });
                    // Reset is expected to restore DMAC, 38400 and status 0 while leaving the port
                    // open.
                    com.Reset();
                    Assert.Equal(new[] { "DMAC", "38400", "0" }, new[] { com.DriverMidi, com.BaudRate, com.Status.ToString() });
                    Assert.True(com.IsOpen);
                    com.Close();
                    // Reset also applies to a closed object and sets DMAC again.
                    com.DriverMidi = "SIMULATION";
                    com.Reset();
                    Assert.Equal("DMAC", com.DriverMidi);
                }
            });
        }

        [Fact]
        public void Download_sends_each_line_of_a_file_but_its_comments()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell())
                using (var board = new Board(s.Folder))
                {
                    // Expected handling: the "; en-tete" line, the "// note" line and the blank
                    // line are skipped. "  ligne2 ; fin" loses its spaces and trailing comment,
                    // and /UPPER turns it into LIGNE2.
                    s.Write("prog.txt", "; en-tete\nLIGNE1\n  ligne2 ; fin\n// note\n\nLIGNE3\n");
                    s.Load("script.MiShell", "$set Port = COM9\n$download \"prog.txt\" /AUTO /UPPER\n$journal fichier=[@MISH_DownLoadFile]\n");
                    s.Run();
                    Assert.Equal(new[] { "LIGNE1", "LIGNE2", "LIGNE3" }, board.Received(3));
                    // MISH_DownLoadFile holds a path that contains the file name, not necessarily
                    // the bare name.
                    Assert.Contains("prog.txt", s.Value("MISH_DownLoadFile"));
                }
            });
        }

        [Fact]
        public void Ascii_view_shows_mimu_replies_and_statistics_count_the_exchanges()
        {
            Ui.Run(() =>
            {
                using (var s = new Shell())
                using (new Board(s.Folder))
                {
                    WindowTests.Menu(s, "Affichage", "Vue ASCII");
                    WindowTests.Menu(s, "Affichage", "Statistiques");
                    s.Load("script.MiShell", "$set Port = COM9\n$set Driver = MIMU\nHELLO WORLD\nBONJOUR\n");
                    s.Run();
                    // Pumps messages for 700 ms so the ASCII view can show replies that arrive
                    // after Run returns.
                    Shell.Pump(700);
                    var ascii = s.Get<Ascii_View>("asciiView");
                    var texte = (TextBox)typeof(Ascii_View).GetField("tb_edit", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ascii);
                    Assert.Contains("BONJOUR >", texte.Text);
                    var display = ascii.GetPtrDisplay();
                    // The display delegate appends raw bytes as ASCII: 65, 66 then 67, 68 give
                    // "ABCD" at the end of the text.
                    display(new byte[] { 65, 66 }, 2);
                    display(new byte[] { 67, 68 }, 2);
                    Shell.Pump(200);
                    Assert.EndsWith("ABCD", texte.Text);
                    var stat = s.Get<DaldeTia.MiShell_2020.ComStatView>("statView");
                    var values = (int[])typeof(DaldeTia.MiShell_2020.ComStatView).GetField("_Value", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(stat);
                    Assert.True(stat.View);
                    var ancre = s.Get<TextBox>("tbJournal");
                    // The statistics view's bottom-right corner must sit on the journal box's
                    // client bottom-right corner, compared in screen coordinates.
                    Assert.Equal(ancre.PointToScreen(new System.Drawing.Point(ancre.ClientSize)), new System.Drawing.Point(stat.Right, stat.Bottom));
                    // values[0] is expected to be 2, one for each of the two command lines HELLO
                    // WORLD and BONJOUR.
                    Assert.Equal(2, values[0]);
                    // Clicking the grid is expected to clear the link's own counter, not just the
                    // displayed copy.
                    typeof(DaldeTia.MiShell_2020.ComStatView).GetMethod("Grid_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(stat, new object[] { null, System.EventArgs.Empty });
                    Assert.Equal(0, Com(s).Cpt[0]);
                }
            });
        }
    }
}
