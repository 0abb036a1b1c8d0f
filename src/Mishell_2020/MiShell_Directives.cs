using System;

//  MiShell-Devenv-2017 -- Outil de dépannage pour l'aide aux tests de cartes électroniques --


namespace  DaldeTia.MiShell_2020
{
	public class MiShell_Directives
	{
        /// <summary>
        /// Type énuméré des directives mishell, descripteur associé à chaque directive pour simplifier l'analyse de script..
        /// </summary>
        public enum _Directive_
		{
			/// <summary>
			/// The order of members must match the Liste strings one by one, because
			/// ScanForDirective turns a position in Liste into the member name at the same
			/// position.
			/// </summary>
			_inutile_ = 0,
			_clearjournal_,                   //Journal.Clear()
			_savejournal_,                    //Journal.Save()					// CANCELED
			_stoponerror_,                    //IsStopOnError = true
			_continueonerror_,                //IsStopOnError = false
			_stop_,                           //SetRun(false)
			_end_,                            //= fin de l'interpretation de script.
			_diffrep_,                        //SetTypeDiff() CANCELED
			_allrep_,                         //SetTypeDiff()  CANCELED
			_pause_,                          //BtRUN_Click()
			_return_,                         //Retour à la routine appelante
			_timeON_,                         //Timer
			_timeOFF_,                        //Timer
			_XetatON_,                        //Journal.StateON()                    
			_XetatOFF_, //Journal.StateOFF()   
			_label2021_, //verif syntaxe d'un label                     
			_goto_,                           //saut sans retour
			_call_,                           //saut avec pile de retour.
			_send_,                           //Send(string.x1x2x3=commandetobesend	)
			_delay_,                                  //nombre en milliseconde.

			_delayALL,                 // delay en milliseconde  $delayall xx


			_count_,                      //définition d'un compteur
			_ifnotcount_, //test count.
			_djnz_,		//test sur 	count																	
			_ifrepis_,    //Mishell_res.iClass
			_ifrepisnot_, //MiShell_res.iCLass
			_if_,       //"$if" on test
			 _journal_ ,        //si CR alors journal.breakline();avec !0d
			 _journalNOCR_,     //idem JOURNAL++plus $OUTJNL
			 __journalNOCR__,
			_message_,                              // (label,message+copyclp)
			_input_,                      //(param: copyclipboard(&00) =>var)
			_comsetting_, //SetCom();("&00");CANCELED
			_set_,                        //set labelname;param
			_openfile_, //$OPENFILE string.pattern
			_writefile_, _writelnfile_, _closefile_, _nop_,    //ne fait rien 
			_run_, _runprog_, _include_, _exit_,
			_entete_, _startfrom_,    	//Entete d'affichage (message + journal)
			 _start_, _load_,	//mise a jour technique du $load
			_download_,  _label_ ,        //numeroDeligne  numerodeligne

			_unknow,

			//pour compatibilité mishell1
			_commande,
			_multicommande,
			_repeatcommande,

			//données techniques
			_dmac, _baudrate, _timeout,

			//données monitoring
			_MacroExpertMac, _mac23, _mac34,

			//version2017
			_affectation_,

			_breakpoint,

			// lignes @ ! ( ? et textes des boîtes de dialogue
			_variable_, _expression_, _tableau_, _if_instruction_,
			_dialogbox_rep_send_, _dialogbox_rep_send_key_, _dialogbox_send_, _dialogbox_send_key_,

			//pour jalonner l'execution lors de l'éditorisation	(affichage des erreurs de syntaxes), ce code doit être situé en fin de liste, car il s'agit du premier code virtuel
			_ErreurScript, _AfterLastLine, _ErreurCompile, _allisdone

			
		}
        /// <summary>
		///  cette liste sert à identifier une action mishell, son ordre suit celui de la liste enumérée des constantes MiShell "_Directive"
		/// </summary>
		private readonly string[]
		Liste =
		 { "$commentaire",
            "$clearjournal",            
            "$savejournal",             
            "$stoponerror",             
            "$continueonerror",         
            "$stop",                    
            "$end",                     
            "$diffrep",                 
            "$allrep",                  
			"$pause",                    
			"$return",                   
			"$time",                     
			"$notime",                   
			"$printxetat",               
			"$noprintxetat",             
			"$label ",                    
			"$goto ",                     
			"$call ",                     
			"$send ",                     
			"$delay ",                    
			"$delayALL",
			"$count ",                    
			"$ifnotcount ",               
			"$djnz ",         
			"$ifRepIs ",             
			"$ifRepIsNot ",          
			"$if ",					
			"$journal",      
			"$outputjournal ",                
			"$outjnl ",
			"$message ",                  
			"$input ",                    
			"$comsetting ",              
			"$set ", 
			"$openfile","$writefile","$writelnfile","$closefile", "$nop",   			
			"$run ", 
			"$runprog ", 
			"$include ", 
			"$exit",             					
			"$entetejournal",
			"$start ","$start", 
			"$load","$download",
			};
        string[] _ListeEnum;

		/// <summary>
		/// 	utiliser pour des directives à parametre (09/2020)
		/// </summary>
		public string[] DirectiveS
        {
            get { char[] delimit = { '~' }; return ListeDesDirectiveMiShell().Split(delimit); }
		}

        public MiShell_Directives()
        {
            _ListeEnum = Enum.GetNames(typeof(_Directive_));
        }

        /// <summary>
        /// Analyse et descompositoin en instruction mishell d'une ligne source fournit par le script utilisateur.
        /// attention , les instructions de topologie sont a proirisé pour noter une erreur,si deux instructions communes existent, par exemple $out et $outjnl, la premiere erreur est rencontrée en premier dans la liste
        /// description d'un label de la synatax $label nomLabel:,  meme convention que visual basic.
        /// </summary>
        /// <param name="ligneToCheck_">une ligne du fichier script</param>
        /// <returns>une directive reconnue</returns>
        public _Directive_ ScanForDirective(string ligneToCheck_)
		{
			int i = 0;
			foreach (string x in Liste)
			{
			    // The first prefix that matches wins, so a longer directive must come before any
			    // shorter directive that is its prefix; the trailing spaces also keep, e.g.,
			    // "$label " from matching "$labelx".
			    if (ligneToCheck_.IndexOf(x, StringComparison.OrdinalIgnoreCase) == 0) //test tolerAt case
				{
                    return ((_Directive_)(Enum.Parse(typeof(_Directive_), _ListeEnum[i])));  
				}
				i++;
			}
			int tmp1 = (ligneToCheck_.IndexOf(' '));
			int tmp2 = (ligneToCheck_.IndexOf(':'));

			// With no directive found, a colon before any space, or with no space at all, makes
			// the line a label.
			if (tmp2 == -1) return _Directive_._unknow ;
			if (tmp1 == -1) return _Directive_._label_;
			if (tmp1 > tmp2) return _Directive_._label_;
			return _Directive_._unknow;
			
		}

		/// <summary>
		/// retourne la liste des directives séparées par '~'
		/// </summary>
		public string ListeDesDirectiveMiShell()
        {
            string r = "";
            foreach (string t in Liste) r += t+"~";

                // The DirectiveS list also gets keywords such as goto, $then and $else, which have
                // no Directive member.
                r += "goto~";
                r += "$then~";
                r += "$else";

            return r;
        }
	}
}
