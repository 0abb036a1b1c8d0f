/*
 * Keeps a set of characters as a 256-slot flag table indexed by character code. The constructors,
 * Scan, Add and Add_ fill the table, and the indexer or IsCharInSet reads it. The int constructor
 * picks a preset filling by code, which may call Scan(int) to add digit or letter ranges. Fillings
 * only set flags to true, so a set grows until Clear resets it. Separate static helpers classify
 * single characters; WhatIs checks them in a fixed order and returns the first category that
 * matches.
 */
namespace DaldeTia.MiShell_CaractereSet
{
    public class MiShell_CharSet
    {
        /// <summary>
        /// What MiShell_Qualifier.Apply does: RIGHT reads a field, LEFT writes one.
        /// </summary>
        public enum wtd
        {
            RIGHT = DaldeTia.MiShell_2020.CTE_QUALIFIER.__RIGHT__,
            LEFT = DaldeTia.MiShell_2020.CTE_QUALIFIER.__LEFT__,
        }

        /// <summary>
        /// One flag per character code from 0 to 255; a char is in the set when its slot is true.
        /// Every path indexes with the char code directly, so a character above 255 falls outside
        /// the array and throws IndexOutOfRangeException.
        /// </summary>
        protected bool[] _define;
        /// <summary>
        /// Only the 4103 preset sets this, to two-character operators separated by spaces;
        /// otherwise it stays null and OperateurCombine returns null.
        /// </summary>
        private string _liste_OpCombine;

        public MiShell_CharSet() => this.Initialize();

        public MiShell_CharSet(string _Contenu)
        {
            this.Initialize();
            this.Scan(_Contenu);
        }

        public MiShell_CharSet(int _DefineName)
        {
            this.Initialize();

            // An unknown code leaves the set empty. Codes 4097 and 4104 build the same set: A-Z,
            // a-z, 0-9 and '_'.
            switch (_DefineName)
            {
                case 4097:
                case 4104:
                    this.Scan(4099);
                    this.Scan(4100);
                    this.Scan(4098);
                    this.Add = "_";
                    break;
                case 4101:
                    this.Add = "BbQqOoWwRrSs";
                    break;
                case 4098:
                    this.Scan(4098);
                    break;
                case 4102:
                    this.Scan(4102);
                    break;
                case 4103:
                    this.Add = "+-/*%&|^<>!=";
                    this._liste_OpCombine = "<< >> == != <= >= <> ";
                    break;
            }
        }

        internal void Initialize()
        {
            // Scan and Add write into this array, so Initialize must run before them; each
            // constructor calls it first.
            this._define = new bool[256];
            this.Clear();
        }

        internal void Scan(int _DefineName)
        {
            // Adds a fixed range; any other code adds nothing. The 4102 string covers 0-9, A-F and
            // a-f.
            switch (_DefineName)
            {
                case 4098:
                    this.Scan("0123456789");
                    break;
                case 4099:
                    this.Scan("ABCDEFGHIJKLMNOPQRSTUVWXYZ");
                    break;
                case 4100:
                    this.Scan("abcdefghijklmnopqrstuvwxyz");
                    break;
                case 4102:
                    this.Scan("0123456789ABCDEFabcedf");
                    break;
            }
        }

        internal void Scan(string _Liste)
        {
            string str = _Liste;

            for (int index = 0; index < str.Length; ++index)
            {
                char ch = str[index];

                this._define[ch] = true;
            }
        }

        public string OperateurCombine => this._liste_OpCombine;

        public bool this[char _ch] => this._define[_ch];

        public string Add
        {
            set
            {
                // A null value is ignored, and characters are only added here.
                if (value != null)
                {
                    string str = value;

                    for (int index = 0; index < str.Length; ++index)
                    {
                        char ch = str[index];

                        this._define[ch] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Same effect as the Add setter, but with no null check, so a null argument throws
        /// NullReferenceException at str.Length.
        /// </summary>
        public void Add_(string _ajout)
        {
            string str = _ajout;

            for (int index = 0; index < str.Length; ++index)
            {
                char ch = str[index];

                this._define[ch] = true;
            }
        }

        /// <summary>
        /// Removes every character; Scan and Add can only set flags, never clear them.
        /// </summary>
        public void Clear()
        {
            for (int index = 0; index < 256; ++index)
                this._define[index] = false;
        }

        /// <summary>
        /// Returns the first category that matches, in this order: '7' gives _IsDigit, '@'
        /// _IsVariable, '=' _IsAffectation, '-' _IsOpUnaire and 'x' _IsOther.
        /// </summary>
        public static DaldeTia.MiShell_2020.CTE_CHAR.WhichOne WhatIs(char _code)
        {
            if (MiShell_CharSet.Is_Digit(_code))
                return DaldeTia.MiShell_2020.CTE_CHAR.WhichOne._IsDigit;
            if (MiShell_CharSet.Is_Space(_code))
                return DaldeTia.MiShell_2020.CTE_CHAR.WhichOne._IsSpace;
            if (MiShell_CharSet.Is_Fdl(_code))
                return DaldeTia.MiShell_2020.CTE_CHAR.WhichOne._IsFdL;
            if (MiShell_CharSet.Is_PxV(_code))
                return DaldeTia.MiShell_2020.CTE_CHAR.WhichOne._IsVariable;
            if (MiShell_CharSet.Is_PxF(_code))
                return DaldeTia.MiShell_2020.CTE_CHAR.WhichOne._IsQualifieur;
            if (MiShell_CharSet.Is_PxI(_code))
                return DaldeTia.MiShell_2020.CTE_CHAR.WhichOne._IsIndexeur;
            if (MiShell_CharSet.Is_PxS(_code))
                return DaldeTia.MiShell_2020.CTE_CHAR.WhichOne._IsString;
            if (MiShell_CharSet.Is_Affectation(_code))
                return DaldeTia.MiShell_2020.CTE_CHAR.WhichOne._IsAffectation;
            if (MiShell_CharSet.Is_OperateurUnaire(_code))
                return DaldeTia.MiShell_2020.CTE_CHAR.WhichOne._IsOpUnaire;
            // 'H' and 'h' are reported as digits; MiShell_Constantes reads a leading H or h as the
            // start of a hexadecimal number such as hFF.
            return (_code == 'H' || _code == 'h') ? MiShell_2020.CTE_CHAR.WhichOne._IsDigit : MiShell_2020.CTE_CHAR.WhichOne._IsOther;
        }

        public bool IsCharInSet(char ch) => this._define[ch];

        public static bool Is_Fdl(char _caractere) => _caractere == '~';

        public static bool Is_Space(char _caractere) => _caractere == ' ';

        public static bool Is_Affectation(char _one) => _one == '=';

        public static bool Is_PxV(char _one) => _one == '@';

        public static bool Is_PxF(char _one) => _one == '.';

        public static bool Is_PxI(char _one) => _one == '[';

        public static bool Is_PxS(char _one) => _one == '"';

        public static bool Is_Horh(char _one) => _one == 'H' || _one == 'h';

        public static bool Is_Digit(char _caractere) => _caractere >= '0' && _caractere <= '9';

        public static bool Is_Binaire(char _caractere) => _caractere >= '0' && _caractere <= '1';

        public static bool Is_Hexa(char _caractere) => _caractere >= '0' && _caractere <= '9' || _caractere >= 'A' && _caractere <= 'F' || _caractere >= 'a' && _caractere <= 'f';

        public static bool Is_OperateurUnaire(char _one) => Is_OperateurUnaire(_one, ' ');

        /// <summary>
        /// Returns true when _one is '+', '-' or '!'.
        /// </summary>
        public static bool Is_OperateurUnaire(char _one, char _two)
        {
            string source = "+-!";

            if (_two == ' ')
                return source.IndexOf(_one) >= 0;

            return source.IndexOf(_one) >= 0;
        }

        public static bool Is_Affectation(char _one, char _two)
        {
            if (!MiShell_CharSet.Is_Affectation(_one))
                return false;
            if (MiShell_CharSet.Is_Space(_two))
                return true;

            if (MiShell_CharSet.Is_Digit(_two))
                return true;

            return MiShell_CharSet.Is_OperateurUnaire(_two) || MiShell_CharSet.Is_PxV(_two);
        }
    }
}
