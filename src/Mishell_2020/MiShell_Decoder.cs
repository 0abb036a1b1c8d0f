/*
 * Parses lines of a script language. Analyse strips comments and tabs from a raw line and stores
 * the result in DecoderLigne. DecodageLigne then classifies a line by its first character, passing
 * '$' lines to a MiShell_Directives table. Static helpers pull operands out of directive lines:
 * numbers, quoted text, file names, labels and slash options. The file-name helpers add the
 * default extension and resolve relative names against the running script's folder. ScriptList
 * keeps a bounded stack of "index filename" entries so a caller can return to a script after a
 * nested one ends.
 */
using System;
using System.Collections.Generic;

namespace DaldeTia.MiShell_2020

{
    /// <summary>
    /// Only Analyse, DecodageLigne, ExtractParamOrVariable, the debug hook and the directive
    /// listings use instance state; every other helper is static and works only through its
    /// parameters.
    /// </summary>
    public class MiShell_Decoder
    {

        #region ///////////////////////////////// Constant  /////////////////////////////
        /// <summary>
        /// Appended by Check_FileName and ScriptFilename_Normalise to a name that has no extension.
        /// </summary>
        private const string __DEF_EXT__ = ".MiShell";
        /// <summary>
        /// Appended to the folder returned by Get_ActualScriptPathName, so that a file name can be
        /// concatenated or combined onto it directly.
        /// </summary>
        private const char __TRAILING_SLASH__ = '\\';
        /// <summary>
        /// End marker that Extract_DownLoadParam appends to its working text and strips again with
        /// TrimEnd.
        /// </summary>
        private const char __TIDLE__ = '~';
        private const bool __UTILE__ = true;
        private const bool __INUTILE__ = false;
        /// <summary>
        /// Windows line break that Expanse_AntiSlashCode puts in place of the "/n" and "\n" escape
        /// codes.
        /// </summary>
        internal const string _nl_ = "\r\n";
        #endregion
        #region ///////////////////////////////// Class  /////////////////////////////
        /// <summary>
        /// Built in the constructor; DecodageLigne, ListeDesDirective and DirectiveS all delegate
        /// to it.
        /// </summary>
        private readonly MiShell_Directives my_Directive;
        /// <summary>
        /// May be null, since the constructor argument defaults to null. ExtractParamOrVariable
        /// dereferences it whenever its text contains '@', so it must be supplied before any
        /// variable text reaches that method.
        /// </summary>
        private MiShell_Variable my_Variable;
        #endregion
        #region ///////////////////////////////// Delegate  /////////////////////////////
        public delegate void Delegate_Debug(string _texte);

        /// <summary>
        /// Callback installed by SetDebug; Debug only invokes it after f_DebugIsUsed has been set.
        /// </summary>
        private Delegate_Debug PtrDebugFn;

        #endregion

        #region ///////////////////////////////// EventHandler  /////////////////////////////

        private bool f_DebugIsUsed;
        /// <summary>
        /// Last line accepted by Analyse, or the ";" or "" written through LineIsNotUsed.
        /// </summary>
        private string TheDecodeline;


        #endregion


        #region ///////////////////////////////// Properties  /////////////////////////////
        public string DecoderLigne
        {
            get => TheDecodeline;
            set => TheDecodeline = value;
        }

        /// <summary>
        /// Write-only switch. True stores ";", which DecodageLigne classifies as _inutile_, and
        /// false stores "", which it classifies as _unknow. Analyse sets it to true first, so a
        /// rejected line leaves ";" behind.
        /// </summary>
        public bool LineIsNotUsed
        {
            set => DecoderLigne = value ? ";" : "";
        }

        #endregion

        #region ///////////////////////////////// Debug !!  /////////////////////////////
        public void SetDebug(Delegate_Debug _ptrEvDebugFnc)
        {
            f_DebugIsUsed = true;
            PtrDebugFn = _ptrEvDebugFnc;
        }


        /// <summary>
        /// Does nothing until SetDebug has been called once.
        /// </summary>
        private void Debug(string _texte)
        {
            if (f_DebugIsUsed)
            {
                PtrDebugFn(_texte);
            }
        }
        #endregion

        #region ///////////////////////////////// Dim/Destroy  /////////////////////////////
        public MiShell_Decoder(MiShell_Variable my_Variable = null)
        {
            my_Directive = new MiShell_Directives();
            this.my_Variable = my_Variable;
            // Space and tab, the characters Analyse trims from both ends of a line.
            setSPC_TAB = new[] { ' ', '\t' };
        }
        #endregion

        #region ///////////////////////////////// Extract Param and Qualifier  /////////////////////////////
        /// <summary>
        /// Turns a short template into a .NET numeric format string. Example: "h2" becomes "H2 ",
        /// and the text after the letter, "2 ", parses to 2, giving "X2". A bare "H", "D" or "S"
        /// gives "X4", "D5" or "S0". Out-of-range lengths, such as H9 or D0, give "?", and so does
        /// any other leading letter.
        /// </summary>
        public static string Extract_ToStringFormat(string  template )
        {
            if (string.IsNullOrEmpty(template))
            {
                return "";
            }

            // The appended space makes Substring(1) safe even for a one-letter template, and it
            // makes thechar_length equal to the trimmed length. TryParse accepts the trailing
            // blank.
            template = template.ToUpper().Trim() + " ";
            char thechar = template[0];
            int thechar_length = template.Length - 1;

            switch (thechar)
            {
                case 'H' :
                    if (thechar_length == 1) return "X4" ;
                    // A suffix that fails to parse leaves 0, which the 1..8 range then rejects.
                    int.TryParse(template.Substring(1) , out int thelength_h);
                    if (thelength_h >= 1 &thelength_h <= 8)
                    {
                        return 'X' + thelength_h.ToString();
                    }
                    break ;
                case 'D' :
                    if (thechar_length == 1) return "D5" ;
                    int.TryParse(template.Substring(1),out int thelength_d);
                    if (thelength_d >= 1 & thelength_d <= 9)
                    {
                        return 'D' + thelength_d.ToString() ;
                    }
                    break ;
                case 'S' :
                    // Here 0 is within range, so an unparsable suffix such as "SX" still gives
                    // "S0".
                    if (thechar_length == 1) return "S0" ;
                    int.TryParse(template.Substring(1), out int thelength_s);
                    if (thelength_s >= 0 & thelength_s <= 9 )
                    {
                        return 'S' + thelength_s.ToString();
                    }
                    break ;
            }

            return "?";
        }

        public static bool FindQualifier(string template, ref string Left, ref string Right)
        {
            int indexpoint = template.IndexOf('.');
            if (indexpoint == -1)
            {
                Left = template.Substring(1);
                return false ;
            }

            Left = template.Substring(1, indexpoint - 1);
            Right = template.Substring(indexpoint + 1);
            Right = Right.ToUpper();
            return true;
        }
        /// <returns>return true if SKIP </returns>
        public static bool SkipDirective(ref string Ligne_, MiShell_Directives._Directive_ TheDirective)
        {
            bool retour = false;

            switch (TheDirective)
            {

                case MiShell_Directives._Directive_._label2021_:
                case MiShell_Directives._Directive_._goto_:
                case MiShell_Directives._Directive_._call_:
                case MiShell_Directives._Directive_._ifnotcount_:
                case MiShell_Directives._Directive_._djnz_:
                case MiShell_Directives._Directive_._runprog_:
                case MiShell_Directives._Directive_._include_:
                case MiShell_Directives._Directive_._load_:
                case MiShell_Directives._Directive_._download_:
                    // Example: "$goto fin" becomes "fin". Without a space there is no operand, so
                    // only _download_ still returns true, with a single blank.
                    if (Ligne_.IndexOf('$') == 0)
                    {
                        int pos_1 = Ligne_.IndexOf(' ');
                        if (!(pos_1 == -1))
                        {
                            Ligne_ = Ligne_.Substring(pos_1 + 1);
                            retour = true;
                        }
                        else
                        {
                            if (TheDirective == MiShell_Directives._Directive_._download_)
                            {
                                Ligne_ = " ";// always exit
                                retour = true;
                            }
                        }
                    }

                    break;

                // Example: $ifrepis "OK" goto fin. The text from the last quote is `" goto fin~`.
                // The " goto " becomes " ", giving `" fin~`. The first Trim gives `fin~` and the
                // second gives "fin".
                case MiShell_Directives._Directive_._ifrepis_:
                case MiShell_Directives._Directive_._ifrepisnot_:

                    // A line without '"' has no reply text to test and is refused.
                    if (Ligne_.LastIndexOf('"') == -1) { retour = false; break; }
                    // The '~' sentinel keeps the trailing Trim from eating into a label that
                    // follows.
                    string texte_2 = Ligne_.Substring(Ligne_.LastIndexOf('"')) + '~';
                    // No space means nothing follows the closing quote, so there is no label.
                    int pos_2 = texte_2.IndexOf(' ');
                    if (pos_2 == -1)
                    {
                        retour = false;
                    }
                    else
                    {
                        int pos = texte_2.IndexOf(" goto ");
                        if (!(pos == -1))
                        {
                            texte_2 = texte_2.Replace(" goto ", " ");
                        }

                        char[] sep_1 = {'"', ' '};
                        char[] sep_2 = {' ', '~'};
                        texte_2 = texte_2.Trim(sep_1);
                        texte_2 = texte_2.Trim(sep_2);

                        if (string.IsNullOrEmpty(texte_2))
                        {
                            retour = false;
                        }
                        else
                        {
                            Ligne_ = texte_2;
                            retour = true;
                        }
                    }

                    break;

                // Trims every '$' and ':' from both ends, so "$fin:" becomes "fin".
                case MiShell_Directives._Directive_._label_:
                    char[] sep = {'$', ':'};
                    Ligne_ = Ligne_.Trim(sep);
                    retour = true;
                    break;

                case MiShell_Directives._Directive_._stop_:
                case MiShell_Directives._Directive_._startfrom_:
                    // Returns true even without an operand; in that case Ligne_ becomes empty.
                    if (Ligne_.IndexOf('$') == 0)
                    {
                        int posi1 = Ligne_.IndexOf(' ');
                        if (!(posi1 == -1))
                        {
                            Ligne_ = Ligne_.Substring(posi1 + 1).Trim();

                            retour = true;
                        }
                        else
                        {
                            // exit always 
                            Ligne_ = string.Empty;
                            retour = true;
                        }
                    }

                    break;

                // These directives have no operand to skip, so they return false.
                case MiShell_Directives._Directive_._send_: break;
                case MiShell_Directives._Directive_._delay_: break;
                case MiShell_Directives._Directive_._delayALL: break;
                case MiShell_Directives._Directive_._count_: break;
                case MiShell_Directives._Directive_._exit_: break;
                case MiShell_Directives._Directive_._entete_: break;
                case MiShell_Directives._Directive_._start_: break;
            }

            return retour;
        }

        /// <summary>
        /// A "0x" prefix selects a hexadecimal parse; any other text is parsed as a decimal
        /// integer. retour_ is written only when the value lies in [min_, max_]. Example: "0x1F"
        /// with max_ 255 sets 31. "-5" with min_ 0 returns false and leaves retour_ untouched.
        /// </summary>
        public static bool Get_Num(string texte_, ref int retour_, int max_, int min_ = 0)
        {
            texte_ = texte_.ToLower().Trim();
            int retour;
            bool thestat;
            if (texte_.IndexOf("0x") == 0)
            {
                thestat = int.TryParse(texte_.Substring(2), System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture, out retour);
            }
            else
            {
                thestat = int.TryParse(texte_, out retour);
            }

            if (thestat)
            {
                if (retour >= min_ & retour <= max_)
                {
                    retour_ = retour;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false, leaving error_ alone, when the trimmed text has no space, meaning no
        /// parameter was given. Otherwise it parses the text from the last space on, whose leading
        /// blank TryParse allows. error_ is set only when that parse fails, in which case leretour_
        /// is 0.
        /// </summary>
        public static bool ExtractParam_Optionel(string letexte_, ref int leretour_, ref bool error_)
        {
            /// ex = $journal 10
            string texte_ = letexte_.Trim();
            if (texte_.IndexOf(' ') == -1) return false;

            error_ = true;
            if (int.TryParse(texte_.Substring(texte_.LastIndexOf(' ')), out leretour_)) error_ = false;

            return true;
        }

        /// <summary>
        /// Parses everything after the last space as an integer. valdef is the result when that
        /// word is not a number.
        /// </summary>
        public static int ExtractParam(string LeTexte, int valdef = 0)
        {
            /// ex = $journal 10
            string texte = LeTexte.Trim();
            if (int.TryParse(texte.Substring(texte.LastIndexOf(' ')), out int retour))
            {
                return retour;
            }

            return valdef;
        }

        /// <summary>
        /// Text containing '@' is handed to the variable store, and IsVariable reports success.
        /// Otherwise the number after the first space is range-checked: 0..900000 for the delay
        /// directives and 0..65535 for _exit_. A bare "$exit" yields 0. Other directives return
        /// true with ValRetour unchanged.
        /// </summary>
        public bool ExtractParamOrVariable(string LeTexte, MiShell_Directives._Directive_ whattodo_,
                                           ref int ValRetour, ref bool IsVariable, int numLigne_)
        {
            string texte_ = LeTexte.Trim();
            IsVariable = false;

            int pos = texte_.IndexOf('@');
            bool this_is_for_var = !(pos == -1);

            if (this_is_for_var)
            {
                // Keeps the text from the '@' onward, so the directive word before it is not
                // passed to the variable store.
                texte_ = texte_.Substring(pos) + '~';

                if (my_Variable.TryInstallVariable(ref texte_, ref ValRetour, numLigne_, false))
                {
                    IsVariable = true;
                    return true;
                }

                // Only failures are reported to the debug hook.
                Debug("xtractParamOrVariabl  [TryInstallVariable] := " + ValRetour.ToString());
                return false;
            }

            /////////////////// EXTRACT PARAM ////////////////
            switch (whattodo_)
            {
                case MiShell_Directives._Directive_._delay_:
                case MiShell_Directives._Directive_._delayALL:
                    // With no space, IndexOf gives -1 and +1 gives 0, so the whole text, such as
                    // "$delay", is parsed and rejected.
                    if (!Get_Num(texte_.Substring( texte_.IndexOf(' ') + 1), ref ValRetour, 900000, 0)) return false ;
                    break;

                /// $exit digs
                case MiShell_Directives._Directive_._exit_:
                    if (texte_.IndexOf(' ') == -1)
                    {
                        ValRetour = 0;
                        return true;
                    }

                    if (!Get_Num(texte_.Substring( texte_.IndexOf(' ')  + 1), ref ValRetour, 65535, 0)) return false;
                    break;
            }

            return true;
        }
        #endregion

        #region ///////////////////////////////// extract Messages  /////////////////////////////

        public static bool CheckForSubstitution(string ligne_)
        {
            int opener = ligne_.IndexOf('[');

            if (opener == -1)
            {
                return false;
            }

            // The search starts at the '[' itself, so a ']' placed before it is ignored.
            int closer = ligne_.IndexOf(']', opener);

            if (closer == -1)
            {
                return false;
            }

            if (!(ligne_.IndexOf('[', opener + 1, closer - opener) == -1))
            {
                return false;
            }

            int indexvar = ligne_.IndexOf('@', opener, closer - opener);
            if (!(indexvar == -1))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only code 1 is tested: the line must contain exactly two double quotes, because Split
        /// then yields three parts. Any other code returns true.
        /// </summary>
        private static bool Exist(int whatTofind_, string ligne_)
        {
            const int __Guillemets__ = 1;

            switch (whatTofind_)
            {
                case __Guillemets__:
                    char[] tabfind = {'"'};
                    string[] TabString = ligne_.Split(tabfind);
                    if (TabString.Length != 3) /// il faudrait 2 guillemets exactement
                    {
                        return false;
                    }

                    break;
            }

            return true;
        }

        /// <summary>
        /// Only the four dialog-box directives are handled; all others return false and leave
        /// texte_ unchanged. The first space must come before the opening quote, and the closing
        /// quote must be the last character. Example: $dlg "Bonjour a tous" yields "Bonjour a
        /// tous".
        /// </summary>
        public static bool ExtractParam_EntreGuillemets(ref string texte_, MiShell_Directives._Directive_ directive_)
        {
            string thetexte_ = texte_.Trim();
            switch (directive_)
            {
                case MiShell_Directives._Directive_._dialogbox_rep_send_:
                case MiShell_Directives._Directive_._dialogbox_rep_send_key_:
                case MiShell_Directives._Directive_._dialogbox_send_:
                case MiShell_Directives._Directive_._dialogbox_send_key_:
                    int indexOpener = thetexte_.IndexOf('"');
                    int indexCloser = thetexte_.LastIndexOf('"');
                    int pos_le_plus_loin = thetexte_.IndexOf(' ');

                    if (indexOpener == -1) return false;
                    if (indexCloser == indexOpener) return false;
                    // A space after the opening quote, with none before it, means the directive
                    // word touches the quote, as in $dlg"x" y.
                    if (pos_le_plus_loin > indexOpener) return false;

                    if (!(indexCloser == thetexte_.Length - 1))
                    {
                        return false;
                    }

                    thetexte_ = thetexte_.Substring(indexOpener + 1, indexCloser - indexOpener - 1);

                    if (!(thetexte_.IndexOf('"') == -1))
                    {
                        // case of "abcde"" is not accepted
                        return false;
                    }

                    texte_ = thetexte_;
                    // Analyse cuts a line at the first ';', so a script writes \!c to get a
                    // semicolon into dialog text.
                    texte_ = texte_.Replace("\\!c", ";");
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Strips '/' from both ends and drops everything from the first '=' on. The name is then
        /// compared without regard to case. DMAC and BMAC both map to _dmac. Example:
        /// "/baudrate=9600" gives _baudrate.
        /// </summary>
        public static MiShell_Directives._Directive_ ScanForMacroDRVMI(string UneMacro)
        {
            char[] sep = {'/'};
            string TheMacro = UneMacro.Trim(sep);

            if (!(TheMacro.IndexOf('=') == -1))
            {
                TheMacro = TheMacro.Substring(0, TheMacro.IndexOf('='));
            }

            TheMacro = TheMacro.Trim();
            if (TheMacro.ToUpper() == "DMAC") return MiShell_Directives._Directive_._dmac;
            if (TheMacro.ToUpper() == "BMAC") return MiShell_Directives._Directive_._dmac;
            if (TheMacro.ToUpper() == "MAC23") return MiShell_Directives._Directive_._mac23;
            if (TheMacro.ToUpper() == "MAC34") return MiShell_Directives._Directive_._mac34;
            if (TheMacro.ToLower() == "baudrate") return MiShell_Directives._Directive_._baudrate;
            if (TheMacro.ToLower() == "timeout") return MiShell_Directives._Directive_._timeout;
            return MiShell_Directives._Directive_._unknow;
        }
        public static bool ExtractParam_FromMessageOrInput(
            string ligne_,
            MiShell_Directives._Directive_ directive_,
            ref string texte_,
            ref string saisie_)
        {
            // Info n'impose pas de donner les deux champs obligatoirement 
            bool forcemessagetobedisplayed = false;

            // With no space, pos_direct is -1, so the whole line is kept.
            int pos_direct = ligne_.IndexOf(' ');

            string leligne = ligne_.Substring(pos_direct + 1).Trim();

            int message_opener = leligne.IndexOf('"');
            int message_closer = leligne.LastIndexOf('"');
            int var_opener = leligne.IndexOf('{');
            int var_closer = leligne.LastIndexOf('}');

            if (message_opener == 0)
            {
                if (message_closer > message_opener)
                {
                    if (var_opener > message_closer)
                    {
                        if (var_closer > var_opener)
                        {
                            forcemessagetobedisplayed = true;
                        }
                    }
                }
            }

            if (forcemessagetobedisplayed)
            {
                texte_ = leligne.Substring(message_opener + 1, message_closer - message_opener - 1);
                saisie_ = leligne.Substring(var_opener + 1, var_closer - var_opener - 1).Trim();
                return true;
            }

            if (message_opener == 0 & message_closer > message_opener)
            {
                // Both braces must be absent; a lone '{' or '}' sends the line to the fallback.
                if ((var_opener == -1 & var_closer == -1))
                {
                    texte_ = leligne.Substring(message_opener + 1, message_closer - message_opener - 1);
                    saisie_ = string.Empty;
                    return true;
                }
            }

            texte_ = ExtractParam(ligne_, directive_);

            // The "\n" here are a literal backslash and n. Expanse_AntiSlashCode turns them into
            // line breaks when it is called with DirectiveIsMessage set.
            texte_ = texte_ + "\\n\\nOK ou [Entrée]    : Continue\\nAnnuler  ou [ESC] : Stop the script";
            saisie_ = "OK|Anuler";
            return true;
        }

        /// <summary>
        /// Removes one enclosing pair of quotes (the first and the last quote) when only blanks lie
        /// outside them; otherwise texte_ is unchanged. Example: `  "abc"  ` becomes "abc", while
        /// `x "abc"` stays as it is. Inner quotes are kept, so `"a"b"` becomes `a"b`.
        /// </summary>
        public static void NormalizeData(ref string texte_)
        {
            /// is it necessary to define the scope of the word target
            /// by using quotation marks
           
            if (string.IsNullOrEmpty(texte_))
            {
                return;
            }

            int openers = texte_.IndexOf('"');
            if (openers == -1)
            {
                //no marker
                return;
            }

            int closers = texte_.LastIndexOf('"');
            if (closers == openers)
            {
                // 1 marker
                return;
            }

            int lastindex = texte_.Length-1; 
            if (openers == 0  &  closers  == lastindex)
            {
                texte_ = texte_.Substring(openers + 1, closers - openers - 1);
                return ;
            }

            // A flag set by the leading scan returns at once, so the trailing scan always starts
            // from false.
            bool error_flag = false;
            if (openers != 0)
            {
                for (int i = 0; i < openers; i++)
                {
                    if (!(texte_[i] == ' '))  error_flag = true;

                }

                if (error_flag)
                {
                    //first char is not blanc
                    return ;
                }
               
                
            }

            /// Blanc case
            if (!(closers == lastindex))
            {
                for (int i = closers+1; i <= lastindex; i++)
                {
                    if (!(texte_[i]==' '))  error_flag = true ; 
                }

                if (error_flag)
                {
                    //last char is not blanc
                    return ;
                }

            }

            texte_ = texte_.Substring(openers + 1, closers - openers - 1);
            
            

        }

        /// <summary>
        /// Expands the escape codes scripts use for characters a line cannot hold. A ';' would be
        /// cut by Analyse, and a '"' is refused inside quoted text by the quote parsers; "/c" and
        /// "/g" stand for them. "/b" and "/t" both become eight spaces.
        /// </summary>
        internal static void Expanse_AntiSlashCode(ref string texte_, bool DirectiveIsMessage = false)
        {
            if (DirectiveIsMessage) texte_ = texte_.Replace("\\n", _nl_);
            texte_ = texte_.Replace("/n", _nl_);
            texte_ = texte_.Replace("/c", ";");
            texte_ = texte_.Replace("/b", "        ");
            texte_ = texte_.Replace("/t", "        ");
            texte_ = texte_.Replace("/g", "\"");

            
         

        }
        /// <summary>
        /// Important ce sont les textes entre guillemets qui fixe la valeur
        /// </summary>
        public static string ExtractParam(string texte_, MiShell_Directives._Directive_ directive_,
                                          string moreInfo_ = "")
        {
            string retour = texte_.Trim();
            switch (directive_)
            {
                case MiShell_Directives._Directive_._message_:
                case MiShell_Directives._Directive_._input_:
                    int indexOpener = retour.IndexOf('"');

                    if (!(indexOpener == -1))
                    {
                        int indexCloser = retour.LastIndexOf('"');
                        if (!(indexCloser == indexOpener))
                        {
                            int metre = indexCloser - indexOpener - 1;
                            if (metre > 0)
                            {
                                return retour.Substring(indexOpener + 1, metre);
                            }
                        }
                    }

                    return "";

                case MiShell_Directives._Directive_._journal_:
                    // Relies on the directive word "$journal" being 8 characters: the operand
                    // starts at index 8, or at 9 when a space separates them. A bare directive
                    // gives " ".
                    if (retour.Length == 8) return " ";
                    if (retour[8] == ' ')
                    {
                        if (retour.Length > 8) return retour.Substring(9);
                    }
                    return retour.Substring(8);
                case MiShell_Directives._Directive_._run_:
                    bool noconfirm = false;
                    // Example: `$run "sub" /NO_CONFIRM`, with moreInfo_ set to C:\s\main.MiShell,
                    // ends as `C:\s\sub.MiShell /nc`. The option match is case-sensitive.
                    retour = retour.Replace("$run ", " ").Trim();
                    int pos_ = retour.IndexOf("/NO_CONFIRM");
                    if (!(pos_ == -1))
                    {
                        noconfirm = true;
                        retour = retour.Replace("/NO_CONFIRM", " ").Trim();
                    }

                    // When the name is not one quoted string, ScriptFilename_Normalise leaves
                    // retour as it was.
                    ScriptFilename_Normalise(ref retour, moreInfo_);
                    return retour + (noconfirm ? " /nc" : "");
            }

            int indexOpen2 = retour.IndexOf(' ');
            if (!(indexOpen2 == -1))
            {
                return retour.Substring(indexOpen2);
            }


            return "??voirMN";
        }

        /// <summary>
        /// Takes the file name from between the first and the last quote. The rest is lowercased
        /// and read for /noconfirm or /nc, which clear Confirm_, and for /start=label. On true,
        /// LabelOrDetailErreur_ holds the label, or "~@#1" when there is none. On false, it holds
        /// an error message.
        /// </summary>
        public static bool ExtractParam(string ligne_, ref string filename_, ref string LabelOrDetailErreur_,
                                        ref bool Confirm_)
        {
            const string _retour_0_ = "~@#1";

            string leretour = ligne_.Trim();
            if (string.IsNullOrEmpty(leretour))
            {
                LabelOrDetailErreur_ = "Vérifiez la syntaxe ";
                return false;
            }

            int Opener = leretour.IndexOf('"');
            int Closer = leretour.LastIndexOf('"');

            if (Opener == -1)
            {
                LabelOrDetailErreur_ = "Absence du filename ";
                return false;
            }

            if (Closer == Opener)
            {
                LabelOrDetailErreur_ = "Absence du marqueur de fin ";
                return false;
            }

            filename_ = leretour.Substring(Opener + 1, Closer - Opener - 1).Trim();
            if (string.IsNullOrEmpty(filename_))
            {
                LabelOrDetailErreur_ = "Absence du filename ";
                filename_ = string.Empty;
                return false;
            }

            if (!(filename_.IndexOf('"') == -1))
            {
                LabelOrDetailErreur_ = filename_ + " n'est pas valable comme filename";
                return false;
            }

            // Drops the quoted name and its quotes, keeping only the options.
            leretour = leretour.Remove(Opener, Closer - Opener + 1).Trim();

            // Set only once a valid name is found; the error returns above leave the caller's
            // value.
            Confirm_ = true;

            if (string.IsNullOrEmpty(leretour))
            {
                LabelOrDetailErreur_ = _retour_0_;
                return true;
            }

            // Options are matched in lower case, so a /start label comes back lowercased.
            leretour = leretour.ToLower();
            int pos_ = leretour.IndexOf("/noconfirm");
            if (!(pos_ == -1))
            {
                Confirm_ = false;
                leretour = leretour.Replace("/noconfirm", " ");
                leretour = leretour.Trim();
            }

            if (Confirm_)
            {
                /// si /noconfirm alors ignorer la suite

                pos_ = leretour.IndexOf("/nc");
                if (!(pos_ == -1))
                {
                    Confirm_ = false;
                    leretour = leretour.Replace("/nc", " ");
                    leretour = leretour.Trim();
                }
            }

            // Example: after "/nc" is removed, "/start=init" becomes "=init" and then "init". A
            // label containing a space, or any other word before /start, makes the call fail.
            pos_ = leretour.IndexOf("/start");
            if (!(pos_ == -1))
            {
                leretour = leretour.Replace("/start", " ");
                leretour = leretour.Trim();
                int pos_2 = leretour.IndexOf('=');

                if (pos_2 == 0)
                {
                    leretour = leretour + ' ';
                    leretour = leretour.Substring(1);
                    leretour = leretour.Trim();

                    if (string.IsNullOrEmpty(leretour))
                    {
                        LabelOrDetailErreur_ = " aléa sur l'option /start = ....... ";
                        return false;
                    }

                    if (!(leretour.IndexOf(' ') == -1))
                    {
                        LabelOrDetailErreur_ = " aléa sur l'option /start = ....... ";
                        return false;
                    }

                    LabelOrDetailErreur_ = leretour;
                    return true;
                }

                LabelOrDetailErreur_ = " aléa sur l'option /start = ....... ";
                return false;
            }

            leretour = leretour.Trim();
            if (string.IsNullOrEmpty(leretour))
            {
                LabelOrDetailErreur_ = _retour_0_;
                return true;
            }

            LabelOrDetailErreur_ = " syntaxe incorrecte ";
            return false;
        }

        /// <summary>
        /// Takes the file name from between the first two quotes, then an optional quoted argument,
        /// then the /nowait option. Example: `"prog.exe" "-v" /nowait` gives "prog.exe", "-v" and
        /// "nowait". option is only ever set, never cleared, so the caller's initial value remains
        /// when /nowait is absent.
        /// </summary>
        public static bool ExtractParam(string ligne_, ref string filename_, ref string ArgumentOrDetailErreur_,
                                        ref string option)
        {
            char[] separator = {'~'};

            string leretour = ligne_.Trim();
            if (string.IsNullOrEmpty(leretour))
            {
                ArgumentOrDetailErreur_ = "Vérifiez la syntaxe ";
                return false;
            }

            leretour += "~";

            int Opener = leretour.IndexOf('"');

            if (Opener == -1)
            {
                ArgumentOrDetailErreur_ = "Absence du filename ";
                return false;
            }

            int Closer = leretour.IndexOf('"', Opener + 1);
            if (Closer == -1)
            {
                ArgumentOrDetailErreur_ = "Absence du marqueur de fin ";
                return false;
            }

            filename_ = leretour.Substring(Opener + 1, Closer - Opener - 1).Trim();
            if (string.IsNullOrEmpty(filename_))
            {
                ArgumentOrDetailErreur_ = "Absence du filename ";
                filename_ = string.Empty;
                return false;
            }

            // Removes the name and its quotes; the '~' added above is then trimmed away before the
            // emptiness test.
            leretour = leretour.Remove(Opener, Closer - Opener + 1).Trim();

            leretour = leretour.TrimEnd(separator);
            if (string.IsNullOrEmpty(leretour))
            {
                ArgumentOrDetailErreur_ = string.Empty;
                return true;
            }

            // Without a second quote there is no argument, only the option.
            Opener = leretour.IndexOf('"');
            if (!(Opener == -1))
            {
                leretour += "~";
                Closer = leretour.IndexOf('"', Opener + 1);

                if (Closer == -1)
                {
                    ArgumentOrDetailErreur_ = "Erreur de syntaxe sur l'argument ";
                    return false;
                }
            }
            else
            {
                ArgumentOrDetailErreur_ = string.Empty;
                if (leretour.ToLower().Contains("/nowait")) option = "nowait";
                return true;
            }

            // An empty quoted argument ("") is an error and also clears filename_.
            ArgumentOrDetailErreur_ = leretour.Substring(Opener + 1, Closer - Opener - 1).Trim();
            if (string.IsNullOrEmpty(ArgumentOrDetailErreur_))
            {
                ArgumentOrDetailErreur_ = "Absence d'un argument valable ";
                filename_ = string.Empty;
                return false;
            }

            leretour = leretour.Remove(Opener, Closer - Opener + 1).Trim();

            leretour = leretour.ToLower();
            if (leretour.Contains("/nowait"))
            {
                option = "nowait";
            }

            return true;
        }

        /// <summary>
        /// Returns a code: 532 for empty input, with filename_ "@"; 533 for a lone "?"; 534 for a
        /// missing name or closing quote; 535 for a name with no extension. Without quotes
        /// filename_ becomes "@". If no options remain the result is 536; unknown words give 537.
        /// Otherwise option_ collects A, C and U, and the result is 536.
        /// </summary>
        public static int Extract_DownLoadParam(string TheDownLoadligne_, ref string filename_, ref string option_)
        {
            /////         return Erreur     0 = OK
            const int __OK__ = 0;
            const int __QUELCONQUE_ = 532;
            const int __INTERACTIF_ = 533;
            const int __FILENAME_MANQUANT__ = 534;
            const int __EXTENSIONMANQUANTE__ = 535;
            const int __INFOMANQUANTE__ = 536;
            const int __NOTRECOGNIZE__ = 537;

            int Retour = __OK__;
            filename_ = string.Empty;
            option_ = string.Empty;
            string texte = TheDownLoadligne_.Trim();
            if (string.IsNullOrEmpty(texte))
            {
                Retour = __QUELCONQUE_;
                filename_ = "@";
                return Retour;
            }

            texte = texte + __TIDLE__;

            char[] sep = {__TIDLE__};

            if (texte.CompareTo("?" + __TIDLE__) == 0)
            {
                filename_ = "?";
                Retour = __INTERACTIF_;
                return Retour;
            }

            int indexOpener = texte.IndexOf('"');

            if (!(indexOpener == -1))
            {
                int indexCloser = texte.IndexOf('"', indexOpener + 1);
                if (indexCloser == -1)
                {
                    Retour = __FILENAME_MANQUANT__;
                    return Retour;
                }

                filename_ = texte.Substring(indexOpener + 1, indexCloser - indexOpener - 1).Trim();

                if (string.IsNullOrEmpty(filename_))
                {
                    filename_ = string.Empty;
                    Retour = __FILENAME_MANQUANT__;
                    return Retour;
                }

                // A name holding a [..@..] substitution skips the extension check; its final value
                // is not yet known.
                if (!CheckForSubstitution(filename_))
                {
                    if (string.IsNullOrEmpty(System.IO.Path.GetExtension(filename_)))
                    {
                        Retour = __EXTENSIONMANQUANTE__;
                        return Retour;
                    }

                    texte = texte.Remove(indexOpener, indexCloser - indexOpener + 1).Trim();
                }
                else
                {
                    texte = texte.Remove(indexOpener, indexCloser - indexOpener + 1).Trim();
                }
            }
            else
            {
                filename_ = "@"; /// information manquante
            }


            texte = texte.TrimEnd(sep);
            if (string.IsNullOrEmpty(texte))
            {
                Retour = __INFOMANQUANTE__;
                return Retour;
            }

            // Padding with spaces makes each option match only as a whole word, and ToUpper makes
            // the match case-insensitive.
            texte = ' ' + texte + ' ';
            texte = texte.ToUpper();
            if (texte.Contains(" /AUTO "))
            {
                option_ = option_ + 'A';
                texte = texte.Replace(" /AUTO ", " ");
            }

            if (texte.Contains(" /CONFIRM "))
            {
                option_ = option_ + 'C';
                texte = texte.Replace(" /CONFIRM ", " ");
            }

            if (texte.Contains(" /UPPER "))
            {
                option_ = option_ + 'U';
                texte = texte.Replace(" /UPPER ", " ");
            }

            texte = texte.Trim();
            if (!string.IsNullOrEmpty(texte))
            {
                Retour = __NOTRECOGNIZE__;
                return Retour;
            }

            return __INFOMANQUANTE__;
        }

        /// <summary>
        /// Returns the integer after the last '='. Example: "/baudrate=9600" gives 9600. Without
        /// '=', LastIndexOf is -1, so the whole trimmed text is parsed; valdef is returned when the
        /// parse fails.
        /// </summary>
        public static int Get_DataAsMacroDRVMI(string asMacroDrvmi_, int valdef)
        {
            char[] sep = {'/', ' '};
            string thetexte = asMacroDrvmi_.Trim(sep);
            if (int.TryParse(thetexte.Substring(thetexte.LastIndexOf('=') + 1), out int retour))
            {
                return retour;
            }

            return valdef;
        }

        #endregion

        #region ///////////////////////////////// detect Directive !!  /////////////////////////////

        /// <summary>
        /// Classifies a line by its first character: ';' is _inutile_, and '$' goes to the
        /// directive table. '@', '/', '!', '(' and '?' select variable, macro, expression, table
        /// and if. Anything else is a command. An empty line, and any of these prefixes standing
        /// alone, give _unknow.
        /// </summary>
        public MiShell_Directives._Directive_ DecodageLigne(string LaLigne)
        {
            if (LaLigne.Length == 0) return MiShell_Directives._Directive_._unknow;
            bool UnCaractère = LaLigne.Length == 1;

            if (LaLigne[0] == ';') return MiShell_Directives._Directive_._inutile_;

            /// lecture d'une ligne = $label : directive
            if (!(LaLigne.IndexOf(':') == -1))
            {
                // A '$' followed directly by ':', as in "$:x", is rejected before the directive
                // table sees it.
                if (LaLigne[0] == '$')
                {
                    int pos_0 = LaLigne.IndexOf(':');
                    if (pos_0 == 1)
                    {
                        return MiShell_Directives._Directive_._unknow;
                    }
                }
            }

            if (LaLigne[0] == '$')
            {
                return UnCaractère ? MiShell_Directives._Directive_._unknow : my_Directive.ScanForDirective(LaLigne);
            }

            if (LaLigne[0] == '@') return UnCaractère ? MiShell_Directives._Directive_._unknow : MiShell_Directives._Directive_._variable_;

            if (LaLigne[0] == '/') return UnCaractère ? MiShell_Directives._Directive_._unknow : ScanForMacroDRVMI(LaLigne);

            if (LaLigne[0] == '!') return UnCaractère ? MiShell_Directives._Directive_._unknow : MiShell_Directives._Directive_._expression_;

            if (LaLigne[0] == '(') return UnCaractère ? MiShell_Directives._Directive_._unknow : MiShell_Directives._Directive_._tableau_;  
            
            if (LaLigne[0] == '?') return UnCaractère ? MiShell_Directives._Directive_._unknow : MiShell_Directives._Directive_._if_instruction_;
  
            return MiShell_Directives._Directive_._commande;

        }
        #endregion

        #region ///////////////////////////////// other   /////////////////////////////
        /// <summary>
        /// Set once in the constructor.
        /// </summary>
        private readonly char[] setSPC_TAB;
        #endregion

        #region ///////////////////////////////// Misc  /////////////////////////////
        public string ListeDesDirective()
        {
           return my_Directive.ListeDesDirectiveMiShell();
        }

        public string[] DirectiveS
        {
            get
            {
                return my_Directive.DirectiveS;
            }
        }

        /// <summary>
        /// Example: "C:\s\main.MiShell" gives "C:\s\". An empty name gives the process's current
        /// directory with a backslash added.
        /// </summary>
        public static string Get_ActualScriptPathName(string FullScriptFileName)
        {
            string ret_path;
            if (string.IsNullOrEmpty(FullScriptFileName))
            {
                ret_path = System.Environment.CurrentDirectory;
            }
            else
            {
                ret_path = System.IO.Path.GetDirectoryName(FullScriptFileName);
            }

            return ret_path + __TRAILING_SLASH__;
        }

        /// <summary>
        /// Adds .MiShell when there is no extension, except for downloads. A relative name is
        /// rooted in the running script's folder. filename_ is updated even when the file does not
        /// exist. Example: "lib" with script C:\s\main.MiShell becomes C:\s\lib.MiShell, and the
        /// result is File.Exists on it.
        /// </summary>
        public static bool Check_FileName(ref string filename_, string theScriptFullName_, bool fordownload_ = false)
        {
            /// ok normalisation 
            /// par la fonction          ExtractParam(ClaLigne, ref filename, ref ClaLigne_ou_erreur, ref Confirmation);
            /// 1/ ajout de l'extension 
            ///  filename = filename + ".mishell"
            /// 2/ combine le path du script courant ou du FullPath du fichier decrit
            ///  filename = System.IO.Path.Combine(System.Environment.CurrentDirectory, filename);

            string ret_filename = filename_;
            if (!fordownload_)
            {
                if (string.IsNullOrEmpty(System.IO.Path.GetExtension(ret_filename)))
                {
                    ret_filename = ret_filename + __DEF_EXT__;
                }
            }

            if (!System.IO.Path.IsPathRooted(ret_filename))
            {
                ret_filename = System.IO.Path.Combine(Get_ActualScriptPathName(theScriptFullName_), ret_filename);
            }

            filename_ = ret_filename;

            return System.IO.File.Exists(filename_);
        }

        /// <summary>
        /// Accepts only text wrapped in quotes with none inside. It then adds the extension and
        /// roots the path as Check_FileName does. On false, filename_ is left unchanged.
        /// </summary>
        private static bool ScriptFilename_Normalise(ref string filename_, string ScriptPathName_)
        {
            char[] Ctrim = {'"'};
            string result = filename_.Trim();
            if (string.IsNullOrEmpty(result)) return false;
            if (result.IndexOf('"') != 0) return false;
            if (!(result.LastIndexOf('"') == result.Length - 1)) return false;

            result = result.Trim(Ctrim);

            if (string.IsNullOrEmpty(result)) return false;
            if (!(result.IndexOf('"') == -1)) return false;

            if (string.IsNullOrEmpty(System.IO.Path.GetExtension(result)))
            {
                result = result + __DEF_EXT__;
            }

            if (!System.IO.Path.IsPathRooted(result))
            {
                result = System.IO.Path.Combine(Get_ActualScriptPathName(ScriptPathName_), result);
            }

            filename_ = result;


            return true;
        }
        #endregion

        #region ///////////////////////////////// Analyse !!  /////////////////////////////

        public bool Analyse(string inputligne_)
        {
            LineIsNotUsed = true;
            string luifournie = inputligne_;
            luifournie = luifournie.Trim(new[] {' '});
            if (string.IsNullOrEmpty(luifournie))
            {
                return false;
            }

            luifournie = luifournie.Trim(setSPC_TAB);
            if (string.IsNullOrEmpty(luifournie))
            {
                return false;
            }

            if (luifournie[0] == '*') return false;
            if (luifournie[0] == ';') return false;
            if (luifournie.StartsWith("/*")) return false;
            if (luifournie.StartsWith("//")) return false;

            luifournie = luifournie.Trim();
            if (string.IsNullOrEmpty(luifournie)) return false;

            // The cut ignores quotes, so a ';' or "//" inside quoted text also ends the line;
            // scripts write \!c or /c for a semicolon.
            int pos = luifournie.IndexOf(';');
            if (!(pos == -1)) luifournie = luifournie.Substring(0, pos);

            pos = luifournie.IndexOf("//");
            if (!(pos == -1)) luifournie = luifournie.Substring(0, pos);

            luifournie = luifournie.Replace('\t', ' ');
            luifournie = luifournie.Trim();
            if (string.IsNullOrEmpty(luifournie)) return false;

            TheDecodeline = luifournie;

            return true;
        }


        /// <summary>
        /// Applies the same cleaning as Analyse but touches no decoder state: the result goes to
        /// Output, which is left unchanged on false.
        /// </summary>
        public static bool AnalyseForDownLoad(string inputligne_, ref string Output)
        {
            /// Cette fonction est utilisée par le processus DOWNLOAD
            char[] setSPC_TAB = {' ', '\t'};
            string luifournie = inputligne_;
            luifournie = luifournie.Trim(new[] {' '});
            if (string.IsNullOrEmpty(luifournie))
            {
                return false;
            }

            luifournie = luifournie.Trim(setSPC_TAB);
            if (string.IsNullOrEmpty(luifournie))
            {
                return false;
            }

            if (luifournie[0] == '*') return false;
            if (luifournie[0] == ';') return false;
            if (luifournie.StartsWith("/*")) return false;
            if (luifournie.StartsWith("//")) return false;

            luifournie = luifournie.Trim();
            if (string.IsNullOrEmpty(luifournie)) return false;

            int pos = luifournie.IndexOf(';');
            if (!(pos == -1)) luifournie = luifournie.Substring(0, pos);

            pos = luifournie.IndexOf("//");
            if (!(pos == -1)) luifournie = luifournie.Substring(0, pos);

            luifournie = luifournie.Replace('\t', ' ');
            luifournie = luifournie.Trim();
            if (string.IsNullOrEmpty(luifournie)) return false;

            Output = luifournie;

            return true;
        }


        #endregion
    }

    /// <summary>
    /// LIFO stack of entries "startIndex filename", used to return to a calling script.
    /// </summary>
    public class ScriptList
    {
        private const int __MAXELT__ = 100;
        private List<string> ScriptStack;

        /// <summary>
        /// Threshold that Push compares the count against.
        /// </summary>
        int LeMaximun;

        public ScriptList(int MaxElt_ = __MAXELT__)
        {
            LeMaximun = MaxElt_;
            ScriptStack = new List<string>();
        }

        /// <summary>
        /// Removes entries from the end until the list is empty.
        /// </summary>
        public void Reset()
        {
            bool elem = false;

            while (!elem)
            {
                if (ScriptStack.Count == 0) elem = true;
                else ScriptStack.RemoveAt(ScriptStack.Count - 1);
            }
        }

        /// <summary>
        /// Always adds the entry. Returns false only when this push makes the count equal to
        /// LeMaximun.
        /// </summary>
        public bool Push(string ScriptFileName_, int StartIndex_)
        {
            string ligne = StartIndex_ + " " + ScriptFileName_;
            ScriptStack.Add(ligne);
            return !(ScriptStack.Count == LeMaximun);
        }

        /// <summary>
        /// Returns false on an empty stack, or on an entry with no space; that entry has already
        /// been removed. The name is everything after the first space, so it may itself contain
        /// spaces. An index that fails to parse comes back as 0.
        /// </summary>
        public bool Pop(ref string ScriptFileName_, ref int StartIndex_)
        {
            int num = ScriptStack.Count;
            if (num == 0)  return false;

            string ligne = ScriptStack[num - 1];
              ScriptStack.RemoveAt(num - 1);

            int pos = ligne.IndexOf(" ");
            if (pos == -1)   return false;

                ScriptFileName_ = ligne.Substring(pos + 1);

            int.TryParse(ligne.Substring(0, pos), out StartIndex_);

            return true;
        }
    }
}
