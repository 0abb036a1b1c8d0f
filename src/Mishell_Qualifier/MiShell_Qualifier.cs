/*
 * Reads and applies field selectors on a 32-bit int. These are a bit (B0–B31), a 4-bit nibble
 * (Q0–Q7), a byte (O0–O3) or a 16-bit word (W0–W1), or a text format (ASCII, _4CHARS, YYMD, XYZR).
 * The names come from the Qualifieur enum, and a name's position in Glb_ListeQualifieur is its
 * enum value, which is the index passed around. Extract takes a name off the front of a line and
 * returns that index. Apply then uses ApplyRight to read the field, or ApplyLeft to write a value
 * into it. ApplyRightQualifier also returns text for the format names. Index 0 (_32b) stands for
 * the whole value.
 */
using System;
using System.Text.RegularExpressions;
using DaldeTia.MiShell_CaractereSet;

namespace DaldeTia.Mishell_Qualifier
{
    // UPDATE 2021-12-30
    // 0x25625625 %.B0 = 1

    public class MiShell_Qualifier
    {
        /// <summary>
        /// The members are numbered in order from 0, and GetIndex, GetQualifier and the default
        /// rely on that.
        /// </summary>
        private enum Qualifieur
        {
            _32b = 0, ASCII, YYMD, XYZR,_4CHARS, B0, B1, B2, B3, B4, B5, B6, B7, B8, B9, B10, B11, B12, B13, B14, B15, B16, B17, B18, B19, B20, B21, B22, B23, B24, B25, B26, B27, B28, B29, B30, B31, Q7, Q6, Q5, Q4, Q3, Q2, Q1, Q0, O3, O2, O1, O0, W1, W0, R0, S0, last
        }
        private const int DefaultQualifier = (int)Qualifieur._32b;
        private int UnIndex;

        private MiShell_CharSet myCharSet;
        /// <summary>
        /// Holds the enum names in declaration order, so element i has enum value i.
        /// </summary>
        private string[] Glb_ListeQualifieur;
        /// <summary>
        /// Joins every name with a leading space, giving " _32b ASCII YYMD ...", and IsQualifier
        /// searches it.
        /// </summary>
        private string Glb_Qualifieur;
        //*****************************
        //*         CONSTRUCTOR       *
        //*****************************
        public MiShell_Qualifier()
        {
            Glb_ListeQualifieur = Enum.GetNames(typeof(Qualifieur));
            Glb_Qualifieur = string.Empty;
            foreach (string Qualifier in Glb_ListeQualifieur)
            {
                Glb_Qualifieur += " " + Qualifier;
            }
            myCharSet = new MiShell_CharSet();
            foreach (string Qualifier in Glb_ListeQualifieur)
            {
                // Adds both upper and lower case, so Extract's scan accepts either case. The name
                // is upper-cased before lookup.
                myCharSet.Add = Qualifier;
                myCharSet.Add = Qualifier.ToLower();

            }
            UnIndex = 0;
        }
        public static int DefaultValue { get { return DefaultQualifier; } }

        public Boolean Extract(ref string Ligne_, ref int Index_)
        {
            Boolean There_is = false;
            int index = 0;
            // Starts at 1, so the first character of Ligne_ is skipped and never checked as part
            // of the name.
            index++;
            while (There_is == false)
            {
                if (myCharSet.IsCharInSet(Ligne_[index])==false)
                {
                    There_is = true;
                }
                else
                {
                    index++;
                }
            }
            // No set character follows the first one, so Ligne_ is left untouched and there is no
            // qualifier.
            if (index == 1) return false;

            string QualifierString_ = Ligne_.Substring(1, index - 1).ToUpper();
            // Ligne_ is cut before the name is validated, so an unknown name is still consumed
            // when false is returned.
            Ligne_ = Ligne_.Substring(index).Trim();
            // A three-character name with '0' in the middle loses that zero: "B05" becomes "B5"
            // and "W01" becomes "W1". "B10" to "B31" have a non-zero middle character and stay
            // unchanged.
            if (QualifierString_.Length == 3)
            {
                if (QualifierString_[1] == '0')
                {
                    QualifierString_ = "" + QualifierString_[0] + QualifierString_[2];
                }
            }
            if (IsQualifier(QualifierString_) == false) return false;
            Index_ = GetIndex(QualifierString_);
            return true;
        }
        /// <summary>
        /// With RIGHT, an int Input_R goes through ApplyRight to read the field, and any other type
        /// comes back as Input_R unchanged. With LEFT, Index_ selects the field of Input_L into
        /// which Input_R is written. Any other WhatToDo returns Input_L.
        /// </summary>
        public object Apply(object Input_L, object Input_R,int Index_, int WhatToDo=(int)MiShell_CharSet.wtd.RIGHT)
        {
            Type TypeR = Input_R.GetType();
            Type TypeL = Input_L.GetType();
            switch (WhatToDo)
            {
                case (int)MiShell_CharSet.wtd.RIGHT:
                    {
                        if (TypeR.Equals(typeof(System.Int32)))
                        {
                            return ApplyRight((int)Input_R, Index_);
                        }
                        else return Input_R;
                    }
                 // Needs both sides to be int; otherwise it breaks out and Input_L comes back
                 // unchanged.
                 case (int)MiShell_CharSet.wtd.LEFT:
                    if ((TypeR.Equals(typeof(System.Int32)))&& (TypeL.Equals(typeof(System.Int32))))
                    {
                        return ApplyLeft((int)Input_L, Index_, (int)Input_R);
                    }
                    break;
            }
            return Input_L;
        }
        private Boolean IsQualifier(string qualifier_)
        {
            // Substring test on the joined list, in either case since Extract upper-cases the name,
            // so a fragment of a name also passes; GetIndex then maps anything that is not a whole
            // name to _32b.
            return (Glb_Qualifieur.IndexOf(qualifier_, StringComparison.OrdinalIgnoreCase) != -1);
        }
        /// <summary>
        /// Needs an exact, case-sensitive match, which Extract supplies by upper-casing. The loop
        /// position equals the enum value, and an unknown name maps to 0 (_32b).
        /// </summary>
        public int GetIndex(string qualifier_)
        {
            int index = 0;
            foreach (string Qualifier in Glb_ListeQualifieur)
            {
                if (Qualifier == qualifier_) return index;
                index++;
            }
            return (int)Qualifieur._32b;
        }
        /// <summary>
        /// Maps an out-of-range index to "_32b", so callers then treat the value as whole.
        /// </summary>
        private string GetQualifier(int Index_)
        {
            if ((Index_ >= 0) & (Index_ < Glb_ListeQualifieur.Length))
            {
                return Glb_ListeQualifieur[Index_];
            }
            return Glb_ListeQualifieur[(int)Qualifieur._32b];
        }

        //*****************************
        //*        Base-Access        *
        //*****************************

        private int ApplyRight(int base_, int  index_)
        {
            if (index_ == (int)Qualifieur._32b) return base_;

            string QualifierString = GetQualifier(index_);

            // Splits a name into its letter and number, such as "Q1" into 'Q' and 1. Names without
            // that shape (ASCII, YYMD, XYZR, _4CHARS, last) keep "Z" and return base_ unchanged.
            // With base_ 0x12345678: Q1 gives 7, O2 gives 0x34, W1 gives 0x1234, and B3 gives 1.
            Match m = Regex.Match(QualifierString.Trim(), @"([BQOWRS])(\d+)");
            string reste = "Z";
            int counter = 0;
            if (m.Success)
            {
                counter = int.Parse(m.Groups[2].Value);
                reste = m.Groups[1].Value;
            }

            switch (reste[0])
            {
                case 'B':
                    {
                        return (base_ & (0x01 << counter)) == 0 ? 0 : 1;
                    }
                case 'Q':
                    {
                        return (base_ >> (counter * 4)) & 0xF;
                    }
                case 'O':
                    {
                        return (base_ >> (counter * 8)) & 0xFF;
                    }
                case 'W':
                    {
                        return (base_ >> (counter * 16)) & 0xFFFF;
                    }
                case 'R':
                case 'S':
                    return base_;
            }

            return base_;
        }
        /// <summary>
        /// Returns either a string or a boxed int, so callers must check the type. A non-int base_
        /// fails the cast, except for index 0.
        /// </summary>
        public object ApplyRightQualifier(object base_, int  index_)
        {
            if (index_ == (int)Qualifieur._32b) return base_;

            string QualifierString = GetQualifier(index_);
            // Only names of four or more characters go this way. _32b has already returned, so
            // only "last" reaches "???".
            if (QualifierString.Length >= 4)
            {
                if (QualifierString.CompareTo("ASCII") == 0)
                {
                    return ((int)base_).ToString("X8");
                }
                else if (QualifierString.CompareTo("_4CHARS") == 0)
                {
                    return IntTO4Chars((int)base_);
                }
                else if (QualifierString.CompareTo("YYMD") == 0)
                {
                    return IntTOdYMD((int)base_);
                }
                else if (QualifierString.CompareTo("XYZR") == 0)
                {
                    return IntToXYZr((int)base_);
                }
                else return ("???");

            }
            Match m = Regex.Match(QualifierString.Trim(), @"([BQOWRS])(\d+)");
            string reste = "Z";
            int counter = 0;
            if (m.Success)
            {
                counter = int.Parse(m.Groups[2].Value);
                reste = m.Groups[1].Value;
            }

            switch (reste[0])
            {
                case 'B':
                    {
                        return ((int)base_ & (0x01 << counter)) == 0 ? 0 : 1;
                    }
                case 'Q':
                    {
                        return ((int)base_ >> (counter * 4)) & 0xF;
                    }
                case 'O':
                    {
                        return ((int)base_ >> (counter * 8)) & 0xFF;
                    }
                case 'W':
                    {
                        return ((int)base_ >> (counter * 16)) & 0xFFFF;
                    }
                case 'R':
                case 'S':
                    return (int)base_;
            }

            return (int)base_;
        }
        /// <summary>
        /// Returns base_ with the selected field replaced by value_, which is first masked to the
        /// field width. With _32b, R0, S0, a format name, or a field number the inner switch does
        /// not cover, the whole result is value_.
        /// </summary>
        private int ApplyLeft(int base_, int  index_, int  value_)
        {
            if (index_ == (int)Qualifieur._32b) return value_;

            string QualifierString = GetQualifier(index_);
            Match m = Regex.Match(QualifierString.Trim(), @"([BQOWRS])(\d+)");
            string reste = "Z";
            int counter = 0;
            if (m.Success)
            {
                counter = int.Parse(m.Groups[2].Value);
                reste = m.Groups[1].Value;
            }

            switch (reste[0])
            {
                case 'B':
                    value_ &= 0x01;
                    if (value_ == 0)
                    {
                        // Mixing uint and int makes this arithmetic long, and the mask brings it
                        // back to 32 bits. For B31, 1<<31 is negative, yet the result is still
                        // 0x7FFFFFFF, which clears only the top bit. For B0, base_ 0xFF gives
                        // 0xFE.
                        return (int)(base_ & ((uint)0xFFFFFFFF - (1 << counter) & 0xFFFFFFFF));
                    }
                    if (value_ == 1)
                    {
                        return base_ | (0x01 << counter);
                    }
                    break;
                case 'Q':
                                // Masks to one nibble, clears that nibble in base_, then ORs in
                                // the shifted value. With base_ 0x12345678, Q2 and value 0xA give
                                // 0x12345A78. The unchecked casts are needed because the masks
                                // exceed int.MaxValue.
                                value_ &= 0xF;
                                switch (counter)
                                {
                                    case 0:
                                        {
                                            base_ &= unchecked((int)(0xFFFFFFF0));
                                            return base_ | (int)(value_);
                                        }
                                    case 1:
                                        {
                                            base_ &= unchecked((int)(0xFFFFFF0F));
                                            return base_ | (int)(value_ << 4);
                                        }
                                    case 2:
                                        {
                                            base_ &= unchecked((int)( 0xFFFFF0FF));
                                            return base_ | (int)(value_ << 8);
                                        }
                                    case 3:
                                        {
                                            base_ &= unchecked((int)( 0xFFFF0FFF));
                                            return base_ | (int)(value_ << 12);
                                        }
                                    case 4:
                                        {
                                            base_ &= unchecked((int)(0xFFF0FFFF));
                                            return base_ | (int)(value_ << 16);
                                        }
                                    case 5:
                                        {
                                            base_ &= unchecked((int)( 0xFF0FFFFF));
                                            return base_ | (int)(value_ << 20);
                                        }
                                    case 6:
                                        {
                                            base_ &= unchecked((int)(0xF0FFFFFF));
                                            return base_ | (int)(value_ << 24);
                                        }
                                    case 7:
                                        {
                                            base_ &= (0x0FFFFFFF);
                                            // A value of 8 or more here sets the sign bit, which
                                            // gives a negative int.
                                            return base_ | ((value_ << 28));
                                        }
                                    default:
                                        break;
                                }
                    break;
                case 'O':
                    // Is the same mask-clear-OR pattern per byte: with base_ 0x12345678, O3 and
                    // 0xAB give 0xAB345678.
                    value_ &= 0xFF;
                    switch (counter)
                    {
                        case 0:
                            {
                                base_ &= unchecked((int)(0xFFFFFF00));
                                return base_ | (int)(value_ << 0);
                            }
                        case 1:
                            {
                                base_ &= unchecked((int)(0xFFFF00FF));
                                return base_ | (int)(value_ << 8);
                            }
                        case 2:
                            {
                                base_ &= unchecked((int)( 0xFF00FFFF));
                                return base_ | (int)(value_ << 16);
                            }
                        case 3:
                            {
                                base_ &= (int)( 0x00FFFFFF);
                                return base_ | (int)(value_ << 24);
                            }
                        default:
                            break;
                    }
                    break;

                case 'W':
                    // With base_ 0x12345678, W1 and 0xBEEF give 0xBEEF5678, and W0 and 0xBEEF give
                    // 0x1234BEEF.
                    value_ &= 0xFFFF;
                    switch (counter)
                    {
                        case 0:
                            {
                                base_ &= unchecked((int)(0xFFFF0000));
                                return base_ | value_;
                            }
                        case 1:
                            {
                                base_ &= (0x0000FFFF);
                                return base_ | (int)(value_ << 16);
                            }
                        default:
                            break;
                    }
                    break;

                case 'R':
                case 'S':
                    // Selects no field, so value_ replaces the whole int.
                    return value_;
                default:
                    return value_;

            }
            return value_;

        }

        /// <summary>
        /// Puts the most significant byte first, so 0x41424344 gives "ABCD". Each byte becomes a
        /// char from 0 to 255.
        /// </summary>
        private string IntTO4Chars(int value)
        {
            int first = ((value) & 0xFF);
            int second = ((value >> 8) & 0xFF);
            int thirt = ((value >> 16) & 0xFF);
            int four = ((value >> 24) & 0xFF);
            char[] toto = new char[4];
            toto[3] = (char)first;
            toto[2] = (char)second;
            toto[1] = (char)thirt;
            toto[0] = (char)four;

            return new string(toto);
        }
        /// <summary>
        /// Prints the low byte, the next byte, then the third byte plus 2000, and the top byte is
        /// not shown. 0x00150C1F gives "31/12/2021".
        /// </summary>
        private string IntTOdYMD(int value)
        {
            int first = ((value) & 0xFF);
            int second = ((value >> 8) & 0xFF);
            int thirt = ((value >> 16) & 0xFF);
            int four = ((value >> 24) & 0xFF);

            return (first.ToString("D2") + "/" + second.ToString("D2") + "/" + (thirt + 2000).ToString("D4"));
        }
        private string IntToXYZr(int value)
        {
            int first = ((value) & 0xFF);
            int second = ((value >> 8) & 0xFF);
            int thirt = ((value >> 16) & 0xFF);
            int four = ((value >> 24) & 0xFF);

            return ("v" + four.ToString("D2") + "." + thirt.ToString("D2") + "." + second.ToString("D2") + "." + first.ToString("D2"));
        }
        //*****************************
        //*          DEBUG            *
        //*****************************

        private Boolean DebugListe(ref string Qualifier_, ref Boolean Starter_)
        {
            // Returns one name per call, as "[3] = XYZR". A true Starter_ restarts from index 0
            // and is cleared, and false comes back once every name has been given.
            if (Starter_) UnIndex = 0;
            Starter_ = false;

            if ((UnIndex < 0) | (UnIndex >= Glb_ListeQualifieur.Length))
            {
                return false;
            }
            Qualifier_ = string.Format("[{0}] = {1}", UnIndex, GetQualifier(UnIndex));

            UnIndex += 1;
            return true;
        }
    }
}
