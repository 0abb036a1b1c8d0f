/*
 * Recognizes operators at the front of an expression line and evaluates them on boxed values.
 * Build_Descripteur splits FullListe into 21 entries, each holding the operator text, flag letters
 * and an apply number, and fills parallel arrays indexed by entry position. The constructor then
 * adds every operator character to a MiShell_CharSet, so a line can be tested on its first
 * characters. Extract finds the entry at the start of the line, cuts it off and returns its
 * position. Apply takes such a position, looks up the apply number and picks the computation for
 * int, float or string operands. UnIndex is a cursor shared by Build_Descripteur, the Extract
 * helpers and DebugListe; the first three set it back to 0 before walking.
 */
using System;
using DaldeTia.MiShell_CaractereSet;

namespace DaldeTia.Mishell_OperateurAndType
{
    public class MiShell_OperateurAndType
    {
        /// <summary>
        /// Cursor into the per-operator arrays; Extract and Apply do not depend on the value it
        /// holds between calls.
        /// </summary>
        private int UnIndex;

        /// <summary>
        /// Holds every character that appears in an operator, so a line whose first character is
        /// not in it is rejected before the list is walked.
        /// </summary>
        private MiShell_CharSet myCharSet;

        /// <summary>
        /// Entries are separated by '_', and each is "text flags number". Flag letter U sets
        /// Unaire, B Binaire, S Simple, C Combine, O Operation and L Logique, while D sets both
        /// Unaire and Binaire. The number becomes ApplyIndex, which Apply switches on.
        /// </summary>
        private string FullListe = "+ DSO 01_- DSO 02_/ DSO 03_* BSO 04_% BSO 05"
                                  + "_& BSL 06_| BSL 07_^ BSL 08_< BSL 09_> BSL 10_! USO 11_<< BCO 12_>> BCO 13_== BCL 14_!= BCL 15_<= BCL 16_>= BCL 17_<> BCL 18_&& BCO 19_|| BCO 20_^^ BCO 21";

        private string[] Glb_ListeOperateur;
        /// <summary>
        /// All operator texts joined with a leading space, as " + - / ... ^^".
        /// </summary>
        private string Glb_Operateur;

        private bool[] Simple;
        private bool[] Combine;
        private bool[] Unaire;
        private bool[] Binaire;
        private bool[] Operation;
        private bool[] Logique;

        /// <summary>
        /// Parallel to Glb_ListeOperateur: entry i of every array describes the same operator. With
        /// the current list ApplyIndex[i] is i + 1, so "&lt;=" sits at position 15 with apply
        /// number 16.
        /// </summary>
        private int[] ApplyIndex;
        private int Nb_Operateur;

        public MiShell_OperateurAndType()
        {
            this.Build_Descripteur();

            this.Glb_Operateur = string.Empty;
            foreach (string Operateur in this.Glb_ListeOperateur)
                this.Glb_Operateur = this.Glb_Operateur + ' ' + Operateur;

            this.myCharSet = new MiShell_CharSet();
            foreach (string Operateur in this.Glb_ListeOperateur)
                if (Operateur != null)
                {
                    // Lower-casing changes nothing for these symbols; the set ends up as + - / * %
                    // & | ^ < > ! =.
                    this.myCharSet.Add = Operateur;
                    this.myCharSet.Add = Operateur.ToLower();
                }
            this.UnIndex = 0;
        }

        /// <summary>
        /// For example "- DSO 02" splits into "-", "DSO" and "02". That sets Unaire, Binaire
        /// (through D), Simple and Operation, with apply number 2. FullListe gives 21 entries, so
        /// every array has 21 slots.
        /// </summary>
        private void Build_Descripteur()
        {
            string[] strArray1 = this.FullListe.Split('_');

            this.Nb_Operateur = strArray1.Length;

            this.Simple = new bool[this.Nb_Operateur];
            this.Combine = new bool[this.Nb_Operateur];
            this.Unaire = new bool[this.Nb_Operateur];
            this.Binaire = new bool[this.Nb_Operateur];
            this.Operation = new bool[this.Nb_Operateur];
            this.Logique = new bool[this.Nb_Operateur];

            this.ApplyIndex = new int[this.Nb_Operateur];

            this.Glb_ListeOperateur = new string[this.Nb_Operateur];

            char[] Separateur = new char[1]{' '};

            this.UnIndex = 0;

            foreach (string s in strArray1)
            {
                string[] strArray2 = s.Split(Separateur);

                // An entry without exactly three parts keeps null text and false flags but still
                // takes a slot, because UnIndex advances anyway.
                if (strArray2.Length == 3)
                {
                    this.Glb_ListeOperateur[this.UnIndex] = strArray2[0];

                    string str = strArray2[1];

                    this.Unaire[this.UnIndex] = false;
                    this.Simple[this.UnIndex] = false;
                    this.Combine[this.UnIndex] = false;
                    this.Binaire[this.UnIndex] = false;
                    this.Operation[this.UnIndex] = false;
                    this.Logique[this.UnIndex] = false;

                    if (str.IndexOf('U') != -1)
                        this.Unaire[this.UnIndex] = true;
                    if (str.IndexOf('B') != -1)
                        this.Binaire[this.UnIndex] = true;
                    if (str.IndexOf('S') != -1)
                        this.Simple[this.UnIndex] = true;
                    if (str.IndexOf('C') != -1)
                        this.Combine[this.UnIndex] = true;
                    if (str.IndexOf('O') != -1)
                        this.Operation[this.UnIndex] = true;
                    if (str.IndexOf('L') != -1)
                        this.Logique[this.UnIndex] = true;

                    if (str.IndexOf('D') != -1)
                    {
                        this.Unaire[this.UnIndex] = true;
                        this.Binaire[this.UnIndex] = true;
                    }

                    this.ApplyIndex[this.UnIndex] = int.TryParse(strArray2[2], out int _outVal) ? _outVal : 0;
                }

                this.UnIndex++;
            }
        }

        /// <summary>
        /// Length of the operator text at index_, used to cut the matched operator off the line; an
        /// out-of-range index counts as one character.
        /// </summary>
        private int NbChar(int index_)
        {
            if (index_ >= 0 & index_ < this.Glb_ListeOperateur.Length)
                return this.Glb_ListeOperateur[index_].Length;

            return 1;
        }

        /// <summary>
        /// Returns the position of an exact text match, or 0 (the "+" entry) when none matches.
        /// </summary>
        private int GetIndex(string operateur_)
        {
            int num = 0;
            foreach (string str in this.Glb_ListeOperateur)
            {
                if (str == operateur_)
                    return num;

                num++;
            }
            return 0;
        }

        /// <summary>
        /// WhatToDo picks the search: 17784 trims the line and matches a one-character unary
        /// operator, 22644 matches a binary operator with the O flag, and 5240 one with the L flag.
        /// On success the operator is cut from the line and index_ holds its position. On failure
        /// index_ stays DefaultValue and the line is unchanged, except that the unary search has
        /// already trimmed it.
        /// </summary>
        public bool Extract(ref string ligne_, ref int index_, int WhatToDo)
        {
            index_ = MiShell_OperateurAndType.DefaultValue;

            if (WhatToDo == 17784)
            {
                ligne_ = ligne_.Trim();
                // The line must be non-empty after trimming, or this index throws.
                if (this.ExtractOperateurUnaire(ligne_[0], ref index_))
                {
                    ligne_ = ligne_.Substring(1);
                    return true;
                }
            }
            else if (WhatToDo == 22644)
            {
                if (this.ExtractOperateurBinaire(ligne_, ref index_))
                {
                    ligne_ = ligne_.Substring(this.NbChar(index_));
                    return true;
                }
            }
            else if (WhatToDo == 5240 && this.ExtractOperateurBinaire(ligne_, ref index_, true))
            {
                ligne_ = ligne_.Substring(this.NbChar(index_));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only entries flagged U qualify: "+", "-", "/" and "!".
        /// </summary>
        private bool ExtractOperateurUnaire(char caractere_, ref int Index_)
        {
            Index_ = MiShell_OperateurAndType.DefaultValue;

            if (!this.myCharSet.IsCharInSet(caractere_))
                return false;

            string str = string.Concat(caractere_);

            this.UnIndex = 0;

            foreach (string Operateur in this.Glb_ListeOperateur)
            {
                if (this.Unaire[this.UnIndex])
                {
                    if (Operateur.CompareTo(str) == 0)
                    {
                        Index_ = this.UnIndex;
                        return true;
                    }
                }

                this.UnIndex++;
            }
            return false;
        }

        /// <summary>
        /// Takes two characters when both are operator characters, else one, then looks for an
        /// exact match among binary entries. With needLogique_ it uses those flagged L (&amp; | ^
        /// &lt; &gt; == != &lt;= &gt;= &lt;&gt;), otherwise those flagged O (+ - / * % &lt;&lt;
        /// &gt;&gt; &amp;&amp; || ^^). For example "&lt;=5" builds "&lt;=" and returns 15.
        /// </summary>
        private bool ExtractOperateurBinaire(string Ligne_, ref int Index_, bool needLogique_=false)
        {
            Index_ = DefaultValue;

            char caractere = Ligne_[0];
            // Ligne_ must hold at least two characters, or this index throws.
            char ch = Ligne_[1];

            string str = string.Empty;

            if (!this.myCharSet.IsCharInSet(caractere))
                return false;

            if (this.myCharSet.IsCharInSet(ch))
            {
                str = string.Concat(caractere, ch);
            }
            else
            {
                str = string.Concat(caractere);
            }

            this.UnIndex = 0;

            foreach (string Operateur in this.Glb_ListeOperateur)
            {
                if (needLogique_)
                {
                    if (Binaire[UnIndex] && Logique[UnIndex])
                    {
                        if (Operateur.CompareTo(str) == 0)
                        {
                            Index_ = UnIndex;
                            return true;
                        }
                    }
                }
                else
                {
                    if (Binaire[UnIndex] && Operation[UnIndex])
                    {
                        if (Operateur.CompareTo(str) == 0)
                        {
                            Index_ = UnIndex;
                            return true;
                        }
                    }
                }

                this.UnIndex++;
            }
            return false;
        }

        /// <summary>
        /// Returns one formatted entry per call and advances UnIndex. Pass Starter_ true to restart
        /// from 0, then call until it returns false. Entry 0 reads "[ 0] +  UBS_O_".
        /// </summary>
        private bool DebugListe(ref string Info_, ref bool Starter_)
        {
            if (Starter_) this.UnIndex = 0;

            Starter_ = false;

            if (this.UnIndex < 0 | this.UnIndex >= this.Glb_ListeOperateur.Length)
                return false;

            Info_ = string.Format("[{0,2}] {1,-2} {2}{3}{4}{5}{6}{7}", new object[8]
            {
                UnIndex,
                Glb_ListeOperateur[UnIndex],
                Unaire[UnIndex] ? 'U' : '_',
                Binaire[UnIndex] ? 'B' : '_',
                Simple[UnIndex] ? 'S' : '_',
                Combine[UnIndex] ? 'C' : '_',
                Operation[UnIndex] ? 'O' : '_',
                Logique[UnIndex] ? 'L' : '_'
            });

            this.UnIndex++;

            return true;
        }

        /// <summary>
        /// 6499 lies outside the 21 positions. ApplyBinaire returns the left operand for it, and
        /// ApplyUnaire treats it as entry 0, the identity "+".
        /// </summary>
        public static int DefaultValue => DefaultOperateur;

        /// <summary>
        /// __UNARY_OP__ uses only OperandeA and __BINARY_OP__ uses both; any other value returns
        /// the boxed int 11. Operateur_ is a position in the operator list, as Extract produces.
        /// </summary>
        public object Apply(int WhatTodo_, int Operateur_, object OperandeA, int Type_A, object OperandeB, int Type_B)
        {
            if (WhatTodo_ == __UNARY_OP__)
                return this.ApplyUnaire(WhatTodo_, Operateur_, OperandeA, Type_A);
            else if (WhatTodo_ == __BINARY_OP__)
                return this.ApplyBinaire(WhatTodo_, Operateur_, OperandeA, Type_A, OperandeB, Type_B);

            return 11;
        }

        public int Check(bool BinaireOrUnaire, int Operateur_, int TypeA_, int TypeB_) => TypeA_;

        public const int __BINARY_OP__ = 9604;
        public const int __UNARY_OP__ = 13700;
        private const int __OP_U_PLUS__ = 0;
        private const int __OP_U_MOINS__ = 1;
        private const int __OP_U_INVERSE__ = 2;
        private const int DefaultOperateur = 6499;
        internal static class CTE_OPERATEUR
        {
            public const int __PLUS__ = 1;
            public const int __MOINS__ = 2;
            public const int __DIV_or_INV__ = 3;
            public const int __MUL__ = 4;
        }

        /// <summary>
        /// Type code 2 is handled as int, 9 as float and 3 as string. Any other code, or an apply
        /// number without a case, gives null.
        /// </summary>
        private object ApplyUnaire(int WhatTodo_, int Index_, object Data_, int Type_)
        {
            if (Index_ == MiShell_OperateurAndType.DefaultValue) Index_ = 0;

            object result = null;

            if (Type_ == 2)
            {
                int num1 = (int)Data_;
                switch (this.ApplyIndex[Index_])
                {
                    case 1:
                        result = (object)num1;
                        break;
                    case 2:
                        result = (object)-num1;
                        break;
                    case 3:
                        // Apply number 3 ("/" used as unary) is a logical not: 0 gives 1, anything
                        // else gives 0.
                        result = (object)(num1 == 0 ? 1 : 0);
                        break;
                    case 11:
                        // Apply number 11 ("!") is a bitwise complement. The long result wraps
                        // when cast to int, so 5 gives 4294967290, read back as -6.
                        result = (object)(int)(4294967295L - num1);
                        break;
                    default:
                        return result;
                }
            }
            else
            {
                float num1 = 0.0f;
                if (Type_ == 9)
                {
                    num1 = (float)Data_;
                    switch (this.ApplyIndex[Index_])
                    {
                        case 1:
                            result = (object)num1;
                            break;
                        case 2:
                            result = (object)-num1;
                            break;
                    }
                }
                else
                {
                    string str = string.Empty;

                    if (Type_ == 3)
                    {
                        str = (string)Data_;
                        switch (this.ApplyIndex[Index_])
                        {
                            case 1:
                            case 2:
                            case 3:
                            case 11:
                                result = (object)"";
                                break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Both operands must carry the same type code, else the result is the boxed int 0.
        /// Comparisons return int 1 or 0 for every operand type.
        /// </summary>
        private object ApplyBinaire(int WhatTodo_, int Index_, object OperandeA, int TypeA_, object OperandeB, int TypeB_)
        {
            if (Index_ == DefaultOperateur)
            {
                return OperandeA;
            }
            
            if (TypeA_ == TypeB_)
            {
                if (TypeA_ == 2)
                {
                    switch (this.ApplyIndex[Index_])
                    {
                        case 1:
                            return (object)((int)OperandeA + (int)OperandeB);
                        case 2:
                            return (object)((int)OperandeA - (int)OperandeB);
                        case 3:
                            int num1 = 1;
                            try
                            {
                                // Integer division by zero is caught: a message box is shown and
                                // Application.Exit is requested. The call still returns 1, the
                                // starting value of num1.
                                num1 = (int)OperandeA / (int)OperandeB;
                            }
                            catch
                            {
                                System.Windows.Forms.MessageBox.Show("MiShell is stopped","Division by Zero detection !!!");

                                System.Windows.Forms.Application.Exit();
                            }
                            return (object)num1;
                        case 4:
                            return (object)((int)OperandeA * (int)OperandeB);
                        case 5:
                            return (object)((int)OperandeA % (int)OperandeB);
                        // Apply numbers 6, 7 and 8 (&, |, ^) reduce the bitwise result to 1 or 0,
                        // so 4 & 3 gives 0 and 6 & 3 gives 1. Numbers 19 to 21 (&&, ||, ^^) return
                        // the raw bits, so 6 && 3 gives 2.
                        case 6:
                            return (object)(((int)OperandeA & (int)OperandeB) == 0 ? 0 : 1);
                        case 7:
                            return (object)(((int)OperandeA | (int)OperandeB) == 0 ? 0 : 1);
                        case 8:
                            return (object)(((int)OperandeA ^ (int)OperandeB) == 0 ? 0 : 1);
                        case 9:
                            return (object)((int)OperandeA < (int)OperandeB ? 1 : 0);
                        case 10:
                            return (object)((int)OperandeA > (int)OperandeB ? 1 : 0);
                        case 12:
                            return (object)((int)OperandeA << (int)OperandeB);
                        case 13:
                            return (object)((int)OperandeA >> (int)OperandeB);
                        case 14:
                            return (object)((int)OperandeA == (int)OperandeB ? 1 : 0);
                        case 15:
                            return (object)((int)OperandeA == (int)OperandeB ? 0 : 1);
                        // Numbers 16 and 17 are <= and >= written as the negation of > and <, so 3
                        // <= 3 gives 1.
                        case 16:
                            return (object)((int)OperandeA > (int)OperandeB ? 0 : 1);
                        case 17:
                            return (object)((int)OperandeA < (int)OperandeB ? 0 : 1);
                        case 18:
                            return (object)((int)OperandeA == (int)OperandeB ? 0 : 1);
                        case 19:
                            return (object)((int)OperandeA & (int)OperandeB);
                        case 20:
                            return (object)((int)OperandeA | (int)OperandeB);
                        case 21:
                            return (object)((int)OperandeA ^ (int)OperandeB);
                        default:
                            return (object)((int)OperandeA + (int)OperandeB);
                    }
                }
                else if (TypeA_ == 9)
                {
                    switch (this.ApplyIndex[Index_])
                    {
                        case 1:
                            return (object)((float)OperandeA + (float)OperandeB);
                        case 2:
                            return (object)((float)OperandeA - (float)OperandeB);
                        case 3:
                            return (object)((float)OperandeA / (float)OperandeB);
                        case 4:
                            return (object)((float)OperandeA * (float)OperandeB);
                        case 5:
                            return (object)((float)OperandeA % (float)OperandeB);
                        case 9:
                            return (object)((float)OperandeA < (float)OperandeB ? 1 : 0);
                        case 10:
                            return (object)((float)OperandeA > (float)OperandeB ? 1 : 0);
                        case 14:
                            return (object)((float)OperandeA == (float)OperandeB ? 1 : 0);
                        case 15:
                            return (object)((float)OperandeA == (float)OperandeB ? 0 : 1);
                        case 16:
                            return (object)((float)OperandeA <= (float)OperandeB ? 1 : 0);
                        case 17:
                            return (object)((float)OperandeA >= (float)OperandeB ? 1 : 0);
                        case 18:
                            return (object)((float)OperandeA == (float)OperandeB ? 0 : 1);
                        default:
                            return (object)((float)OperandeA + (float)OperandeB);
                    }
                }
                else if (TypeA_ == 3)
                {
                    switch (this.ApplyIndex[Index_])
                    {
                        case 1:
                            return (object)((string)OperandeA + (string)OperandeB);
                        case 2:
                            // String '-' removes every occurrence of the right operand, so "abcab"
                            // - "ab" gives "c".
                            return (object)((string)OperandeA).Replace((string)OperandeB, "");
                        case 9:
                            // String comparisons are ordinal, by character code, so "B" < "a"
                            // gives 1.
                            return (object)(string.Compare((string)OperandeA, (string)OperandeB, StringComparison.Ordinal) < 0 ? 1 : 0);
                        case 10:
                            return (object)(string.Compare((string)OperandeA, (string)OperandeB, StringComparison.Ordinal) > 0 ? 1 : 0);
                        case 14:
                            return (object)(string.Compare((string)OperandeA, (string)OperandeB, StringComparison.Ordinal) != 0 ? 0 : 1);
                        case 15:
                            return (object)(string.Compare((string)OperandeA, (string)OperandeB, StringComparison.Ordinal) == 0 ? 0 : 1);
                        case 16:
                            return (object)(string.Compare((string)OperandeA, (string)OperandeB, StringComparison.Ordinal) > 0 ? 0 : 1);
                        case 17:
                            return (object)(string.Compare((string)OperandeA, (string)OperandeB, StringComparison.Ordinal) < 0 ? 0 : 1);
                        case 18:
                            return (object)(string.Compare((string)OperandeA, (string)OperandeB, StringComparison.Ordinal) == 0 ? 0 : 1);
                        default:
                            return (object)"";
                    }
                }
            }

            return (object)0;
        }
    }
}
