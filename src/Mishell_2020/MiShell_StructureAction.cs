using System;
using System.Collections.Generic;
using System.Linq;


namespace DaldeTia.MiShell_2020
{
    public class MiShell_StructureAction
    {
        public const int __GET_VISUEL__ = 0;
        public const int __GET_DATA1__ = 1;
        public const int __GET_DATA2__ = 2;
        public const int __GET_DATA3__ = 3;

        /// <summary>
        /// UN ELEMENT DE LA LISTE .
        /// </summary>
		public class Element_Action
        {   
            public Element_Action(MiShell_Directives._Directive_ WhatToDo_)
            {
				Init( -1, WhatToDo_, -1, -1, -1);

            }
			
            public Element_Action(MiShell_Directives._Directive_ action_, int refvisu_)
            {
				Init( refvisu_, action_, -1, -1, -1);

            }

			/// <summary>
			/// cette methode permet dans un premier temps d'unifier le code du MiShell2.0, dans le but de préparer vers le Mishell3.0 de grouper les directives identiques
			/// </summary>
			/// <param name="_refvisu"></param>
			/// <param name="_whattodo"></param>
			/// <param name="_cmp"></param>
			public Element_Action(int _refvisu, MiShell_Directives._Directive_ _whattodo, int _cmp, int _cmp2 = -1)
			{
				Init(_refvisu, _whattodo, _cmp, _cmp2, -1);
			}

			
			public Element_Action(int refvisu_, MiShell_Directives._Directive_ whattodo_, int data1_, int data2_, int data3_)
            {
				Init( refvisu_, whattodo_, data1_, data2_, data3_);
            }
            

            /// <summary>
            /// Action (Un code equivalent à une commande de la syntaxe ScanDirective ou plus spécialement Identifier()
            /// </summary>
            public MiShell_Directives._Directive_ WhatTodo
            {
                get { return Action; }
                set { Action = value; }
            }
            /// <summary>
            /// le premier champ descriptif de l'action
            /// </summary>
            public int Parametre_1
            {
                get { return Data_1; }
                set { Data_1 = value; }
            }
            
            /// <summary>
            /// le deuxiéme champ descriptif de l'action 
            /// </summary>
            public int Parametre_2
            {
                get { return Data_2; }
                set { Data_2 = value; }
            }

            /// <summary>
            /// le troisième champ descriptif de l'action 
            /// </summary>
            public int Parametre_3
            {
                get { return Data_3; }
                set { Data_3 = value; }
            }

            
            /// <summary>
            /// champ de stockage du descripteur (index),permet chaque debut de script,  de retrouver la ligne dans le texte du script, afin de familier l'utilisateur final
            /// </summary>
            public int Visuel
            {
                get { return Idx_Visuel; }
            }

            public bool IsActionUtile
            {
                get { return (CodeAction != 0); }
            }

			/// <summary>
			/// cle de l'info visuel
			/// </summary>
			private int Idx_Visuel;

			/// <summary>
			/// Action équivalent à une commande MiShell
			/// </summary>
			private MiShell_Directives._Directive_ Action;
			/// <summary>
			/// traduit action~ =>Code
			/// </summary>
			private int CodeAction;
			/// <summary>
			/// paramétré de l'instruction principale de $action
			/// </summary>
			private int Data_1 = 0;
			private int Data_2 = 0;
			private int Data_3 = 0;


			/// <summary>
			/// pour les paramétres complémentaires.
			/// </summary>
			protected void Init( int _refvisu, MiShell_Directives._Directive_ _whattodo, int data1_, int data2_ = -1, int data3_ = -1)
			{
				Idx_Visuel = _refvisu;
				Action = _whattodo;
				// CodeAction is the integer of the directive, so _inutile_ (0) marks an element
				// that does nothing.
				CodeAction = ((int)_whattodo);
				Data_1 = data1_;
				Data_2 = data2_;
				Data_3 = data3_;				
            }

			public override string ToString()
			{
				string d3 = Data_3 != -1 ? Data_3.ToString() : "";
				string d2 = Data_2 != -1 ? Data_2.ToString() : "";
					   string d1 = Data_1 != -1 ? Data_1.ToString() : "";
				return Idx_Visuel + " " + Action.ToString() + " " + d1 + " " + d2 + " " + d3 ;
			}
		}

		//--------------------STRUCTURE_ACTION------------------------------------------
		
		//la classe

		private List<Element_Action> Liste;
		private Element_Action Elt;

		/// <summary>
		/// compteur provisoire pour l'analyse du code
		/// </summary>
		private int Data_Index;
        /// <summary>
        /// Retourne le nombre d'element dans la pile
        /// </summary>
        /// <returns></returns>
        public int Count         {         get         {         return Liste.Count;         }         
        }


		/// <summary>
		/// constructeur
		/// </summary>
		public MiShell_StructureAction()
        {
			Liste = new List<Element_Action>();
			Data_Index = 0;
        }
        private void Add(MiShell_Directives._Directive_ Action_)
		{
			Liste.Add(new Element_Action(Action_));
			Data_Index++;
		}

		private void Add(MiShell_Directives._Directive_ Action_, int Visuel_)
		{
			Liste.Add(new Element_Action(Action_,Visuel_));
			Data_Index++;
        }

		/// <summary>
		/// generalisé les parametres de la commande actuelle en memoire.
		/// </summary>
		/// <param name="Visuel_">le num de ligne du fichier source</param>
		/// <param name="Action_">l'action à effectuer</param>
		/// <param name="Data1_">un complément d'informationaction</param>
		/// <param name="Data2_">un complément d'information action</param>
		private void Add(int Visuel_, MiShell_Directives._Directive_ Action_, int Data1_, int Data2_=-1)
		    {
			Liste.Add(new Element_Action(Visuel_, Action_, Data1_, Data2_));
			Data_Index++;
        }

		/// <summary>
		/// Generalisé les parametre de la commande en memoire
		/// </summary>
		/// <param name="Visuel_">le no de ligne du script</param>
		/// <param name="Action_">l'action à executer</param>
		/// <param name="Data1_">un complement d'info d'action</param>
		/// <param name="Data2_">complement d'info</param>
		public void Add(int Visuel_, MiShell_Directives._Directive_ Action_, int Data1_, int Data2_, int Data3_=-1)
		{
			Liste.Add(new Element_Action(Visuel_, Action_, Data1_, Data2_, Data3_));
			Data_Index++;
		}

        /// <summary>
        /// Renvoi la commande.
        /// </summary>
        /// <param name="Index">Num du  pointeur d'exec.</param>
        /// <returns></returns>
		public MiShell_Directives._Directive_ this[int Index]
		{
			get
			{
				// Out-of-range indexes give _unknow rather than throwing.
				if (Index>=0 & Index <Liste.Count)
				{
					return Liste[Index].WhatTodo;
                }
                return MiShell_Directives._Directive_._unknow;
            }
        }

        
		//INTERFACE PUBLIC D'ACCES A LA LISTE

        /// <summary>
        /// Retourne un element de la liste, Index est le numero de l'instruction dans la pile.
		/// WhatToDo informe si on veut les variables associées à commande est à executer.
        /// </summary>
		
        public int this[int Index, int WhatToDo]
		{
			get
			{
				if (Index >= 0 & Index < Liste.Count)
				{
                    switch (WhatToDo)
					{
					case MiShell_StructureAction.__GET_DATA1__:
						return Liste[Index].Parametre_1;

					case MiShell_StructureAction.__GET_DATA2__:
						return Liste[Index].Parametre_2;

                    case MiShell_StructureAction.__GET_DATA3__:
						return Liste[Index].Parametre_3;

					default:
						return Liste[Index].Visuel;
					
					}
				}
				// -1 is also the value stored for an unused data field, so it cannot tell "out of
				// range" from "empty".
				return -1;
            }
        }

		/// <summary>
		/// retourn la classe avec ses valeurs visuel,data1,data2 et l'action encours
		/// </summary>
		/// <param name="Index"></param>
		/// <param name="Astuce"></param>
		/// <returns></returns>
		public Element_Action this[int Index, string Astuce]
		{
			get
			{ 
				if ((Index >= 0) & (Index < Liste.Count))
				{
					return Liste[Index];
				}
				// Returns a new _unknow element instead of null, so callers can always read its
				// fields.
				return new Element_Action(MiShell_Directives._Directive_._unknow);
			}
		}

		/// <summary>
		/// appelé lors d'un Get point dont il n'y a pas d'action
		/// </summary>
		/// <param name="Index_"></param>
		/// <returns></returns>
		public Element_Action Find(ref int Index_)
		{
			if (Index_ >= 0 & Index_ < Liste.Count)
			{
				// Moves Index_ forward to the first element with a real action; with none left,
				// Index_ ends at Count and _unknow is returned.
				while (Index_ < Liste.Count)
                {
					if (Liste[Index_].IsActionUtile)
                    {
						return Liste[Index_];
                    }
						Index_++;
				}
			}
			return new Element_Action(MiShell_Directives._Directive_._unknow);
		}

		public Boolean Find_FirstUtile(int index_)
        {
			if (index_ >= 0 & index_ < Liste.Count)
			{
				int j = index_;
				while (j < Liste.Count)
                {
					// True as soon as an element from index_ on has a real action.
					if (Liste[j].IsActionUtile)
					{
						return true;
                    }
					else j++;
				}
					
			}
			return false;
		}
       
		public Element_Action Pop()
		{
			// Reads the first element without removing it; Release does the removal.
			Elt = Liste[0];
            return Elt;
		}
        /// <summary>
        /// teste la non vacuité de la liste
        /// </summary>
        /// <returns></returns>
        public bool IsNotEmpty() => Count != 0;
        

		public void Release()
		{
			if (Liste.Count != 0) {
				Liste.RemoveAt(0);
                Data_Index--;
			}
		}

		/// <summary>
		/// Rensigne sur l'action ( attention la notion de stack est utiliser avec un semantique toute particuliere , il n'utilise pas les objet class(class enfant de cclass element ission
		/// </summary>
		/// <param name="Astuce"></param>
		/// <param name="Index"></param>
		/// <returns></returns>
		public string this[string Astuce, int Index]
		{
			get
			{
				if (Index >= 0 & Index < Liste.Count)
				{
					return Liste[Index].ToString();
				}
				return "out of range";
			}
		}
            
        
        /// <summary>
        /// efface toutes les actions en memoire
        /// </summary>
        public void Reset()
        {
            Liste.Clear();
            Data_Index = 0;
        }
        
		public int Index { get => Data_Index; set => Data_Index = value; }
    }

}
