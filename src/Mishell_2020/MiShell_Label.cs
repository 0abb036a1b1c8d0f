using System;
using System.Collections.Generic;
using System.Linq;


namespace DaldeTia.MiShell_2020
{
    public class MiShell_Label
    {
        /// <summary>
        /// structure interne à la classe de gestion d'un label.
        /// </summary>
        private class Label_Descripteur
        {
            /// <summary>
            /// The define line 0 means "not defined", so a label can never be defined on line 0.
            /// </summary>
            private string name;
            private int idx_define;
            private string idxs_call;
            private string idxs_doublon;

            public string Name
            {
                get { return name; }
                set { name = value; }
            }
            public int DefineAction
            {
                get { return idx_define; }
                set { idx_define = value; }
            }
            public string RefListe
            {
                get { return idxs_call; }

            }
            public string RefDoublon
            {
                get { return idxs_doublon; }

            }

            public bool IsAlreadyDefine
            {
                get { return (DefineAction != 0); }
            }

            /// <summary>
            /// References and duplicates are stored as text with each number followed by "_", e.g.
            /// "12_40_".
            /// </summary>
            public void AddReference(int _ref) { idxs_call = idxs_call + _ref.ToString() + "_"; }
            public void AddDoublon(int _ref) { idxs_doublon = idxs_doublon + _ref.ToString() + "_"; }

            /// <summary>
            /// Label names are compared case-insensitively.
            /// </summary>
            public bool IsItMe(string template_) { return Name.ToLower() == template_.ToLower(); }

            public override string ToString() { return String.Format("{0} | {1} | {2} ", Name, DefineAction, idxs_call);}
           
            public Label_Descripteur(string label_) {      //constructeur
                this.Name = label_;
                this.DefineAction = 0; //pas defini au départ.
                idxs_call = string.Empty;
                idxs_doublon = string.Empty;
            }
        }
        /// <summary>
        /// la liste des labels
        /// </summary>
        List<Label_Descripteur> liste;
        
        /// <summary>
        /// le jeu de caractère accepté pour le nom des labels
        /// </summary>
        private readonly DaldeTia.MiShell_CaractereSet.MiShell_CharSet LabelcharSet;
        
        
        /// <summary>
        /// constructeur
        /// </summary>
        /// <param name="CharSet_">une copie CharSet mais d'un theme parametré dans Verif_LesLabels()</param>
        public MiShell_Label(DaldeTia.MiShell_CaractereSet.MiShell_CharSet CharSet_)
        {
            LabelcharSet = CharSet_;
            liste = new List<Label_Descripteur>();
        }
        /// <summary>
        /// retourne le nom du labels pour une position dans la liste des labels
        /// </summary>
        /// <param name="LabelIndex_">la position dans la liste des labels</param>
        /// <returns>le nom</returns>
        public string WhoIAm(int LabelIndex_)
        {
            // Out-of-range indexes return a text marker instead of throwing.
            if ((LabelIndex_ < 0) | (LabelIndex_ > Last)) return "??? voir JD";
            return liste[LabelIndex_].Name;
        }

        /// <summary>
        /// verifie l'existance d'un Label en retourne l'index dans la liste des labels et un booleen 
        /// 
        /// </summary>
        /// <param name="LabelName_">le nom du label</param>
        /// <param name="index_">pour retour de l'index du Label du Mishell_Label </param>
        /// <returns>true : yes il existe</returns>
        public bool Exist(string LabelName_,ref int index_)
        {
            int r;
            // A name containing "~@#" carries the line number itself; the number is parsed and the
            // list is not searched.
            if (LabelName_.Contains("~@#")) //cas particulier ne pas verifier si les $label sont dans la liste sinon il y a une incoherence car le numéro de ligne est fourni en runtime
            {              
                string res= LabelName_.Replace("~@#", " ").Trim();
                if (string.IsNullOrEmpty(res)) { return false; }
                          if (!( Int32.TryParse(res, out index_))) return false;
                          return true;
		
			} else {
            r = Find(LabelName_.Trim());
            if (r != -1)
            {
                int defineligne = FindDefineLigne(r);
                // A label that is only referenced has define line 0 and counts as not existing.
                if (defineligne != 0)
                {
                    index_ = defineligne;
                    return true;
                }
            }
            return false;
			}
		
        }
         
		public void Clear() { liste.Clear(); }

        /// <summary>
        /// le nombre de label référencé (définit ou utiliser)
        /// </summary>
        /// <returns>le nombre de label référencé</returns>
        public int Count {get {return liste.Count;}}
        /// <summary>
        /// le dernier de la liste des labels
        /// </summary>
        public int Last { get { return liste.Count - 1; } }

        /// <summary>
        /// décodage de l'action associée à un label, 0 =>le label est non defini
        /// </summary>
        /// <param name="LabelIndex_">l'index du label decodé</param>
        /// <returns>0= non definit; autre =>le numéro de la ligne de Define</returns>
        public int FindDefineLigne(int LabelIndex_)
        {
            if ((LabelIndex_ < 0) | (LabelIndex_ > Last)) return 0;
            return liste[LabelIndex_].DefineAction;
        }

        /// <summary>
        /// la ligne à analyser fournit un Label valide (return=true) sinon return false
        /// </summary>
        /// <param name="_Laligne">la ligne à verifier</param>
        /// <param name="_LabelName">le nom du label trouvé</param>
        /// <returns>true s'il s'agit d'un Label+condition_correcte;false s'il n'y a  pas de label</returns>
        public bool ScanForLabel(string _Laligne, ref string _LabelName)
        {
            string LaLigne = _Laligne.Trim();
            
            int l = LaLigne.Length;
            if (string.IsNullOrEmpty(LaLigne)) return false;

            // A signed integer such as +3 or -2 is a relative jump and is accepted without the
            // charset check.
            if ((LaLigne[0] == '-') | (LaLigne[0] == '+'))
            {
                int offsetligne = 0;
                if (Int32.TryParse(LaLigne, out offsetligne))
                {
                    _LabelName = LaLigne;
                    return true;
                }
                else return false;
            }

            // The appended '~' stops the scan at the end of the line, provided '~' is not in the
            // label charset.
            LaLigne = LaLigne + '~'; //necessite pour envisager un caractére finale
            _LabelName = string.Empty;
            bool finboucle = false;
            int i = 0;
            while (!finboucle)
            {
                if (!LabelcharSet.IsCharInSet(LaLigne[i]))
                {
                    finboucle = true;
                }
                else
                {
                    i++;
                }
            }

            if (i != 0) //detection de fin de ligne
            {
                _LabelName = LaLigne.Substring(0, i);
                // Only a line made entirely of label characters is a label; any trailing character
                // rejects it.
                if (_LabelName.Length == l) { 
                return true; }
            }
        return false;
        }

        /// <summary>
        /// un compte rendu sous forme de tableau, la premiere colonne est le nom du label, la deuxiéme colonne est sa ligne de définition)
        /// </summary>
        /// <param name="index"></param>
        /// <param name="DisplayRelatif"></param>
        /// <returns></returns>
        public string[] Row(int index, bool DisplayRelatif)
        {
            string[] r = new string[4];
            Label_Descripteur x = liste[index];

            // Labels generated from relative +n/-n jumps are hidden unless DisplayRelatif is true.
            bool IsNumeroDeLabel = x.Name.Contains("mishell_JD_L");
            bool Visu = true;

            if (!DisplayRelatif)
            {
                if (IsNumeroDeLabel) Visu = false; //Cancel
            }
            if (Visu)
            {
                r[0] = x.Name;
                r[1] = x.DefineAction.ToString();
                r[2] = x.RefListe;
                r[3] = x.RefDoublon;
                return r;
            }
            else return null;
        }

        /// <summary>
        /// interface d'acces à la liste des labels ( la liste des labels est privée), cette methode est utilisée par label.watch.fill
        /// </summary>
        /// <param name="index"></param>
        /// <param name="notused">inutile </param>
        /// <returns></returns>
        public string this[int index, string notused] {
            get { return liste[index].Name; }
        }
        /// <summary>
        /// gestion de la liste des labels: définition (define) ,  et les appels  (xxxif...,goto,call..(Reference) et  les erreurs de labellisation.
        /// </summary>
        /// <param name="LabelName_"></param>
        /// <param name="DefLigne_"></param>
        /// <param name="RefLigne_"></param>
        /// <returns></returns>
        public int Update(string LabelName_, int DefLigne_, int RefLigne_)
        {
            string labelisation=NormaliseLabel( LabelName_,ref DefLigne_,ref RefLigne_ );
            int idx = FindOrCreate(labelisation);
            // When both lines are given, a duplicate definition is recorded but the index is still
            // returned; only the partial path reports -2.
            if ((DefLigne_ != 0) & (RefLigne_ != 0))
            {
                Define(idx, DefLigne_);
                Reference(idx, RefLigne_);
                return idx ;
            }
            //partiel pour utilisation possible dans detailfile par exemple
            int ierr=0;
            if (DefLigne_ != 0) { ierr = Define(idx, DefLigne_); }
            if (RefLigne_ != 0) { Reference(idx, RefLigne_); }
            return (ierr == 0)? idx : -2;
        }
        /// <summary>
        /// associé à l'innovation +-n, on traduit cette écriture comme un numero de ligne relatif
        /// </summary>
        /// <param name="LabelName_">le nom soumis (dans notre cas +-n)</param>
        /// <param name="DefineLigne_">si +-n le numéro de ligne est modifiée</param>
        /// <param name="ReferenceLigne_">utile uniquement au calcul de DefineLigne</param>
        /// <returns>le nom normalisé </returns>
        private string NormaliseLabel(string LabelName_,ref int DefineLigne_,ref int ReferenceLigne_)
        {
            string  normaliselabel = LabelName_.Trim();
            char[] trimarg={'$',' ',':'};
            normaliselabel=normaliselabel.Trim(trimarg);

            // A relative name becomes an absolute generated label, e.g. -2 referenced at line 10
            // gives define line 8 and name mishell_JD_L00008.
            if ((normaliselabel.IndexOf('+') == 0) | (normaliselabel.IndexOf('-') == 0))
            {
                int ofs;
                // If the parse fails, ofs is 0 and the label points at its own referencing line.
                Int32.TryParse(normaliselabel, out ofs);
                DefineLigne_ = ReferenceLigne_ + ofs;
                normaliselabel = "mishell_JD_L" + DefineLigne_.ToString("D5");
            }
            return normaliselabel;
        }

        /// <summary>
        /// recherche par  nom, s'il le trouve il retourne sa position, sinon il le cree
        /// </summary>
        /// <param name="LabelName_">nom du label à rechercher</param>
        /// <returns>le numero dans la liste chainée</returns>
        private int FindOrCreate(string LabelName_)
        {
            if (Count != 0)
            {
                int j = -1;
                foreach (Label_Descripteur c in liste)
                {
                    j++;
                    if (c.IsItMe(LabelName_))
                    {
                        return j;//tadaa il a le trouvé, il connais sa position
                    }
                }
            }
            liste.Add(new Label_Descripteur(LabelName_));
            return Last;
        }
        

        /// <summary>
        /// recherche d'un nom de label et retourne (-1 et pas d'affect si non trouvé, l'index sinon)
        /// </summary>
        /// <param name="LabelName_">le nom du label </param>
        /// <returns>-1 si non trouve, l'index sinon</returns>
        private int Find(string LabelName_)
        {
            if (Count != 0)
            {
                int j = -1;
                foreach (Label_Descripteur c in liste)
                {
                    j++;
                    if (c.IsItMe(LabelName_))
                    {
                        return j;//tadaa il a le trouvé, il connais sa position
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// attention le label a t'il déjà été definit ?
        /// </summary>
        /// <param name="IndexLabel_">l'index du label à definire </param>
        /// <param name="NumeroLigne_">le numéro de la ligne oùil est reférencé </param>
        /// <returns>0 s'il n'y a pas eu d'erreur sinon -2</returns>
        private int Define(int IndexLabel_, int NumeroLigne_)
        {

         // The first definition wins; any later one only adds its line to the duplicate list.
         int deblignereferencement =  liste[IndexLabel_].DefineAction;
            if (deblignereferencement == 0)
            {
                liste[IndexLabel_].DefineAction = NumeroLigne_;
                return 0;
            } else
            {
                liste[IndexLabel_].AddDoublon(NumeroLigne_);
                return -2; 
            }
        }

        /// <summary>
        /// lien le label à sa ligne de référencement.
        /// </summary>
        /// <param name="IndexLabel_">le numéro de l'elt de la liste</param>
        /// <param name="NumeroLigne_">la ligne du fichier script (source code)</param>
        private void Reference(int IndexLabel_,int NumeroLigne_)
        {
            liste[IndexLabel_].AddReference(NumeroLigne_);
        }
        



    }
}
