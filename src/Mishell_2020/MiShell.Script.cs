/*
 * Compiles script lines into MiShell_StructureAction entries and runs them one step per timer
 * tick. Compile clears the actions, labels, affectation entries and Textes, then makes one action
 * per line with up to three integer parameters: text indexes, label indexes, affectation entries
 * or constants. A line that fails to compile becomes $stop carrying its error text, and a label
 * that is referenced but never defined turns its referencing lines into $stop as well. Step runs
 * one action through Execute, which may redirect the next index; $call and $return use retours.
 * $include pushes the current script onto scripts and compiles the included file, and EndOfScript
 * pops it and recompiles the caller. Because of this, every stored index refers only to the script
 * compiled last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using DaldeTia.Mishell_Constantes;
using Directive = DaldeTia.MiShell_2020.MiShell_Directives._Directive_;

namespace DaldeTia.MiShell_2020
{
    /// <summary>
    /// Le compilateur (une ligne du script = un élément de MiShell_StructureAction) et
    /// l'exécution, un pas par tic du minuteur.
    /// </summary>
    public partial class MiShell
    {
        /// <summary>
        /// These markers record where the compiled lines came from; they are compared with
        /// CompiledScript and with the entries popped from scripts. __NO_LABEL__ is what
        /// ExtractParam reports for an $include without a label.
        /// </summary>
        private const string __EDITOR__ = "";
        private const string __INPUTZONE__ = "<";
        private const string __NO_LABEL__ = "~@#1";

        /// <summary>
        /// Textes des actions : les paramètres d'une action y renvoient par leur index.
        /// </summary>
        private readonly List<string> Textes = new List<string>();
        /// <summary>
        /// Counts compile errors, including unresolved labels; Compile succeeds only when it stays
        /// at zero.
        /// </summary>
        private int NbErreurs;
        /// <summary>
        /// Label index set by $startfrom, or -1 to start at the first line.
        /// </summary>
        private int StartLabel;
        /// <summary>
        /// The source kind passed to Compile; only the editor kind shows the active line and stops
        /// at breakpoints.
        /// </summary>
        private int CompiledFrom = -1;
        private string CompiledScript = __EDITOR__;
        /// <summary>
        /// Kept so EndOfScript can recompile the input-zone line when an $include returns to it.
        /// </summary>
        private string InputLine = string.Empty;
        /// <summary>
        /// The label list is refilled only after an editor compilation.
        /// </summary>
        private bool EditorCompiled;

        /// <summary>
        /// Le fichier du script compilé : celui d'un $include, sinon celui de l'éditeur.
        /// </summary>
        private string CompiledScriptPath => CompiledScript == __EDITOR__ || CompiledScript == __INPUTZONE__ ? ScriptFullName : CompiledScript;

        internal bool Running { get; private set; }
        internal bool Paused { get; private set; }
        private bool StopOnError;
        private bool PrintXEtat;
        private bool SkipBreakPoint;
        private int DelayAll;
        /// <summary>
        /// Index into actions of the next step to run.
        /// </summary>
        private int PC;
        /// <summary>
        /// Incremented by each StartRun, so Step can tell that a new run began during Execute.
        /// </summary>
        private int RunCount;
        /// <summary>
        /// Step does nothing until this time; $delay and DelayAll push it forward.
        /// </summary>
        private DateTime WaitUntil;

        #region ------------------ compilation ------------------
        /// <summary>
        /// Returns the text's index, which is what the action parameters store.
        /// </summary>
        private int AddTexte(string texte_)
        {
            Textes.Add(texte_);
            return Textes.Count - 1;
        }

        /// <summary>
        /// Compile des lignes ; une ligne en erreur est signalée au journal et remplacée par $stop.
        /// Vrai s'il n'y a pas d'erreur.
        /// </summary>
        private bool Compile(string[] lignes_, int from_, string script_)
        {
            // Everything indexed by action parameters is rebuilt, so earlier parameters become
            // meaningless.
            actions.Reset();
            labels.Clear();
            affectation.Clear();
            Textes.Clear();
            NbErreurs = 0;
            StartLabel = -1;
            CompiledFrom = from_;
            CompiledScript = script_;
            EditorCompiled = from_ == CTE_MISHELL.__COMPIL_FROM_SCRIPT__;
            string chemin = CompiledScriptPath;

            for (int i = 0; i < lignes_.Length; i++)
            {
                // -1 marks an unused parameter.
                int p1 = -1, p2 = -1, p3 = -1;
                Directive d = Directive._inutile_;
                string erreur = null;
                // A line with nothing to compile still becomes a _inutile_ action, so action i
                // always matches line i + 1, which is what Jump relies on.
                if (decoder.Analyse(lignes_[i]))
                {
                    string ligne = decoder.DecoderLigne;
                    d = decoder.DecodageLigne(ligne);
                    erreur = CompileLigne(ref d, ligne, i + 1, chemin, ref p1, ref p2, ref p3);
                }
                if (erreur != null)
                {
                    // The error text goes into $stop's Parametre_1, so a run that reaches the line
                    // stops with this message.
                    p1 = CompileErreur(i + 1, erreur);
                    d = Directive._stop_;
                }
                // Stores the line as the user sees it, from 1.
                actions.Add(i + 1, d, p1, p2, p3);
            }

            // Chaque label référencé doit être défini, dans le script.
            for (int k = 0; k < labels.Count; k++)
            {
                // 0 means the label was never defined; any other value outside 1 to the line count
                // comes from a relative jump beyond the script.
                int defligne = labels.FindDefineLigne(k);
                if (defligne >= 1 && defligne <= lignes_.Length) continue;
                // row[0] holds the name and row[2] the referencing lines joined by '_': "_3_7"
                // turns actions 2 and 6 into $stop.
                string[] row = labels.Row(k, true);
                string raison = defligne == 0 ? "label non défini : " + row[0] : "saut hors du script : ligne " + defligne;
                foreach (string r in row[2].Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int n = int.Parse(r);
                    var e = actions[n - 1, ""];
                    e.WhatTodo = Directive._stop_;
                    e.Parametre_1 = CompileErreur(n, raison);
                }
            }
            // Only the editor's labels are listed in the window.
            if (EditorCompiled) FillLabelList();
            return NbErreurs == 0;
        }

        /// <summary>
        /// Counts and logs the error, and returns the text index for the $stop that replaces the
        /// line.
        /// </summary>
        private int CompileErreur(int ligne_, string raison_)
        {
            NbErreurs++;
            string texte = $"Erreur ligne {ligne_} : {raison_}";
            journal.Write(texte);
            return AddTexte(texte);
        }

        /// <summary>
        /// Enregistre une référence au label de la ligne, nom ou saut relatif +n / -n.
        /// </summary>
        private string Reference(string nom_, int ligne_, ref int index_)
        {
            string nom = string.Empty;
            if (!labels.ScanForLabel(nom_, ref nom)) return "label incorrect : " + nom_;
            index_ = labels.Update(nom, 0, ligne_);
            return null;
        }

        private string Definition(string nom_, int ligne_)
        {
            string nom = string.Empty;
            if (!labels.ScanForLabel(nom_.Trim().TrimEnd(':'), ref nom)) return "label incorrect : " + nom_;
            // Update returns a negative value when the label already has a definition line.
            return labels.Update(nom, ligne_, 0) < 0 ? "label déjà défini : " + nom : null;
        }

        /// <summary>
        /// Prend les paramètres d'une directive ; rend le texte de l'erreur, ou null.
        /// </summary>
        private string CompileLigne(ref Directive d_, string ligne_, int n_, string chemin_, ref int p1, ref int p2, ref int p3)
        {
            string texte = ligne_;
            bool isvar = false;
            switch (d_)
            {
                case Directive._label2021_:
                    // The newer label form requires a name; the older form below does not check
                    // for one.
                    if (!MiShell_Decoder.SkipDirective(ref texte, d_)) return "nom de label absent";
                    return Definition(texte, n_);
                case Directive._label_:
                    MiShell_Decoder.SkipDirective(ref texte, d_);
                    return Definition(texte, n_);
                case Directive._goto_:
                case Directive._call_:
                case Directive._ifnotcount_:
                case Directive._djnz_:
                    if (!MiShell_Decoder.SkipDirective(ref texte, d_)) return "label absent";
                    return Reference(texte, n_, ref p1);
                case Directive._startfrom_:
                    MiShell_Decoder.SkipDirective(ref texte, d_);
                    // $startfrom without a label keeps StartLabel at -1, so the run starts at the
                    // first line.
                    if (texte.Length == 0) return null;
                    return Reference(texte, n_, ref StartLabel);
                case Directive._ifrepis_:
                case Directive._ifrepisnot_:
                    // The text runs from the first to the last double quote; c <= o covers no
                    // quote at all and a single quote.
                    int o = texte.IndexOf('"'), c = texte.LastIndexOf('"');
                    if (c <= o) return "texte entre guillemets absent";
                    p2 = AddTexte(texte.Substring(o + 1, c - o - 1));
                    // The label follows the quoted text and is required.
                    if (!MiShell_Decoder.SkipDirective(ref texte, d_) || texte.Length == 0) return "label absent";
                    return Reference(texte, n_, ref p1);
                case Directive._if_:
                    // The form is "$if comparison $then label" with an optional "$else label"; 7
                    // is the length of " $then " and of " $else ".
                    int then = texte.IndexOf(" $then ", StringComparison.OrdinalIgnoreCase);
                    if (then == -1) return "$if sans $then";
                    string suite = texte.Substring(then + 7).Trim();
                    int sinon = suite.IndexOf(" $else ", StringComparison.OrdinalIgnoreCase);
                    // Parametre_2 gets the $then label and Parametre_3 the $else label; the
                    // comparison is compiled only if both labels are valid.
                    string erreur = Reference(sinon == -1 ? suite : suite.Substring(0, sinon), n_, ref p2);
                    if (erreur == null && sinon != -1) erreur = Reference(suite.Substring(sinon + 7), n_, ref p3);
                    // The comparison is the text between the first four characters and " $then ",
                    // and its entry goes into Parametre_1.
                    return erreur ?? CompileExpression(texte.Substring(4, then - 4), CTE_Global.WORD_COMPAR, n_, ref p1);
                case Directive._if_instruction_:
                    // The last word is the label; the comparison runs from the second character up
                    // to the space before that word.
                    int dernier = texte.TrimEnd().LastIndexOf(' ');
                    if (dernier == -1) return "comparaison ou label absent";
                    return Reference(texte.Substring(dernier + 1), n_, ref p2)
                        ?? CompileExpression(texte.Substring(1, dernier - 1), CTE_Global.WORD_COMPAR, n_, ref p1);
                case Directive._variable_:
                    return CompileExpression(texte, CTE_Global.WORD_AFFECT, n_, ref p1);
                case Directive._stop_:
                    MiShell_Decoder.SkipDirective(ref texte, d_);
                    // -1 means $stop has no text and stops with its default message.
                    p1 = texte.Length == 0 ? -1 : AddTexte(texte);
                    return null;
                case Directive._delay_:
                case Directive._delayALL:
                case Directive._exit_:
                    if (!decoder.ExtractParamOrVariable(texte, d_, ref p1, ref isvar, n_)) return "valeur incorrecte ou hors limites";
                    // Parametre_2 tells Valeur whether Parametre_1 is a constant or a variable
                    // index.
                    p2 = isvar ? CTE_MISHELL.__ARGUMENT_IS_VARIABLE__ : CTE_MISHELL.__ARGUMENT_IS_INTEGER__;
                    return null;
                case Directive._count_:
                    bool pasentier = false;
                    if (!decoder.ExtractParamOrVariable(texte, d_, ref p1, ref isvar, n_)) return "variable incorrecte";
                    // Unless the argument is a variable, an integer is required.
                    if (!isvar && (!MiShell_Decoder.ExtractParam_Optionel(texte, ref p1, ref pasentier) || pasentier)) return "nombre attendu";
                    p2 = isvar ? CTE_MISHELL.__ARGUMENT_IS_VARIABLE__ : CTE_MISHELL.__ARGUMENT_IS_INTEGER__;
                    return null;
                case Directive._journal_:
                    texte = MiShell_Decoder.ExtractParam(texte, d_);
                    // Backslash codes are expanded here for $journal; $message and $input expand
                    // them at run time.
                    MiShell_Decoder.Expanse_AntiSlashCode(ref texte);
                    p1 = AddTexte(texte);
                    return null;
                case Directive._journalNOCR_:
                case Directive.__journalNOCR__:
                case Directive._send_:
                case Directive._set_:
                case Directive._writefile_:
                case Directive._writelnfile_:
                    texte = MiShell_Decoder.ExtractParam(texte, d_);
                    // The text after the directive is kept only when it starts with a space, and
                    // that space is removed; otherwise the stored text is empty.
                    p1 = AddTexte(texte.StartsWith(" ") ? texte.Substring(1) : "");
                    return null;
                case Directive._commande:
                    // A bare word ending in ':' that is a valid label name becomes a label
                    // definition, and d_ is changed so the action is recorded as a label.
                    if (texte.EndsWith(":") && labels.ScanForLabel(texte.TrimEnd(':'), ref texte))
                    {
                        d_ = Directive._label_;
                        return Definition(texte, n_);
                    }
                    // Anything else is a command line sent to the device as written.
                    p1 = AddTexte(texte);
                    return null;
                case Directive._message_:
                case Directive._input_:
                    string message = string.Empty, saisie = string.Empty;
                    MiShell_Decoder.ExtractParam_FromMessageOrInput(texte, d_, ref message, ref saisie);
                    p1 = AddTexte(message);
                    // $message keeps a second text for the dialog; $input keeps a target variable
                    // only when the name starts with "@".
                    if (d_ == Directive._message_) p2 = AddTexte(saisie);
                    else if (saisie.StartsWith("@"))
                    {
                        // The end marker is appended because TryInstallVariable scans the name as
                        // script text; without a target Parametre_2 stays -1.
                        saisie += CTE_MISHELL.__FdL__;
                        if (!variables.TryInstallVariable(ref saisie, ref p2, n_, false)) return VariableErreur(p2);
                    }
                    return null;
                case Directive._openfile_:
                    string fichier = string.Empty;
                    if (!files.Compile_Open(texte, ref fichier, ref p2)) return files.Detail_Erreur;
                    p1 = AddTexte(fichier);
                    return null;
                case Directive._include_:
                    string inclus = string.Empty, label = string.Empty;
                    bool confirmation = true;
                    MiShell_Decoder.SkipDirective(ref texte, d_);
                    // On failure ExtractParam puts the error text into label.
                    if (!MiShell_Decoder.ExtractParam(texte, ref inclus, ref label, ref confirmation)) return label;
                    MiShell_Decoder.Check_FileName(ref inclus, chemin_);
                    p1 = AddTexte(inclus);
                    // Parametre_3 is 1 when the include must be confirmed at run time.
                    p2 = label == __NO_LABEL__ ? -1 : AddTexte(label);
                    p3 = confirmation ? 1 : 0;
                    return null;
                case Directive._run_:
                    p1 = AddTexte(MiShell_Decoder.ExtractParam(texte, d_, chemin_));
                    return null;
                case Directive._load_:
                    MiShell_Decoder.SkipDirective(ref texte, d_);
                    MiShell_Decoder.NormalizeData(ref texte);
                    MiShell_Decoder.Check_FileName(ref texte, chemin_);
                    p1 = AddTexte(texte);
                    return null;
                case Directive._runprog_:
                    string programme = string.Empty, argument = string.Empty, option = string.Empty;
                    MiShell_Decoder.SkipDirective(ref texte, d_);
                    if (!MiShell_Decoder.ExtractParam(texte, ref programme, ref argument, ref option)) return argument;
                    p1 = AddTexte(programme);
                    p2 = AddTexte(argument);
                    // 1 means "nowait": the step does not wait for the program to finish.
                    p3 = option == "nowait" ? 1 : 0;
                    return null;
                case Directive._download_:
                    string nom = string.Empty, options = string.Empty;
                    MiShell_Decoder.SkipDirective(ref texte, d_);
                    // Returns the download mode, or one of the failure codes tested below.
                    p1 = MiShell_Decoder.Extract_DownLoadParam(texte, ref nom, ref options);
                    if (p1 == CTE_MISHELL.__DWLD_FILEFAILED__) return "$download : nom de fichier absent";
                    if (p1 == CTE_MISHELL.__DWLD_NOEXT__) return "$download : extension absente";
                    if (p1 == CTE_MISHELL.__DWLD_OPTFAILED__) return "$download : option inconnue";
                    p2 = AddTexte(nom);
                    p3 = AddTexte(options);
                    return null;
                case Directive._dmac:
                case Directive._mac23:
                case Directive._mac34:
                    // The driver name is the directive text without '/' or spaces, upper-cased;
                    // Execute checks whether com accepts it.
                    p1 = AddTexte(texte.Trim('/', ' ').ToUpper());
                    return null;
                case Directive._baudrate:
                case Directive._timeout:
                    // A negative result means the value was not accepted.
                    p1 = MiShell_Decoder.Get_DataAsMacroDRVMI(texte, -1);
                    return p1 < 0 ? "valeur incorrecte" : null;
                case Directive._clearjournal_:
                case Directive._savejournal_:
                case Directive._stoponerror_:
                case Directive._continueonerror_:
                case Directive._end_:
                case Directive._diffrep_:
                case Directive._allrep_:
                case Directive._pause_:
                case Directive._return_:
                case Directive._timeON_:
                case Directive._timeOFF_:
                case Directive._XetatON_:
                case Directive._XetatOFF_:
                case Directive._comsetting_:
                case Directive._closefile_:
                case Directive._nop_:
                case Directive._entete_:
                case Directive._start_:
                    // These directives take no parameters.
                    return null;
            }
            // Any directive without a case here is a compile error.
            return "directive inconnue";
        }
        #endregion

        #region ------------------ commandes de la fenêtre ------------------
        private string[] EditorLines => rtbScript.Lines;

        /// <summary>
        /// Ignored while running, because compiling would replace the actions being executed.
        /// </summary>
        internal void CompileOnly()
        {
            if (Running) return;
            Compile(EditorLines, CTE_MISHELL.__COMPIL_FROM_SCRIPT__, __EDITOR__);
            journal.Write($"Compilation : {NbErreurs} erreur(s)");
        }

        internal void RunScript()
        {
            if (Running) return;
            // User variables are cleared only for an editor run; input-zone lines keep them.
            variables.Delete_UserVar();
            bool ok = Compile(EditorLines, CTE_MISHELL.__COMPIL_FROM_SCRIPT__, __EDITOR__);
            // A script with no line that compiles to an action only raises a warning.
            if (!actions.Find_FirstUtile(0))
            {
                confirm.Ask(CTE_MISHELL.__WARNING_NO_SCRIPT__);
                return;
            }
            // The user may still run a script with errors; each faulty line is a $stop that
            // reports itself.
            if (!ok && !confirm.Ask(CTE_MISHELL.__ERR_COMPIL_ON_START__)) return;
            // $startfrom turns the label's definition line into an action index.
            StartRun(StartLabel == -1 ? 0 : labels.FindDefineLigne(StartLabel) - 1);
        }

        internal void RunInputLine(string ligne_)
        {
            if (Running) return;
            InputLine = ligne_;
            Compile(new[] { ligne_ }, CTE_MISHELL.__COMPIL_FROM_INPUTZONE__, __INPUTZONE__);
            // An input-zone line runs even if it failed to compile, and then stops with its error.
            StartRun(0);
        }

        private void StartRun(int index_)
        {
            files.Script_IsStart();
            retours.Reset();
            scripts.Reset();
            StopOnError = false;
            DelayAll = 0;
            SkipBreakPoint = false;
            WaitUntil = DateTime.MinValue;
            variables.Set_Value(CTE_Variable.__v_SCRIPTPATH__, ScriptFullName);
            // A negative start index is raised to 0.
            PC = Math.Max(0, index_);
            RunCount++;
            Running = true;
            Paused = false;
            UpdateControls();
            runTimer.Start();
        }

        internal void StopRun(string raison_ = null)
        {
            if (!Running) return;
            Running = false;
            Paused = false;
            runTimer.Stop();
            files.Script_IsStop();
            // -1 clears the active-line marker in the margin.
            marges.LigneActive = -1;
            scripts.Reset();
            if (raison_ != null) journal.Write("Fin du script : " + raison_);
            UpdateControls();
        }

        internal void PauseOrContinue()
        {
            if (!Running) return;
            Paused = !Paused;
            // When resuming, the breakpoint line that caused the pause runs instead of pausing
            // again.
            if (!Paused) SkipBreakPoint = true;
            UpdateControls();
        }
        #endregion

        #region ------------------ exécution ------------------
        private bool IsEditorRunning => CompiledFrom == CTE_MISHELL.__COMPIL_FROM_SCRIPT__;

        /// <summary>
        /// Un pas : l'action suivante, après les lignes sans action.
        /// </summary>
        private void Step()
        {
            // Returns at once while stopped, paused or waiting on a delay.
            if (!Running || Paused || DateTime.Now < WaitUntil) return;
            // Find moves PC past lines without an action; an index outside the list means this
            // script has ended.
            actions.Find(ref PC);
            if (PC < 0 || PC >= actions.Count)
            {
                EndOfScript();
                return;
            }
            var e = actions[PC, ""];
            if (IsEditorRunning)
            {
                // Breakpoints and the active-line marker apply only to the editor script; Visuel
                // counts from 1 and the margin from 0.
                marges.LigneActive = e.Visuel - 1;
                if (!SkipBreakPoint && marges.IsItBreakPoint(e.Visuel - 1))
                {
                    Paused = true;
                    UpdateControls();
                    journal.Write($"Point d'arrêt ligne {e.Visuel}");
                    return;
                }
            }
            SkipBreakPoint = false;
            // next defaults to the following action, and Execute may change it.
            int next = PC + 1, run = RunCount;
            bool ok;
            // An exception, such as Valeur meeting a non-integer variable, is logged and treated
            // as a failed step.
            try { ok = Execute(e, ref next); }
            catch (Exception ex)
            {
                journal.Write($"Erreur ligne {e.Visuel} : {ex.Message}");
                ok = false;
            }
            // Execute may have stopped the run or started a new one ($run calls RunScript); then
            // PC must not be overwritten.
            if (!Running || run != RunCount) return;
            // A failed step stops the run only after $stoponerror.
            if (!ok && StopOnError)
            {
                StopRun($"erreur ligne {e.Visuel} ($stoponerror)");
                return;
            }
            PC = next;
            // With DelayAll at 200, every step is followed by a 200 ms wait unless a longer $delay
            // wait is already set.
            if (DelayAll > 0 && WaitUntil < DateTime.Now) WaitUntil = DateTime.Now.AddMilliseconds(DelayAll);
        }

        /// <summary>
        /// Fin d'un script : retour au script appelant d'un $include, ou fin de l'exécution.
        /// </summary>
        private void EndOfScript()
        {
            // With an empty stack the run ends. Otherwise the caller is recompiled, because the
            // included script replaced all indexes, and execution resumes at the index saved by
            // Include.
            string appelant = string.Empty;
            int retour = 0;
            if (!scripts.Pop(ref appelant, ref retour))
            {
                StopRun("fin du script");
                return;
            }
            if (appelant == __EDITOR__) Compile(EditorLines, CTE_MISHELL.__COMPIL_FROM_SCRIPT__, __EDITOR__);
            else if (appelant == __INPUTZONE__) Compile(new[] { InputLine }, CTE_MISHELL.__COMPIL_FROM_INPUTZONE__, __INPUTZONE__);
            else Compile(File.ReadAllLines(appelant), CTE_MISHELL.__COMPIL_FROM_INTERNAL__, appelant);
            variables.Set_Value(CTE_Variable.__v_SCRIPTPATH__, CompiledScriptPath);
            PC = retour;
        }

        /// <summary>
        /// Returns false so callers can write "return Erreur(...)".
        /// </summary>
        private bool Erreur(MiShell_StructureAction.Element_Action e_, string raison_)
        {
            journal.Write($"Erreur ligne {e_.Visuel} : {raison_}");
            return false;
        }

        private void Jump(int label_, ref int next_) => next_ = labels.FindDefineLigne(label_) - 1;

        /// <summary>
        /// Any index out of range, including -1, gives an empty text.
        /// </summary>
        private string Texte(int index_) => index_ >= 0 && index_ < Textes.Count ? Textes[index_] : string.Empty;

        private string TexteSubstitue(int index_)
        {
            string texte = Texte(index_);
            Substitute(ref texte);
            return texte;
        }

        /// <summary>
        /// La valeur d'un argument numérique : la constante, ou la variable qu'il nomme.
        /// </summary>
        private int Valeur(MiShell_StructureAction.Element_Action e_)
        {
            // Throws when the named variable is not an integer; Step catches this and logs the
            // step as failed.
            if (e_.Parametre_2 != CTE_MISHELL.__ARGUMENT_IS_VARIABLE__) return e_.Parametre_1;
            object valeur = 0;
            if (variables.Read(e_.Parametre_1, ref valeur) != CTE_Variable.__t_integer__) throw new InvalidOperationException("la variable n'est pas un entier");
            return (int)valeur;
        }

        /// <summary>
        /// The loop counter lives in a script variable, so scripts can also read and set it.
        /// </summary>
        private int Count
        {
            get => variables.Get_Value(CTE_Variable.__v_COUNT__);
            set => variables.Set_Value(CTE_Variable.__v_COUNT__, value);
        }

        /// <summary>
        /// Returns false when the step failed; next receives the index of the next action to run.
        /// </summary>
        private bool Execute(MiShell_StructureAction.Element_Action e, ref int next)
        {
            int p1 = e.Parametre_1, p2 = e.Parametre_2, p3 = e.Parametre_3;
            switch (e.WhatTodo)
            {
                // ---- flux ----
                case Directive._goto_: Jump(p1, ref next); break;
                case Directive._call_:
                    // Saves the index after the $call, and __v_CALLRETURN__ gets the line of the
                    // call.
                    retours.Push(next);
                    variables.Set_Value(CTE_Variable.__v_CALLRETURN__, e.Visuel);
                    Jump(p1, ref next);
                    break;
                case Directive._return_:
                    if (retours.IsEmpty) return Erreur(e, "$return sans $call");
                    next = retours.Pop();
                    break;
                case Directive._count_: Count = Valeur(e); break;
                case Directive._ifnotcount_: if (Count == 0) Jump(p1, ref next); break;
                // The counter is decremented before the test: with a count of 3 the jump is taken
                // twice and the loop exits on the third pass.
                case Directive._djnz_:
                    Count = Count - 1;
                    if (Count != 0) Jump(p1, ref next);
                    break;
                case Directive._stop_:
                    StopRun(p1 == -1 ? "$stop" : Texte(p1));
                    break;
                // Moving past the last action makes the next Step call EndOfScript, which returns
                // to an including script if there is one.
                case Directive._end_: next = actions.Count; break;
                case Directive._exit_:
                    // The exit code is set before the form closes.
                    Environment.ExitCode = Valeur(e);
                    StopRun("$exit " + Environment.ExitCode);
                    Close();
                    break;
                case Directive._pause_:
                    Paused = true;
                    UpdateControls();
                    break;
                case Directive._delay_:
                case Directive._delayALL:
                    int delai = Valeur(e);
                    // Accepted range is 0 to __DELAY_MAX__ milliseconds.
                    if (delai < 0 || delai > CTE_MinMax.__DELAY_MAX__) return Erreur(e, "délai hors limites");
                    // $delayALL sets a pause after every later step; $delay waits once, starting
                    // now.
                    if (e.WhatTodo == Directive._delayALL) DelayAll = delai;
                    else WaitUntil = DateTime.Now.AddMilliseconds(delai);
                    break;
                case Directive._stoponerror_: StopOnError = true; break;
                case Directive._continueonerror_: StopOnError = false; break;
                case Directive._if_:
                case Directive._if_instruction_:
                    // A false result means the comparison or assignment could not be applied to
                    // these types.
                    if (!affectation.Apply(p1, out bool vrai)) return Erreur(e, "comparaison impossible (types incompatibles)");
                    // True jumps to the $then label; false jumps to the $else label if there is
                    // one, otherwise the run goes on with the next line.
                    if (vrai) Jump(p2, ref next);
                    else if (p3 != -1) Jump(p3, ref next);
                    break;
                case Directive._variable_:
                    if (!affectation.Apply(p1, out _)) return Erreur(e, "affectation impossible");
                    break;
                // ---- journal ----
                case Directive._journal_: journal.Write(TexteSubstitue(p1)); break;
                case Directive._journalNOCR_:
                case Directive.__journalNOCR__: journal.Write(TexteSubstitue(p1), false); break;
                case Directive._clearjournal_: journal.Effacement(); break;
                case Directive._savejournal_:
                    if (!journal.Save(16)) return false;
                    break;
                case Directive._timeON_: journal.TimeInJournal = true; break;
                case Directive._timeOFF_: journal.TimeInJournal = false; break;
                case Directive._diffrep_: journal.All_or_Diff = false; break;
                case Directive._allrep_: journal.All_or_Diff = true; break;
                case Directive._entete_: journal.Entete(CompiledScriptPath); break;
                case Directive._XetatON_: PrintXEtat = true; break;
                case Directive._XetatOFF_: PrintXEtat = false; break;
                // The step succeeds or fails with the setting.
                case Directive._set_: return Setting(TexteSubstitue(p1));
                // ---- dialogues, fichiers, scripts et programmes ----
                case Directive._message_:
                    string message = Texte(p1);
                    MiShell_Decoder.Expanse_AntiSlashCode(ref message, true);
                    Substitute(ref message);
                    // Cancelling stops the script, but the step still counts as successful.
                    if (!confirm.Ask(message, Texte(p2))) StopRun("$message annulé");
                    break;
                case Directive._input_: return Input(e);
                case Directive._openfile_: return OpenFile(e);
                case Directive._writefile_:
                case Directive._writelnfile_:
                    if (!files.RunTime_Write(TexteSubstitue(p1), e.WhatTodo == Directive._writelnfile_))
                    {
                        Erreur(e, files.Detail_Erreur);
                        StopRun("$writefile");
                    }
                    break;
                // Closes the script's file through the same call StopRun uses.
                case Directive._closefile_: files.Script_IsStop(); break;
                case Directive._include_: return Include(e, ref next);
                case Directive._run_:
                case Directive._load_:
                    string script = Texte(p1);
                    // A trailing " /nc" skips the unsaved-changes prompt.
                    bool sansconfirmation = script.EndsWith(" /nc");
                    if (sansconfirmation) script = script.Substring(0, script.Length - 4).Trim();
                    if (!File.Exists(script))
                    {
                        confirm.Ask(CTE_MISHELL.__SCRIPTFILE_NOTEXIST__, script);
                        return Erreur(e, "script inexistant : " + script);
                    }
                    if (!sansconfirmation && IsModified && !confirm.Ask(CTE_MISHELL.__SCRIPT_NOTSAVE__)) return false;
                    // The current run stops before loading; for $run no reason is logged, and
                    // RunScript then compiles the loaded editor text.
                    StopRun(e.WhatTodo == Directive._load_ ? "$load " + script : null);
                    if (LoadScript(script) && e.WhatTodo == Directive._run_) RunScript();
                    break;
                case Directive._runprog_:
                    // The program starts without the shell. With p3 = 0 the step blocks until it
                    // exits and its exit code goes to __v_RPEC__; with "nowait" it keeps running
                    // on its own.
                    using (var process = Process.Start(new ProcessStartInfo(Texte(p1), Texte(p2)) { UseShellExecute = false }))
                    {
                        if (p3 == 0)
                        {
                            process.WaitForExit();
                            variables.Set_Value(CTE_Variable.__v_RPEC__, process.ExitCode);
                        }
                    }
                    break;
                // ---- liaison série ----
                case Directive._commande:
                case Directive._send_: return SendCommande(TexteSubstitue(p1));
                case Directive._ifrepis_:
                case Directive._ifrepisnot_:
                    // The last response is trimmed and compared with the substituted text. With
                    // response "OK", text "OK" and $ifrepisnot, egal is true but the directive
                    // wants false, so there is no jump.
                    bool egal = (com.Reponse ?? string.Empty).Trim() == TexteSubstitue(p2);
                    if (egal == (e.WhatTodo == Directive._ifrepis_)) Jump(p1, ref next);
                    break;
                case Directive._dmac:
                case Directive._mac23:
                case Directive._mac34:
                    com.DriverMidi = Texte(p1);
                    // The value is written and read back; a different value means com refused it.
                    // $baudrate and $timeout are checked the same way.
                    return com.DriverMidi == Texte(p1) || Erreur(e, "driver refusé : " + Texte(p1));
                case Directive._baudrate:
                    com.BaudRate = p1.ToString();
                    return com.BaudRate == p1.ToString() || Erreur(e, "vitesse refusée (port ouvert ?) : " + p1);
                case Directive._timeout:
                    com.TimeOut = p1;
                    return com.TimeOut == p1 || Erreur(e, "timeout hors limites : " + p1);
                case Directive._download_: return DownLoad(e);
            }
            return true;
        }

        /// <summary>
        /// __v_INPUT_ is 1 after OK and 0 after Cancel; Cancel stops the script but the step still
        /// succeeds. The reply always goes to __v_INPUT_TEXT__, and also to the target variable if
        /// one was compiled.
        /// </summary>
        private bool Input(MiShell_StructureAction.Element_Action e_)
        {
            string texte = Texte(e_.Parametre_1), reponse = string.Empty;
            MiShell_Decoder.Expanse_AntiSlashCode(ref texte, true);
            Substitute(ref texte);
            bool ok = new MiShell_InputForm().Ask(texte, ref reponse);
            variables.Set_Value(CTE_Variable.__v_INPUT__, ok ? 1 : 0);
            if (!ok)
            {
                StopRun("$input annulé");
                return true;
            }
            variables.Set_Value(CTE_Variable.__v_INPUT_TEXT__, reponse);
            if (e_.Parametre_2 == -1) return true;
            // An integer target accepts only a reply that parses as an integer; any other target
            // receives the reply as text.
            bool entier = variables.Get_Type(e_.Parametre_2) == CTE_Variable.__t_integer__;
            if (entier && !int.TryParse(reponse, out int n)) return Erreur(e_, "nombre attendu : " + reponse);
            object valeur = entier ? (object)int.Parse(reponse) : reponse;
            // Write reports __t_error__ when the variable cannot take this type.
            return variables.Write(e_.Parametre_2, entier ? CTE_Variable.__t_integer__ : CTE_Variable.__t_string__, valeur) != CTE_Variable.__t_error__
                || Erreur(e_, "variable incompatible");
        }

        private bool OpenFile(MiShell_StructureAction.Element_Action e_)
        {
            string fichier = TexteSubstitue(e_.Parametre_1);
            // Relative names are resolved against the folder of the running script; an empty name
            // is left for files to reject.
            if (fichier.Length != 0 && !Path.IsPathRooted(fichier))
                fichier = Path.Combine(MiShell_Decoder.Get_ActualScriptPathName(CompiledScriptPath), fichier);
            bool confirmation = false;
            // The first stage checks the file and says whether confirmation is needed; the second
            // stage opens it.
            if (files.RunTime_OpenBeforeConfirm(fichier, e_.Parametre_2, e_.Visuel, ref confirmation))
            {
                if (confirmation && !confirm.Ask(CTE_MISHELL.__OPENFILE_CONFIRM__, files.WhatIsTheFile))
                {
                    StopRun("$openfile annulé");
                    return true;
                }
                if (files.RunTime_OpenAfterConfirm()) return true;
            }
            // A failure in either stage logs the reason, stops the script and fails the step.
            Erreur(e_, "$openfile : " + files.Detail_Erreur);
            StopRun("$openfile");
            return false;
        }

        /// <summary>
        /// The caller's script and next index are pushed so EndOfScript can recompile it and resume
        /// after the $include. After this Compile, the labels belong to the included file, so the
        /// label is looked up there. If it is missing, next goes past the last action, so the next
        /// step returns to the caller. Without a label, the run starts at the included file's first
        /// line.
        /// </summary>
        private bool Include(MiShell_StructureAction.Element_Action e_, ref int next_)
        {
            string fichier = TexteSubstitue(e_.Parametre_1);
            if (!File.Exists(fichier))
            {
                confirm.Ask(CTE_MISHELL.__SCRIPTFILE_NOTEXIST__, fichier);
                return Erreur(e_, "$include : script inexistant : " + fichier);
            }
            if (e_.Parametre_3 == 1 && !confirm.Ask(CTE_MISHELL.__INCLUDESCRIPT_CONFIRM__, fichier))
            {
                StopRun("$include annulé");
                return true;
            }
            string label = e_.Parametre_2 == -1 ? null : Texte(e_.Parametre_2);
            scripts.Push(CompiledScript, next_);
            Compile(File.ReadAllLines(fichier), CTE_MISHELL.__COMPIL_FROM_INTERNAL__, fichier);
            variables.Set_Value(CTE_Variable.__v_SCRIPTPATH__, fichier);
            int ligne = 1;
            if (label != null && !labels.Exist(label, ref ligne))
            {
                Erreur(e_, $"$include : label {label} absent de {fichier}");
                next_ = actions.Count;
                return false;
            }
            next_ = ligne - 1;
            return true;
        }
        #endregion
    }
}
