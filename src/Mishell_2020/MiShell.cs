/*
 * Main window of the shell. The constructor builds every shared component and wires the assignment
 * engine to operators, qualifier, variables, substitution and indexers through delegates. It also
 * connects the journal, file helper, colorizer and margin to the editor through callbacks. Editor
 * text is replaced only through SetScript, which resets coloring, margin, compiled state and the
 * saved copy that IsModified compares against. Work that needs the visible editor waits for
 * OnShown. Menus, tool buttons and F5–F8 share the run, pause, stop and compile handlers, and
 * UpdateControls mirrors Running and Paused onto the buttons and menu items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DaldeTia.MiShell_CaractereSet;
using DaldeTia.MiShell_2020.Mishell_Indexeurs;
using DaldeTia.Mishell_OperateurAndType;
using DaldeTia.Mishell_Qualifier;
using DaldeTia.MiTools;

namespace DaldeTia.MiShell_2020
{
    /// <summary>
    /// La fenêtre principale : éditeur de script (couleurs, marge, points d'arrêt), journal,
    /// zone de saisie, liste des labels, menus et barre d'outils. Elle crée et relie les parties
    /// du shell ; le compilateur et l'exécution sont dans MiShell.Script.cs, les expressions dans
    /// MiShell.Expression.cs et la liaison série dans MiShell.Device.cs.
    /// </summary>
    public partial class MiShell : Form
    {
        /// <summary>
        /// Filter used by both the open and the save dialogs: script files first, then any file.
        /// </summary>
        private const string __SCRIPT_FILTER__ = "MiShell script|*.MiShell|Tous les fichiers|*.*";

        /// <summary>
        /// Three components of the assembly version (major.minor.build); passed to the journal,
        /// shown in About and stored in the VERSION variable.
        /// </summary>
        private readonly string Version = typeof(MiShell).Assembly.GetName().Version.ToString(3);

        private readonly MiShell_Argument arguments;
        private readonly MiShell_Variable variables;
        private readonly MiShell_Decoder decoder;
        private readonly MiShell_OperateurAndType operateurs;
        private readonly MiShell_Qualifier qualifier;
        private readonly MiShell_Function_SM4F sm4f;
        private readonly MiShell_Indexeurs indexeurs;
        private readonly MiShell_Affectation affectation;
        private readonly MiShell_StructureAction actions;
        private readonly MiShell_Label labels;
        private readonly Mishell_StructureReturn retours;
        private readonly ScriptList scripts;
        private readonly MiShell_Files files;
        private readonly MiShell_Journal journal;
        private readonly MiShell_ConfirmForm confirm;
        private readonly MiShell_Colorize colorize;
        private readonly MiShell_Marges marges;

        /// <summary>
        /// Empty means a new, never-saved script; "Enregistrer" then falls through to SaveScriptAs.
        /// </summary>
        private string ScriptFullName = string.Empty;
        /// <summary>
        /// Editor text captured right after the last load or save; IsModified compares against it.
        /// </summary>
        private string SavedText = string.Empty;
        /// <summary>
        /// While true, RtbScript_TextChanged returns at once, so programmatic text replacement and
        /// coloring do not trigger a recolor of their own.
        /// </summary>
        private bool Loading;

        public MiShell()
        {
            InitializeComponent();

            arguments = new MiShell_Argument();
            variables = new MiShell_Variable();
            variables.Set(Setting);
            decoder = new MiShell_Decoder(variables);
            operateurs = new MiShell_OperateurAndType();
            qualifier = new MiShell_Qualifier();
            sm4f = new MiShell_Function_SM4F();
            indexeurs = new MiShell_Indexeurs(variables, sm4f);
            affectation = new MiShell_Affectation();
            // The assignment engine reaches operators, qualifiers, variables, substitution and
            // indexers only through these delegates.
            affectation.Set(new MiShell_Affectation.__ApplyOperateur(operateurs.Apply));
            affectation.Set(new MiShell_Affectation.__CheckOperateur(operateurs.Check));
            affectation.Set(new MiShell_Affectation.__ApplyQualifier(qualifier.Apply));
            affectation.Set(new MiShell_Affectation.__ReadVariable(variables.Read));
            affectation.Set(new MiShell_Affectation.__WriteVariable(variables.Write));
            affectation.Set(new MiShell_Affectation.__ApplySubstitute(Substitute));
            affectation.Set(new MiShell_Affectation.__ApplyIndexeur(indexeurs.Apply));

            actions = new MiShell_StructureAction();
            labels = new MiShell_Label(new MiShell_CharSet(CTE_MISHELL.__LabelSet__));
            retours = new Mishell_StructureReturn();
            scripts = new ScriptList();

            // JournalNotify receives the outcome of each journal save; Init binds the journal to
            // the text box.
            journal = new MiShell_Journal(Version, Environment.CurrentDirectory, JournalNotify);
            journal.Init(ref tbJournal);
            journal.Pgb = pgbJournal;
            decoder.SetDebug(JournalWrite);
            files = new MiShell_Files();
            files.SetDebug(JournalWrite);
            // Auto-save notifications are turned into journal lines such as "ligne 12 : commande".
            files.SetAutoSaveNotify((ligne_, commande_) => JournalWrite($"ligne {ligne_} : {commande_}"));

            confirm = new MiShell_ConfirmForm();
            // Reads decoder.DirectiveS, so the decoder has to be built before this line.
            colorize = new MiShell_Colorize(rtbScript, decoder.DirectiveS);
            // ColumnNotify lets the margin ask, line by line, whether a line carries a useful
            // action.
            marges = new MiShell_Marges(splitEditor, rtbScript, ColumnNotify);

            Init_Device();

            // Stores an empty string rather than null when no path argument was given.
            variables.Set_Value(CTE_Variable.__v_PATH__, arguments.MiShellPath ?? "");
            variables.Set_Value(CTE_Variable.__v_VERSION__, Version);

            Mi_FnKeys.MapFunctionKey(Keys.F5, RunScript, false, false, false, this);
            Mi_FnKeys.MapFunctionKey(Keys.F6, PauseOrContinue, false, false, false, this);
            Mi_FnKeys.MapFunctionKey(Keys.F7, () => StopRun("arrêt demandé"), false, false, false, this);
            Mi_FnKeys.MapFunctionKey(Keys.F8, CompileOnly, false, false, false, this);

            // Starts on an empty, unnamed script titled "(nouveau)".
            SetScript(string.Empty, string.Empty);
            UpdateControls();
        }

        #region ------------------ démarrage ------------------
        /// <summary>
        /// La marge et le script de la ligne de commande attendent que l'éditeur soit affiché :
        /// la marge place ses colonnes selon celles qui sont visibles, et les couleurs du script
        /// ne tiennent qu'une fois l'éditeur créé.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            // Order matters: the margin is laid out first, then the command-line script is loaded,
            // then the port setting is applied, and only then does autostart run, so RunScript
            // sees both the script and the port.
            base.OnShown(e);
            marges.Set_Marge(MiShell_Marges.Constante.__MiMa__All__);
            // GetFullPath resolves a relative argument against the current directory, so
            // SCRIPTPATH holds an absolute path.
            if (arguments.Is_ScriptFile) LoadScript(Path.GetFullPath(arguments.ScriptName));
            if (arguments.Is_ComSetting) Setting(arguments.ComSetting);
            if (arguments.Is_StartAuto) RunScript();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The run timer is stopped before the device is closed, so no Step tick runs against a
            // closed link.
            runTimer.Stop();
            files.Script_IsStop();
            Close_Device();
            base.OnFormClosed(e);
        }
        #endregion

        #region ------------------ journal ------------------
        internal void JournalWrite(string texte_) => journal.Write(texte_);

        private void JournalNotify(int whattodo_, string complement_, ref string data_)
        {
            // Only the three success codes count as a successful save; any other code is reported
            // as a failure.
            bool ok = whattodo_ == CTE_JOURNAL.__JNL_sfCO_OK__ || whattodo_ == CTE_JOURNAL.__JNL_sfDI_OK__ || whattodo_ == CTE_JOURNAL.__JNL_sfAU_OK__;
            // The saved file's path is published to scripts through the JNL_SAVE_FILE variable.
            if (ok) variables.Set_Value(CTE_Variable.__v_JNL_SAVE_FILE__, complement_);
            string texte = (ok ? "Journal sauvegardé : " : "Échec de la sauvegarde du journal : ") + complement_;
            // Pendant une sauvegarde automatique le journal est plein : le message attend qu'il
            // soit vidé.
            if (whattodo_ < CTE_JOURNAL.__JNL_sfAU_OK__) journal.Write(texte);
            else if (IsHandleCreated) BeginInvoke(new Action(() => journal.Write(texte)));
        }

        private void JournalSaveAs()
        {
            using (var dlg = new SaveFileDialog { Filter = "Journal|*.txt|Tous les fichiers|*.*", FileName = journal.Name })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                journal.Name = dlg.FileName;
            }
            // Writes the journal under the name just chosen in the dialog.
            journal.Save(32);
        }

        private void JournalLimit()
        {
            // The journal refuses a new limit unless it is empty.
            if (!journal.IsChangeLimit_OK)
            {
                journal.Write("La limite ne change que sur un journal vide.");
                return;
            }
            string valeur = journal.Limit;
            // The value is edited in place; it is applied only if the user confirms, and it is
            // handed over as raw text.
            if (new MiShell_InputForm().Ask("Nombre de lignes du journal (100 à 8000) :", ref valeur)) journal.Limit = valeur;
        }
        #endregion

        #region ------------------ fichiers script ------------------
        /// <summary>
        /// Works because SetScript stores the text read back from the box, so a freshly loaded
        /// script compares equal.
        /// </summary>
        private bool IsModified => rtbScript.Text != SavedText;

        private void SetScript(string texte_, string fullname_)
        {
            Loading = true;
            // Line ends are reduced to "\n", the form the rich text box keeps, so later
            // comparisons with SavedText are not thrown off by "\r\n".
            rtbScript.Text = texte_.Replace("\r\n", "\n");
            colorize.Run();
            marges.NewFile();
            rtbScript.SelectionStart = 0;
            Loading = false;
            ScriptFullName = fullname_;
            SavedText = rtbScript.Text;
            // Compiled actions no longer match the new lines, so ColumnNotify falls back to the
            // decoder until the next compile.
            EditorCompiled = false;
            variables.Set_Value(CTE_Variable.__v_SCRIPTPATH__, fullname_);
            Text = "MiShell - " + (string.IsNullOrEmpty(fullname_) ? "(nouveau)" : Path.GetFileName(fullname_));
        }

        /// <summary>
        /// Charge un script en texte simple ; un fichier RTF est converti, après confirmation, en
        /// un fichier .MiShell placé à côté.
        /// </summary>
        internal bool LoadScript(string fullname_)
        {
            // On a read failure the error is logged and the editor is left untouched.
            string texte;
            try { texte = File.ReadAllText(fullname_); }
            catch (Exception ex)
            {
                journal.Write($"Lecture impossible : {fullname_} ({ex.Message})");
                return false;
            }
            // Detected only by the "{\rtf" prefix; if the user declines, nothing is written and
            // false is returned.
            if (texte.StartsWith(@"{\rtf"))
            {
                if (!confirm.Ask(CTE_MISHELL.__RTF_FILE__)) return false;
                using (var rtf = new RichTextBox())
                {
                    rtf.Rtf = texte;
                    texte = string.Join("\r\n", rtf.Lines);
                }
                // For example "test.rtf" becomes "test.MiShell"; an existing file of that name is
                // overwritten.
                fullname_ = Path.ChangeExtension(fullname_, ".MiShell");
                File.WriteAllText(fullname_, texte);
                journal.Write("Script RTF converti : " + fullname_);
            }
            SetScript(texte, fullname_);
            return true;
        }

        private bool SaveScript(string fullname_)
        {
            // Lines are joined with "\r\n", so files carry Windows line ends while the editor
            // holds "\n".
            try { File.WriteAllText(fullname_, string.Join("\r\n", rtbScript.Lines)); }
            catch (Exception ex)
            {
                journal.Write($"Sauvegarde impossible : {fullname_} ({ex.Message})");
                return false;
            }
            // Re-entering SetScript refreshes the saved copy, the title and SCRIPTPATH, and clears
            // the compiled flag.
            SetScript(rtbScript.Text, fullname_);
            return true;
        }

        private void NewScript()
        {
            // When the script has unsaved changes and the user declines, nothing happens.
            if (IsModified && !confirm.Ask(CTE_MISHELL.__SCRIPT_NOTSAVE__)) return;
            SetScript(string.Empty, string.Empty);
        }

        private void OpenScript()
        {
            if (IsModified && !confirm.Ask(CTE_MISHELL.__SCRIPT_NOTSAVE__)) return;
            using (var dlg = new OpenFileDialog { Filter = __SCRIPT_FILTER__ })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK) LoadScript(dlg.FileName);
            }
        }

        private void SaveScriptAs()
        {
            using (var dlg = new SaveFileDialog { Filter = __SCRIPT_FILTER__, DefaultExt = "MiShell", FileName = ScriptFullName })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK) SaveScript(dlg.FileName);
            }
        }
        #endregion

        #region ------------------ éditeur, couleurs et marge ------------------
        private bool ColumnNotify(int whattodo_, int complement, string texte_)
        {
            switch (whattodo_)
            {
                case MiShell_Marges.Constante.__GET_INFOLIGNE__:
                case MiShell_Marges.Constante.__IS_UTILE_ACTION__:
                    // Out-of-range line indexes answer false.
                    if (complement < 0 || complement >= rtbScript.Lines.Length) return false;
                    // After a compile, lines that have a compiled action use its verdict; other
                    // lines are analysed as raw text by the decoder.
                    if (EditorCompiled && complement < actions.Count) return actions[complement, ""].IsActionUtile;
                    return decoder.Analyse(rtbScript.Lines[complement]);
                // Debug text from the margin goes to the journal and is acknowledged with true;
                // unknown codes return false.
                case MiShell_Marges.Constante.__DEBUG_FROM_MARGE__:
                    journal.Write(texte_);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Recolore la ligne en cours de frappe, sans déplacer le curseur.
        /// </summary>
        private void RtbScript_TextChanged(object sender, EventArgs e)
        {
            if (Loading) return;
            Loading = true;
            // Coloring moves the selection, so caret and selection are saved and restored around
            // it.
            int start = rtbScript.SelectionStart, length = rtbScript.SelectionLength;
            // Coloring starts at the first character of the caret's line, not at the caret itself.
            colorize.Run(rtbScript.GetFirstCharIndexFromLine(rtbScript.GetLineFromCharIndex(start)));
            rtbScript.Select(start, length);
            Loading = false;
            // Runs after Loading is cleared, so the margin rescans the edited text.
            marges.ReScan();
        }

        private void RtbScript_VScroll(object sender, EventArgs e)
        {
            // The character under point (1,1) lies on the top visible line; the margin scrolls to
            // that line number.
            marges.Scroll(rtbScript.GetLineFromCharIndex(rtbScript.GetCharIndexFromPosition(new Point(1, 1))));
        }

        internal void SetPalette(string palette_)
        {
            string retour = string.Empty;
            // On failure the palette reports the reason through retour, and it is logged.
            if (!colorize.Palette_Setting(palette_, ref retour)) journal.Write(retour);
        }
        #endregion

        #region ------------------ fenêtre ------------------
        private void UpdateControls()
        {
            // Run is enabled only while idle; Pause and Stop only while running.
            tbRun.Enabled = mRun.Enabled = !Running;
            tbPause.Enabled = mPause.Enabled = Running;
            tbStop.Enabled = mStop.Enabled = Running;
            tbPause.Text = mPause.Text = Paused ? "Continuer" : "Pause";
        }

        private void FillLabelList()
        {
            lvLabels.BeginUpdate();
            lvLabels.Items.Clear();
            for (int i = 0; i < labels.Count; i++)
            {
                string[] row = labels.Row(i, false);
                // Rows the label table returns as null are skipped.
                if (row != null) lvLabels.Items.Add(new ListViewItem(row));
            }
            lvLabels.EndUpdate();
        }

        private void TbInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;
            // Stops the Enter key from reaching the text box; the whole line is executed and the
            // box is not cleared here.
            e.SuppressKeyPress = true;
            RunInputLine(tbInput.Text);
        }

        private void About() =>
            new MiShell2022_About("MiShell", Version, "Shell de test de cartes électroniques par liaison série.\r\n" + MiComm_2022.Identity);

        private ToolStripMenuItem Item(string texte_, Action action_, string touche_ = null)
        {
            // The shortcut is display text only; the keys themselves are mapped by Mi_FnKeys.
            var item = new ToolStripMenuItem(texte_) { ShortcutKeyDisplayString = touche_ };
            item.Click += (s, e) => action_();
            return item;
        }

        private ToolStripMenuItem Check(string texte_, bool etat_, Action<bool> action_)
        {
            // The initial state is set before the handler is attached, so building the menu does
            // not call the action.
            var item = new ToolStripMenuItem(texte_) { CheckOnClick = true, Checked = etat_ };
            item.CheckedChanged += (s, e) => action_(item.Checked);
            return item;
        }

        private ToolStripMenuItem Choice(string texte_, params ToolStripMenuItem[] items_)
        {
            var menu = new ToolStripMenuItem(texte_);
            foreach (var item in items_)
            {
                // Makes the submenu behave like radio buttons: the clicked item is checked and
                // every sibling is unchecked.
                item.Click += (s, e) =>
                {
                    foreach (ToolStripMenuItem autre in menu.DropDownItems) autre.Checked = autre == item;
                };
            }
            menu.DropDownItems.AddRange(items_);
            // The first item starts checked without its action being run.
            items_[0].Checked = true;
            return menu;
        }
        #endregion

        #region ------------------ InitializeComponent ------------------
        private MenuStrip menuStrip;
        private ToolStrip toolStrip;
        private ToolStripButton tbRun, tbPause, tbStop;
        private ToolStripComboBox cbPort;
        private ToolStripLabel lbIndicateur;
        private ToolStripMenuItem mRun, mPause, mStop;
        private SplitContainer splitMain;
        private SplitContainer splitEditor;
        private RichTextBox rtbScript;
        private ListView lvLabels;
        private TextBox tbInput;
        private TextBox tbJournal;
        private ProgressBar pgbJournal;
        /// <summary>
        /// Each tick calls Step, at a 1 ms interval.
        /// </summary>
        private Timer runTimer;
        /// <summary>
        /// Refreshes the statistics every 500 ms.
        /// </summary>
        private Timer statTimer;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Controls are added with splitMain first and menuStrip last, so docking puts the menu at
        /// the top, the toolbar under it, and lets splitMain fill the rest. The upper pane holds
        /// the editor with the label list docked right. The lower pane has the input line on top,
        /// the journal filling the middle and a thin progress bar at the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            menuStrip = new MenuStrip();
            toolStrip = new ToolStrip();
            splitMain = new SplitContainer();
            splitEditor = new SplitContainer();
            rtbScript = new RichTextBox();
            lvLabels = new ListView();
            tbInput = new TextBox();
            tbJournal = new TextBox();
            pgbJournal = new ProgressBar();
            runTimer = new Timer(components);
            statTimer = new Timer(components);
            SuspendLayout();
            //
            // menuStrip
            //
            mRun = Item("Exécuter", RunScript, "F5");
            mPause = Item("Pause", PauseOrContinue, "F6");
            mStop = Item("Arrêter", () => StopRun("arrêt demandé"), "F7");
            var mFile = new ToolStripMenuItem("Fichier");
            mFile.DropDownItems.AddRange(new ToolStripItem[] {
                Item("Nouveau", NewScript), Item("Ouvrir...", OpenScript), Item("Enregistrer", () => { if (string.IsNullOrEmpty(ScriptFullName)) SaveScriptAs(); else SaveScript(ScriptFullName); }),
                Item("Enregistrer sous...", SaveScriptAs), new ToolStripSeparator(), Item("Quitter", Close) });
            var mScript = new ToolStripMenuItem("Script");
            mScript.DropDownItems.AddRange(new ToolStripItem[] { Item("Compiler", CompileOnly, "F8"), mRun, mPause, mStop });
            var mView = new ToolStripMenuItem("Affichage");
            mView.DropDownItems.AddRange(new ToolStripItem[] {
                Choice("Marge", Item("Tout", () => marges.Set_Marge(MiShell_Marges.Constante.__MiMa__All__)),
                    Item("Numéros", () => marges.Set_Marge(MiShell_Marges.Constante.__MiMa__Number__)),
                    Item("Marque", () => marges.Set_Marge(MiShell_Marges.Constante.__MiMa__Mark__)),
                    Item("Aucune", () => marges.Set_Marge(MiShell_Marges.Constante.__MiMa__None__))),
                Choice("Palette", Item("Défaut", () => SetPalette("default")), Item("Noir et blanc", () => SetPalette("b_w")),
                    Item("Blanc et noir", () => SetPalette("w_b")), Item("Impression", () => SetPalette("prn")), Item("Utilisateur", () => SetPalette("usr"))),
                Choice("Écho des commandes", Item("Tout", () => EchoMode = CTE_ModeEcho.__EchoIs_ON__), Item("Réponses", () => EchoMode = CTE_ModeEcho.__EchoIs_REP__),
                    Item("Erreurs", () => EchoMode = CTE_ModeEcho.__EchoIs_ERR__), Item("Aucun", () => EchoMode = CTE_ModeEcho.__EchoIs_OFF__)),
                new ToolStripSeparator(), Item("Vue ASCII", ShowAsciiView), Item("Statistiques", ShowStatistics) });
            var mJournal = new ToolStripMenuItem("Journal");
            mJournal.DropDownItems.AddRange(new ToolStripItem[] {
                Item("Effacer", () => journal.Effacement()), Item("Enregistrer", () => journal.Save(16)), Item("Enregistrer sous...", JournalSaveAs),
                new ToolStripSeparator(), Check("Sauvegarde automatique", false, v => journal.AutoSave = v), Check("Fichiers multiples", false, v => journal.MultiFile = v),
                Check("Horodatage", true, v => journal.TimeInJournal = v), Item("Limite...", JournalLimit) });
            var mHelp = new ToolStripMenuItem("?");
            mHelp.DropDownItems.Add(Item("À propos", About));
            menuStrip.Items.AddRange(new ToolStripItem[] { mFile, mScript, mView, mJournal, mHelp });
            //
            // toolStrip
            //
            tbRun = new ToolStripButton("Exécuter");
            tbRun.Click += (s, e) => RunScript();
            tbPause = new ToolStripButton("Pause");
            tbPause.Click += (s, e) => PauseOrContinue();
            tbStop = new ToolStripButton("Arrêter");
            tbStop.Click += (s, e) => StopRun("arrêt demandé");
            cbPort = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
            lbIndicateur = new ToolStripLabel();
            toolStrip.Items.AddRange(new ToolStripItem[] { tbRun, tbPause, tbStop, new ToolStripSeparator(), new ToolStripLabel("Port :"), cbPort, lbIndicateur });
            //
            // splitMain : éditeur en haut, saisie et journal en bas
            //
            splitMain.Dock = DockStyle.Fill;
            splitMain.Orientation = Orientation.Horizontal;
            splitMain.Panel1.Controls.Add(splitEditor);
            splitMain.Panel1.Controls.Add(lvLabels);
            splitMain.Panel2.Controls.Add(tbJournal);
            splitMain.Panel2.Controls.Add(pgbJournal);
            splitMain.Panel2.Controls.Add(tbInput);
            splitMain.Size = new Size(1000, 680);
            splitMain.SplitterDistance = 400;
            //
            // splitEditor : Panel1 reçoit la marge (MiShell_Marges), Panel2 le script
            //
            splitEditor.Dock = DockStyle.Fill;
            splitEditor.FixedPanel = FixedPanel.Panel1;
            splitEditor.IsSplitterFixed = true;
            splitEditor.Panel1.BackColor = Color.Black;
            splitEditor.Panel2.Controls.Add(rtbScript);
            rtbScript.Dock = DockStyle.Fill;
            rtbScript.Font = new Font("Consolas", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rtbScript.WordWrap = false;
            rtbScript.AcceptsTab = true;
            rtbScript.DetectUrls = false;
            rtbScript.TextChanged += RtbScript_TextChanged;
            rtbScript.VScroll += RtbScript_VScroll;
            //
            // lvLabels
            //
            lvLabels.Dock = DockStyle.Right;
            lvLabels.Width = 330;
            lvLabels.View = View.Details;
            lvLabels.FullRowSelect = true;
            lvLabels.Columns.Add("Label", 110);
            lvLabels.Columns.Add("Ligne", 50);
            lvLabels.Columns.Add("Références", 90);
            lvLabels.Columns.Add("Doublons", 80);
            //
            // tbInput, tbJournal, pgbJournal
            //
            tbInput.Dock = DockStyle.Top;
            tbInput.Font = new Font("Consolas", 11.25F);
            tbInput.KeyDown += TbInput_KeyDown;
            tbJournal.Dock = DockStyle.Fill;
            tbJournal.Multiline = true;
            tbJournal.ReadOnly = true;
            tbJournal.ScrollBars = ScrollBars.Vertical;
            tbJournal.Font = new Font("Consolas", 10F);
            tbJournal.BackColor = Color.White;
            pgbJournal.Dock = DockStyle.Bottom;
            pgbJournal.Height = 8;
            //
            // timers
            //
            runTimer.Interval = 1;
            runTimer.Tick += (s, e) => Step();
            statTimer.Interval = 500;
            statTimer.Tick += (s, e) => RefreshStatistics();
            //
            // MiShell
            //
            ClientSize = new Size(1000, 730);
            Controls.Add(splitMain);
            Controls.Add(toolStrip);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            Name = "MiShell";
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
            PerformLayout();
        }

        protected override void Dispose(bool disposing)
        {
            // Both timers were created in components, so disposing it disposes them as well.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }
        #endregion
    }
}
