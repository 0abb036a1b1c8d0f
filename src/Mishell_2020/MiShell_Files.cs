/*
 * Handles a script's $openfile data file in two phases. At compile time, Compile_Open parses the
 * switches and quoted name into flags and packs them into an integer control mode; the caller
 * keeps the name and that integer. At run time, RunTime_OpenBeforeConfirm decodes the integer,
 * resolves the name (through a file dialog when the name is missing or /SELECT is given), checks
 * the path and the preamble, and says whether confirmation is needed. The caller then calls
 * RunTime_OpenAfterConfirm, which opens the writer, after which RunTime_Write appends text.
 * Script_IsStart resets every flag and Script_IsStop closes the writer.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DaldeTia.MiShell_2020
{
    /// <summary>
    /// One instance keeps its flags between the compile and run calls, so Compile_Open and
    /// Script_IsStart reset them before each new use.
    /// </summary>
    class MiShell_Files
    {

        // binairisation de la commande OPENFILE : les paramètres de $openfile sont analysés lors de la compilation
        // et résumés dans un indice binaire (controlmode) qui est décodé en runtime.
        // 0x01 : présence d'un filename (sinon utilisation d'un OpenFileDialog)
        // 0x02 : mode d'ouverture /OVERWRITE (sinon /APPEND)
        // 0x04 : /CONFIRM (sinon /NOCONFIRM)
        // 0x08 : /SELECT
        // 0x10 : /AUTOSAVE
        // 0x20 : contrôle du préambule (désactivé par /NOPREAMBULE)
        #region Parametre 
        private const bool __APPEND__ = false;
        /// <summary>
        /// f_mode holds these values, and the writer is opened with append = !f_mode, so true
        /// truncates the file and false keeps its content.
        /// </summary>
        private const bool __OVERWRITE__ = true;

        /// <summary>
        /// f_confirm holds these values; true makes RunTime_OpenBeforeConfirm ask the caller for
        /// confirmation.
        /// </summary>
        private const bool __NOCONFIRM__ = false;
        private const bool __CONFIRM__ = true;

        private const bool __CHECK__ = true;
        private const bool __UNCHECK__ = false;
        #endregion

        #region debug
        /// <summary>
        /// PtrDebugFn is only invoked after SetDebug has set f_DebugIsUsed.
        /// </summary>
        private Delegate_Debug PtrDebugFn;
        private bool f_DebugIsUsed = false;
        #endregion

        #region délégué d'anonce autorisation autosave en compilation
        /// <summary>
        /// Stays null until SetAutoSaveNotify is called; RunTime_OpenAfterConfirm tests for null
        /// before invoking it.
        /// </summary>
        private Delegate_AutoSave PtrNotifyAutoSaveFn=null;
        #endregion

        /// <summary>
        /// Set from the quoted text by AnalyseParam, or at run time from the caller's name or the
        /// dialog; Init_MiShellFile empties it.
        /// </summary>
        private string FileName;

        #region detail de l'erreur:OUI=>erreur;NON=OK 
        /// <summary>
        /// An empty string means no error; Set_Erreur writes it and Detail_Erreur exposes it.
        /// </summary>
        private string Info_Erreur;
        #endregion

        #region extension fichier de donné NON=>remarque entete
        /// <summary>
        /// Compared case-insensitively with the file's extension: files with it skip the preamble
        /// check and never get the header line written.
        /// </summary>
        private readonly string Ext_MishellDF = ".MiShell_DF";
        #endregion

        #region bit de description du mode 
        /// <summary>
        /// The first six flags map to bits 0x01 to 0x20 of the control mode; f_FileExist is filled
        /// by Check at run time.
        /// </summary>
        private bool f_file;
        private bool f_mode;
        private bool f_confirm;
        private bool f_select;
        private bool f_autosave;
        private bool f_checkpreambule;
        private bool f_FileExist;
        #endregion

        #region bit d'analyse en runtime
        /// <summary>
        /// Write refuses to run until this is set by a successful RunTime_OpenAfterConfirm.
        /// </summary>
        private bool f_OpenFileSucceed;
        private bool f_ExtIsMiShell_DF;
        /// <summary>
        /// Keeps Init_OpenFileDialog from building a second dialog.
        /// </summary>
        private bool f_OfdIsCreate;
        /// <summary>
        /// True while DataFileMiShell holds an open writer; CloseFile relies on it to avoid closing
        /// a null or closed writer.
        /// </summary>
        private bool f_StreamIsCreate;
        /// <summary>
        /// The $openfile line number handed to the autosave callback; -1 after a reset.
        /// </summary>
        private int NumeroLigne;
        #endregion

        /// <summary>
        /// ASCII bytes compared with the start of an existing file; they equal the header line
        /// written on creation.
        /// </summary>
        private readonly byte[] preambule;
                
        private System.Windows.Forms.OpenFileDialog ofd;

        private System.IO.StreamWriter DataFileMiShell;
               
        private const string _nl_ = "\r\n";
        private const string _nothing_ = "";

        /// <summary>
        /// Refonte complete de la gestion des fichiers (readonly,exist.., demande de création, select à partir d'un fichier déposé sur le post, choix si mention read only, mode de création(append,overw)
        /// </summary>
        internal MiShell_Files()
        {   
            // At this point f_StreamIsCreate is still false, so the CloseFile call inside the
            // reset touches no writer.
            Init_MiShellFile();
            preambule = System.Text.Encoding.ASCII.GetBytes("//MiShell_DF");
            f_OfdIsCreate = false;
            Init_OpenFileDialog();
        }

        /// <summary>
        /// Restores defaults: no name, append mode, confirmation on, preamble check on, no select
        /// or autosave, then closes any open writer.
        /// </summary>
        private void Init_MiShellFile()
        {
            NumeroLigne = -1;
            f_OpenFileSucceed = false;
            f_ExtIsMiShell_DF = false;
            f_file = false;
            f_mode = false;
            f_confirm = true;
			f_select = false;
            f_autosave = false;
            f_checkpreambule = true;
            f_FileExist = false;
            FileName = string.Empty;
            Set_Erreur("");
            CloseFile();
        }

        private void CloseFile()
        {
            if (f_StreamIsCreate) { 
            DataFileMiShell.Close();
            f_StreamIsCreate = false;
            }
        }

		private void Init_OpenFileDialog()
		{
			// The dialog is built once and reused; each Call_OpenFileDialog only changes its
			// title, folder and name.
			if ( !f_OfdIsCreate ) { 
			ofd = new System.Windows.Forms.OpenFileDialog();
			ofd.Title = "MiShell Data File ";
			ofd.DefaultExt = "MiShell_df";
			ofd.Filter = "MiShell Data File |*.MiShell_df|All files|*.*";
			f_OfdIsCreate = true;
			}
		}
		
        #region interface  
        internal string Detail_Erreur
        {
            get { return Info_Erreur; }
        }

        internal string WhatIsTheFile
        {
            get { return FileName; }
        }

        /// <summary>
        /// a utiliser lors du boutton RUN.
        /// </summary>
        internal void Script_IsStart()
        {
            // Called at each run start so flags and an open writer from the previous run do not
            // carry over.
            Init_MiShellFile();
        }

        /// <summary>
        ///  a utiliser pour la fermeture du fichier journal (si ouvert).
        /// </summary>
        internal void Script_IsStop()
        {
            CloseFile();
        }

        /// <summary>
        ///     cette méthode permet d'intaller une sorte de trap permettant d'avertir le script que l'utilisateur vient de cliquer sur le bonton autosave (s'il est présent bien sur)
        /// </summary>
        /// <param name="_ptrFnc">la fonction registré dans MiShell.cs</param>
        internal void SetAutoSaveNotify( Delegate_AutoSave _ptrFnc){ 
        // The registered function receives the line number and a rebuilt $openfile command once a
        // file with /AUTOSAVE has been opened.
        PtrNotifyAutoSaveFn = _ptrFnc;
        }

        /// <summary>
        /// deleguè  terminal envoi d'informations de debug
        /// </summary>
        /// <param name="_ptrEvDebugFnc">la fonction de debug appelée avec le texte emis</param>
        public void SetDebug(Delegate_Debug _ptrEvDebugFnc)
        {
            f_DebugIsUsed = true;
            PtrDebugFn = _ptrEvDebugFnc;
        }

        private void Debug(string _texte)
        {
            if (f_DebugIsUsed) PtrDebugFn(_texte);
        }

        /// <summary>
        /// Receives the $openfile line number and the command produced by GenereCommande.
        /// </summary>
        internal delegate void Delegate_AutoSave(int numligne_, string openfilecontext_);

        internal delegate void Delegate_Debug(string _texte);
        #endregion
        #region déclaration méthodes
        /// <summary>
        /// Always returns false, so a check can record its message and fail in one statement.
        /// </summary>
        private bool Set_Erreur(string letexte_ = "")
        {
            Info_Erreur = letexte_;
            return false;
        }

        /// <summary>
        /// Example: $openfile "data.txt" /OVERWRITE /NOCONFIRM gives FileName data.txt and f_file
        /// true; removing the quoted part leaves the two switches, which set f_mode true and
        /// f_confirm false. Returns false with a message on a bad name or an unknown switch.
        /// </summary>
        private bool AnalyseParam(string ligne_)
        {
            int t = ligne_.IndexOf(' ');
            // No space means no arguments: no name, append and confirm, accepted as valid.
            if (t == -1)
            {
                this.f_file = false;
                this.f_mode = false;
                this.f_confirm = true;
                return true;
            }
            // Everything after the directive word; the quoted name is located from here.
            ligne_ = ligne_.Substring(t).Trim();

            int idebutfilename = ligne_.IndexOf('\"');
            int ifinfilename = ligne_.LastIndexOf('\"');

            //recherche extraction filename dans la ligne_
            if (idebutfilename == -1)
            {
                this.f_file = false;

            }
            else
            {
                // A single quote gives the same first and last index, so the name has no closing
                // quote.
                if (ifinfilename == idebutfilename) return Set_Erreur(" absence du marqueur de fin ");
                this.FileName = ligne_.Substring(idebutfilename + 1, ifinfilename - idebutfilename - 1);
                // An empty pair of quotes is treated as no name, so the dialog is used at run
                // time.
                if (FileName.Length == 0) { this.f_file = false; }
                else
                {
                    // The last quote closes the name, so any quote left inside means three or more
                    // quotes were written.
                    if (FileName.IndexOf('\"') != -1) return Set_Erreur(" Erreur sur le filename ");
                    this.f_file = true;
                }
                //pour la suite on enleve filename de la ligne 
                ligne_ = ligne_.Remove(idebutfilename, (ifinfilename - idebutfilename + 1));
            }

            char[] delimit = { ' ' };
            // Each remaining token must be a known switch, compared in upper case; when
            // contradictory switches are given, the last one wins.
            string[] commutateur = ligne_.Split(delimit, StringSplitOptions.RemoveEmptyEntries);
            bool bp;
            foreach (string s in commutateur)
            {
                bp = false;

                if (s.ToUpper().CompareTo("/APPEND") == 0) { f_mode = __APPEND__; bp = true; }
                if (s.ToUpper().CompareTo("/OVERWRITE") == 0) { f_mode = __OVERWRITE__; bp = true; }

                if (s.ToUpper().CompareTo("/CONFIRM") == 0) { f_confirm = __CONFIRM__; bp = true; }
                if (s.ToUpper().CompareTo("/NOCONFIRM") == 0) { f_confirm = __NOCONFIRM__; bp = true; }

                if (s.ToUpper().CompareTo("/SELECT") == 0) { f_select = true; bp = true; }

                if (s.ToUpper().CompareTo("/AUTOSAVE") == 0) { f_autosave = true; bp = true; }

                if (s.ToUpper().CompareTo("/NOPREAMBULE") == 0) { f_checkpreambule = false; bp = true; }


                if (!bp) return Set_Erreur("commutateur erroné ");
            }
            return true;
        }

        /// <summary>
        /// construit l'indice binaire descriptif du mode
        /// </summary>
        /// <returns>l'indice binaire</returns>
        private int Build_ControlMode()
        {
            // Example: name given, overwrite, no confirm, preamble check on gives 1 + 2 + 32 = 35.
            int controlmode = 0;
            if (f_file) controlmode++;
            if (f_mode) controlmode += 2;
            if (f_confirm) controlmode += 4;
            if (f_select) controlmode += 8;
            if (f_autosave) controlmode += 16;
            if (f_checkpreambule) controlmode += 32;
            return controlmode;
        }
        /// <summary>
        /// décode l'indice binaire descriptif du mode
        /// </summary>
        /// <param name="controlmode_">l'indice binaire</param>
        private void Decode_ControlMode(int controlmode_)
        {
            // Inverse of Build_ControlMode; bits above 0x20 are ignored.
            f_file = ((controlmode_ & 0x01) != 0);
            f_mode = ((controlmode_ & 0x02) != 0);
            f_confirm = ((controlmode_ & 0x04) != 0);
            f_select = ((controlmode_ & 0x08) != 0);
            f_autosave = ((controlmode_ & 0x10) != 0);
            f_checkpreambule = ((controlmode_ & 0x20) != 0);

        }

        /// <summary>
        /// génère la commande $openfile équivalente, transmise lors de l'autosave
        /// </summary>
        /// <returns>la commande</returns>
        private string GenereCommande()
        {
            // Only non-default switches are written: append is omitted because it is what a reset
            // sets, and /AUTOSAVE is always added at the end.
            string ctx = "$openfile " + "\"" + this.FileName + "\"";
            if (this.f_mode == __OVERWRITE__) ctx += " /OVERWRITE ";
            if (this.f_confirm == __CONFIRM__) ctx += " /CONFIRM ";
            if (f_select) ctx += " /SELECT ";
            if (!f_checkpreambule) ctx += " /NOPREAMBULE ";
            ctx += "/AUTOSAVE";
            return ctx;
        }

        #region méthode check        
        private bool Is_GetFileInfo(string filename_)
        {
            // The FileInfo constructor is only used to see whether the path throws; each exception
            // kind gets its own message.
            Info_Erreur = "Erreur non répertoriée : contactez JD (fileinfo,MiShell_Files.Check)";

            try
            {
                System.IO.FileInfo t = new System.IO.FileInfo(filename_);
            }
            catch (System.Security.SecurityException)
            {
                return Set_Erreur("Vérifiez les droits d'accès ?");
            }
            catch (UnauthorizedAccessException)
            {
                return Set_Erreur("Vérifiez les autorisations d'accès ?");
            }
            catch (Exception) 
            {
                return Set_Erreur("Vérifiez la syntaxe du filename  ?");
            }
            return true;

        }
        private bool IsSyntaxOk(string filename_)
        {
            try
            {
                // Returns false when Path.GetExtension throws for the name; the value itself is
                // not used.
                string nomSansextension = System.IO.Path.GetExtension(filename_);
            }
            catch { return false; }
            return true;
        }
        private bool Is_ReadOnly(string filename_)
        {
            try
            {
                // Any exception here counts as not read-only, so Check lets the file through.
                System.IO.FileInfo fi = new System.IO.FileInfo(filename_);
                return fi.IsReadOnly;
            }
            catch {
                Debug("MiShell_Files.cs;Is_ReadOnly exception sur le 2éme FileInfo ");
                return false; }
        }
        private bool Is_FileExist(string filename_)
        {
            try
            {
                return (System.IO.File.Exists(filename_));
            }
            catch {return false;}
        }
        
        /// <summary>
        /// Mode 1 opens the dialog in the given file's folder with its name preselected; any other
        /// mode starts in the application folder with no name. CheckFileExists is off so a new name
        /// can be typed. On cancel, filename_ is left unchanged and false is returned.
        /// </summary>
        private bool Call_OpenFileDialog(ref string filename_,int mode_)
		{
			ofd.Title = "MiShell $openfile : séléction d'un fichier MiShell Data File";
            ofd.CheckFileExists = false;
            if (mode_ == 1)
            {
                ofd.InitialDirectory = System.IO.Path.GetDirectoryName(filename_);
                ofd.FileName = System.IO.Path.GetFileName(filename_);
            }else {
            ofd.InitialDirectory = System.Windows.Forms.Application.StartupPath;
            ofd.FileName = "";
            }
                    
			if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				filename_ = ofd.FileName ;
				return true;
			} else return false;
		}

        private bool Check(string filename_,ref bool fileexist_)
		{
           // Runs the checks in order and stops at the first failure. A missing file is accepted
           // because the writer will create it; an existing read-only file is refused.
           string filename = filename_.Trim();
            
            if (string.IsNullOrEmpty(filename)) return Set_Erreur("filename nul ou vide ?");
            if (!IsSyntaxOk(filename)) return Set_Erreur("filename incorrect : présence de caractére non valide ?");
            if (!Is_GetFileInfo(filename)) return false;//exception
              
            if (!Is_FileExist(filename))
            {
                fileexist_ = false;
            }
            else
            {
                if (Is_ReadOnly(filename)) return Set_Erreur("fichier en lecture seule ?");
                fileexist_ = true;
            }
        return true;
        }
        #endregion
        
        /// <summary>
        /// A single read of as many bytes as the marker; an unopenable file or a shorter read
        /// counts as no preamble.
        /// </summary>
        private bool Is_PreAmbule(string filename_)
        {
            System.IO.FileStream rd = null;
            bool check;
            try
            {
                rd = System.IO.File.OpenRead(filename_);
                check = true;
            }
            catch
            {
                check = false;
            }
			
            if (check)
            {		
                byte[] buffer= new byte[preambule.Length];
                int nombrelu = rd.Read(buffer, 0, buffer.Length);
                rd.Close();
				
                if (nombrelu == preambule.Length)
                {
                    for (int i = 0; i < nombrelu; i++)
                    {
                        if (buffer[i] != preambule[i]) return false;
                    }
                    return true;
                }
            } 
            return false;
        }
        #region methode runtime 
        /// <summary>
        /// Refuses when no open succeeded, then writes the text followed by CRLF when With_NewLine
        /// is set; an exception becomes an error message and false.
        /// </summary>
        private bool Write(string what_, bool With_NewLine)
        {
            if (!f_OpenFileSucceed ) return Set_Erreur( " ?! détection d'un $writefile sans un $openfile valide ");
            // The writer itself must exist too.
            if (!f_StreamIsCreate)  return Set_Erreur( " [$writefile] Défaut d'analyse : f_StreamIsCreate = false ");
	
            try { DataFileMiShell.Write ( what_ + ((With_NewLine) ? _nl_ : "") ); }
            catch (Exception exmsg) { return Set_Erreur( "[$writefile] Exception = " + exmsg.Message ); }
            return true;
        }

        #endregion
        #endregion
        /// <summary>
        /// appelé par le compilateur
        /// </summary>
        /// <param name="ligne_">la ligne provenant du script</param>
        /// <param name="filename_">stocké dans le labels.labels</param>
        /// <param name="controlmode_">un indice binaire descriptif </param>
        /// <returns></returns>
        internal bool Compile_Open(string ligne_, ref string filename_, ref int controlmode_)
        {
            // Resets first so switches from a previous $openfile line do not leak into this one.
            Init_MiShellFile();
            if (AnalyseParam(ligne_) == false) return false;
            
            // An empty name is returned when no quoted name was given, and bit 0x01 is then clear.
            filename_ =  ((f_file) ? FileName : "");
            controlmode_ = Build_ControlMode();

            return true;
        }

        /// <summary>
        /// s'execute avant la demande de confirmation 
        /// </summary>
        /// <param name="filename_"> le filename recupère dans la compil openfile</param>
        /// <param name="controlmode_">le controlmode  recupère dans la compil openfile</param>
        /// <param name="numeroDeligne_"> le numero de ligne $openfile</param>
        /// <param name="NeedConfirm_">true si demande confirmation requise avant del'openfile</param>
        /// <returns></returns>
        internal bool RunTime_OpenBeforeConfirm(string filename_, int controlmode_, int numeroDeligne_, ref bool NeedConfirm_)
        {
            // Decodes the stored mode back into the flags before they are used below.
            NumeroLigne = numeroDeligne_;
            Decode_ControlMode(controlmode_);

            //récupération du filename
            if (!f_file)
            {   
                // Picking a file in the dialog stands for the confirmation, so none is requested
                // afterwards.
                f_confirm = __NOCONFIRM__;
                if (Call_OpenFileDialog(ref filename_, 0))
                {
					FileName = filename_;
                } else {return Set_Erreur("absence de fichier MiShell Data File : !");}
            }
            else //le script ou le résultat du Label fournit un nomde fichier)
            {
                if (f_select)
                {
                    f_confirm = __NOCONFIRM__;
					// Example: mesures becomes mesures.MiShell_df, so the dialog preselects a
					// data-file name.
					if (!System.IO.Path.HasExtension(filename_)) filename_ += ".MiShell_df";
                    if (Call_OpenFileDialog(ref filename_, 1))
                    {
                        FileName = filename_;
                    } else { return Set_Erreur("l'opération OPENFILE n'a pas été confirmée !"); }
                }
                else
                {
                    FileName = filename_;
                }

            }

            // Fills f_FileExist; for a missing file, the preamble check below is skipped.
            if (!Check(FileName, ref f_FileExist)) return false;

            f_ExtIsMiShell_DF = ( System.IO.Path.GetExtension(FileName).ToUpper().CompareTo( Ext_MishellDF.ToUpper() ) == 0 );

            // An existing file without the data-file extension must start with the marker, unless
            // /NOPREAMBULE was given.
            if ( (f_FileExist)  && (!f_ExtIsMiShell_DF ) )
            {

                if (this.f_checkpreambule == true)
                {
                    if (!Is_PreAmbule(FileName)) return Set_Erreur("fichier MiShell Data File : absence de préambule : opération annulée");
                }
                
            }

			// NeedConfirm_ is only ever set to true here; otherwise the caller's value stays as it
			// was.
			if (f_confirm) { 
            NeedConfirm_ = true; 
            }
			return true;
       
        }

        /// <summary>
        /// s'execute après la demande de confirmation 
        /// </summary>
        /// <returns></returns>
        internal bool RunTime_OpenAfterConfirm()
        {

            // Call only after RunTime_OpenBeforeConfirm succeeded, since it relies on FileName and
            // the flags set there.
            bool CreationFile;
            try
            {
                // Opening with append = !f_mode keeps the overwrite bit and the writer's append
                // flag in step. A file still open from an earlier $openfile is closed first.
                CloseFile();
                // With append true, StreamWriter creates a missing file or adds to an existing
                // one; with false, it truncates or creates.
                DataFileMiShell = new System.IO.StreamWriter(this.FileName, !this.f_mode );
                CreationFile = true;
                f_StreamIsCreate = true;
            }
            catch (Exception exmsg)
            {
                CreationFile = false;
                Set_Erreur("exception  " + exmsg.Message );
            }
	
            if (CreationFile)
            {
                //que si c'est un fichier complétement nouveau (ou écrasé par /OVERWRITE) et l'extension n'est pas concernée
                if (!f_FileExist || f_mode)
                {
                    // The header goes into a new or overwritten file only when its extension is
                    // not the data-file extension, so the next run's preamble check accepts it.
                    if (!f_ExtIsMiShell_DF)
                    {
                        try
                        {
                            DataFileMiShell.WriteLine("//MiShell_DF");
                        }
                        catch
                        {
                            CreationFile = false;
                        }
                    }
                }

            }
            // Write checks this flag; a failed header write also leaves the open as failed.
            f_OpenFileSucceed = CreationFile;

            // The notification is sent whether or not opening succeeded, as long as /AUTOSAVE was
            // set.
            if (f_autosave)
            {
                if (PtrNotifyAutoSaveFn != null) PtrNotifyAutoSaveFn(NumeroLigne, GenereCommande());
            }
			return CreationFile;
        }

        /// <summary>
        /// Adds a line break by default; same result and error handling as Write.
        /// </summary>
        internal bool RunTime_Write(string what_, bool With_NewLine = true)
        {
            return Write(what_, With_NewLine);

        }

    }
}
