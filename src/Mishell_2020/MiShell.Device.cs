/*
 * Connects the shell to the device through one MiComm_2022 object. Init_Device builds that object,
 * the toolbar port list and the ASCII view, and seeds the port variables; every other member here
 * uses com, so Init_Device must run first. MiShell_PortCOM reports port events back through
 * MotherNotify, which either answers a question about the link or turns the event into a journal
 * line. SendCommande runs one exchange and copies the response and status into script variables
 * for later tests. $download, the ASCII view and the statistics window all work through the same
 * com object.
 */
using System;
using System.Windows.Forms;
using DaldeTia.MiTools;
using Directive = DaldeTia.MiShell_2020.MiShell_Directives._Directive_;

namespace DaldeTia.MiShell_2020
{
    /// <summary>
    /// La liaison avec la carte : MiComm_2022, la liste des ports de la barre d'outils, les
    /// commandes et leurs réponses, $download, la vue ASCII et les statistiques.
    /// </summary>
    public partial class MiShell
    {
        /// <summary>
        /// The single link object: commands go through Dialog, downloads through Send, and sm4f and
        /// $ifrepis read its Reponse.
        /// </summary>
        private MiComm_2022 com;
        /// <summary>
        /// The port list shown in cbPort; it calls back into MotherNotify for every open, close and
        /// indicator change.
        /// </summary>
        private MiShell_PortCOM portcom;
        private Ascii_View asciiView;
        private ComStatView statView;
        /// <summary>
        /// Created on the first $download and then reused.
        /// </summary>
        private Mi_DownLoadTool download;
        /// <summary>
        /// Chooses what SendCommande writes to the journal; it starts with both the command and the
        /// response logged.
        /// </summary>
        private int EchoMode = CTE_ModeEcho.__EchoIs_ON__;

        private void Init_Device()
        {
            com = new MiComm_2022();
            portcom = new MiShell_PortCOM(cbPort, MotherNotify);
            asciiView = new Ascii_View();
            // The view's display delegate is handed to com so the link can feed it; ShowAsciiView
            // only switches the feed and the view on.
            com.Set_PtrAsciiViewDisplay(new PtrDisplay.TypeDelegate_AsciiViewDisplay(asciiView.GetPtrDisplay()));
            // sm4f receives a function rather than a value, so each read sees the latest
            // com.Reponse.
            sm4f.Set(() => com.Reponse);
            // No port is open at start-up; __v_LISTCOM__ gets the port list reported by com.
            variables.Set_Value(CTE_Variable.__v_PORTUSED__, "none");
            variables.Set_Value(CTE_Variable.__v_LISTCOM__, com.Get_Info("PORT"));
        }

        /// <summary>
        /// Closes only an open port, so calling it with the port already closed does nothing.
        /// </summary>
        private void Close_Device()
        {
            if (com.IsOpen) com.Close();
        }

        /// <summary>
        /// An empty string means success or nothing to report. Dial-function requests are answered
        /// directly and never logged, and the indicator request only updates lbIndicateur. The four
        /// device events rewrite texte_ and fall through to the journal, and any other code logs
        /// texte_ as the caller gave it.
        /// </summary>
        private string MotherNotify(int NotifyCode_, int complement = 0, string texte_ = "")
        {
            switch (NotifyCode_)
            {
                case CTE_PORTCOM.__DIAL_FUNCTION__:
                    switch (complement)
                    {
                        case CTE_PORTCOM.__D_CLOSE__:
                            com.Close();
                            variables.Set_Value(CTE_Variable.__v_PORTUSED__, "none");
                            return string.Empty;
                        // fromSetting_ is false, so the toolbar list is not told again and a
                        // failure raises no prompt.
                        case CTE_PORTCOM.__D_OPEN__: return OpenPort(texte_, false) ? string.Empty : "échec";
                        case CTE_PORTCOM.__D_WHATISTHEPORT__: return com.IsOpen ? com.PortName : "none";
                        case CTE_PORTCOM.__D_ISITOPEN__: return com.IsOpen ? string.Empty : "fermé";
                    }
                    // An unknown dial sub-code answers "?".
                    return "?";
                case CTE_PORTCOM.__SET_INDICATEUR__:
                    // complement indexes this table: 3 shows "échec", while 0 or 6 (out of range)
                    // leave the label empty.
                    string[] etats = { "", "aucun port", "", "échec", "---", "***" };
                    lbIndicateur.Text = complement > 0 && complement < etats.Length ? etats[complement] : "";
                    return string.Empty;
                case CTE_PORTCOM.__DEVICE_ADD__: texte_ = $"Port {texte_} branché"; break;
                case CTE_PORTCOM.__DEVICE_REMOVE__: texte_ = $"Port {texte_} débranché"; break;
                case CTE_PORTCOM.__WARNING_LISTALTERED__: texte_ = "Liste des ports modifiée pendant qu'elle était ouverte"; break;
                case CTE_PORTCOM.__DEVICE_UNKNOW__: texte_ = "Périphérique inconnu branché ou débranché (pas un port série)"; break;
            }
            journal.Write(texte_);
            return string.Empty;
        }

        /// <summary>
        /// Un port série branché ou débranché (WM_DEVICECHANGE) est remis à MiShell_PortCOM.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // WParam carries the event kind and LParam the device data that Check_DeviceChange
            // decodes.
            if (m.Msg == 0x0219) portcom.Check_DeviceChange(m.WParam.ToInt32(), m.LParam);
            base.WndProc(ref m);
        }

        /// <summary>
        /// Ouvre le port nommé avec le driver et la vitesse en cours. Depuis un réglage, la liste
        /// de la barre d'outils suit, et un échec est signalé par Ask(10).
        /// </summary>
        private bool OpenPort(string port_, bool fromSetting_)
        {
            // The name is upper-cased only when the port list knows it; any other name is passed
            // on unchanged.
            if (portcom.IsPortInListe(port_)) port_ = port_.ToUpper();
            // The current driver and baud rate are kept; only the port name changes.
            com.Open(com.DriverMidi, port_, com.BaudRate);
            bool ok = com.IsOpen;
            // On failure __v_PORTUSED__ goes back to "none", so scripts can test whether a port is
            // open.
            variables.Set_Value(CTE_Variable.__v_PORTUSED__, ok ? port_ : "none");
            variables.Set_Value(CTE_Variable.__v_LISTCOM__, com.Get_Info("PORT"));
            // The failure line shows com.Status as four hex digits.
            journal.Write(ok ? $"Port {port_} ouvert ({com.DriverMidi} {com.BaudRate})" : $"Port {port_} impossible à ouvrir (0x{com.Status:X4})");
            if (fromSetting_)
            {
                // The toolbar list is told the outcome so its selection matches the port really in
                // use.
                portcom.AfterComSetting(ok, ok ? port_ : "none");
                if (!ok) confirm.Ask(CTE_MISHELL.__PORT_NOT_COMPATIBLE__);
            }
            return ok;
        }

        /// <summary>
        /// Envoie une commande ; la réponse et l'état vont dans les variables @MISH_MiCom…, et au
        /// journal selon le mode d'écho. Faux si l'échange a échoué.
        /// </summary>
        private bool SendCommande(string commande_)
        {
            string reponse = string.Empty;
            // Dialog fills reponse through ref and returns a status word in which bit flags report
            // failures.
            int status = com.Dialog(commande_, ref reponse);
            // The null guard keeps the Trim below from throwing.
            reponse = reponse ?? string.Empty;
            // Only the failure bit decides success; other status bits are stored but do not fail
            // the step.
            bool ok = (status & CTE_MiCom2022.b__Fail_ERROR__) == 0;
            variables.Set_Value(CTE_Variable.__v_MICOM_RESPONSE__, reponse);
            variables.Set_Value(CTE_Variable.__v_MICOM_STATUS__, status);
            variables.Set_Value(CTE_Variable.__v_MICOM_CMDE__, commande_);
            variables.Set_Value(CTE_Variable.__v_MICOM_XETAT__, com.X_Etat);
            variables.Set_Value(CTE_Variable.__v_MICOM_DETAILCR__, com.DetailCr);
            // " 42 " stores 42 in __v_REPVAL__, while "OK" stores 0, because the response is not
            // an integer.
            variables.Set_Value(CTE_Variable.__v_REPVAL__, int.TryParse(reponse.Trim(), out int valeur) ? valeur : 0);
            // With echo ON both lines are logged; with ERR both are logged only when the exchange
            // failed; with REP only the response line is logged.
            bool echo = EchoMode == CTE_ModeEcho.__EchoIs_ON__ || (EchoMode == CTE_ModeEcho.__EchoIs_ERR__ && !ok);
            if (echo) journal.Write("> " + commande_);
            if (echo || EchoMode == CTE_ModeEcho.__EchoIs_REP__) journal.Write($"< {reponse} [0x{status:X4}]");
            // PrintXEtat is switched by $XetatON and $XetatOFF.
            if (PrintXEtat) journal.Write($"X_Etat = 0x{com.X_Etat:X2}  DetailCr = 0x{com.DetailCr:X4}");
            return ok;
        }

        /// <summary>
        /// Parametre_1 is the dialog mode, and Parametre_2 and Parametre_3 are text indexes for the
        /// file name and the option letters.
        /// </summary>
        private bool DownLoad(MiShell_StructureAction.Element_Action e_)
        {
            // Variable substitution applies to the file name but not to the options.
            string fichier = TexteSubstitue(e_.Parametre_2), options = Texte(e_.Parametre_3);
            // A lone "@" reuses the file stored by the previous $download.
            if (fichier == "@") fichier = variables.Get_Value(CTE_Variable.__v_MISHELLDWNFILE__, "");
            if (e_.Parametre_1 == CTE_MISHELL.__DWLD_ASKGUI__ || string.IsNullOrEmpty(fichier))
            {
                using (var dlg = new OpenFileDialog { Title = "MiShell $download" })
                {
                    // Cancelling the dialog counts as a failed step.
                    if (dlg.ShowDialog(this) != DialogResult.OK) return Erreur(e_, "$download : aucun fichier choisi");
                    fichier = dlg.FileName;
                }
            }
            else MiShell_Decoder.Check_FileName(ref fichier, CompiledScriptPath, true);
            // With option C a refused confirmation stops the script but returns true, so
            // $stoponerror adds no error report.
            if (options.Contains("C") && !confirm.Ask(CTE_MISHELL.__DOWNLOADFILE_CONFIRM__, fichier))
            {
                StopRun("$download annulé");
                return true;
            }
            // Remembered here so a later "$download @" finds it.
            variables.Set_Value(CTE_Variable.__v_MISHELLDWNFILE__, fichier);
            if (download == null)
            {
                // The tool sends its data through com.Send and reports back through DownLoadNotify
                // and JournalWrite.
                download = new Mi_DownLoadTool(com.Send);
                download.Set_Notify = DownLoadNotify;
                download.Set_Debug = JournalWrite;
            }
            // Options A and U each switch one flag of the tool.
            download.DownLoad(fichier, options.Contains("A"), options.Contains("U"), 0, 0);
            return true;
        }

        /// <summary>
        /// "WhereX" and "WhereY" are position requests, answered as offsets from the form's corner.
        /// Any other text is logged, and the answer is 0.
        /// </summary>
        private int DownLoadNotify(string texte_, int cr_)
        {
            if (texte_ == "WhereX") return Left + 40;
            if (texte_ == "WhereY") return Top + 120;
            journal.Write("$download : " + texte_);
            return 0;
        }

        private void ShowAsciiView()
        {
            // Without SetViewAscii, com would not feed the view it was given at start-up.
            com.SetViewAscii(true);
            asciiView.View = true;
        }

        private void ShowStatistics()
        {
            // The window is built once; its callback resets com's counters when it reports code 1.
            if (statView == null)
            {
                statView = new ComStatView(tbJournal, n => { if (n == 1) com.ResetStatistique(); }, JournalWrite);
                statView.Label = com.CptName;
            }
            // Shows a snapshot now; statTimer then keeps it current through RefreshStatistics.
            statView.Value = com.Cpt;
            statView.View = true;
            statTimer.Start();
        }

        private void RefreshStatistics()
        {
            // Counters are copied only while the window is shown.
            if (statView != null && statView.View) statView.Value = com.Cpt;
        }
    }
}
