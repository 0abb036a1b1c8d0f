/*
 * Reads a literal from the front of a text line: a decimal number, a hexadecimal one after a 0x or
 * H prefix, a number with a fraction after '.' or ',', or a double-quoted string. The Scan methods
 * take the line by ref and, on success, cut off what they read, so a caller can keep scanning the
 * same string. The value comes back through ref parameters. On failure they return false and leave
 * the line as it was. The private Conv_ helpers turn the extracted text into a number and fall
 * back to 0 when parsing fails.
 */
using DaldeTia.MiShell_CaractereSet;
using System;
using System.Globalization;

namespace DaldeTia.Mishell_Constantes
{
    public class MiShell_Constantes
    {
        private const int DefaultConstante = 0;

        /// <summary>
        /// On success what_ is 1 with the value in int_, or 2 with the value in float_. The other
        /// value keeps whatever the caller passed in.
        /// </summary>
        public static bool ScanForCte_IntOrFloat(ref string ligne_, ref int int_, ref float float_, ref int what_)
        {
            bool flag1 = false;

            int index_start = 0;

            bool lesHexa = false;

            MiShell_Constantes.BaseInput baseInput = BaseInput.__Decimal__;

            // The line must hold at least one character, or this index throws.
            char caractere = ligne_[0];

            if (caractere == '0')
            {
                // A "0x" or "0X" prefix switches to hexadecimal and skips two characters. The
                // prefix stays in the consumed text and is cut off again at conversion.
                if (ligne_.Length > 1 && (ligne_[1] == 'x' | ligne_[1] == 'X'))
                {
                    lesHexa = false;

                    baseInput = BaseInput.__Hexa__;

                    index_start++;
                    index_start++;
                }
            }
            // A leading H or h also means hexadecimal but skips only one character; lesHexa
            // records which prefix length to strip later.
            if (caractere == 'H' | caractere == 'h')
            {
                lesHexa = true;

                baseInput = BaseInput.__Hexa__;

                index_start++;
            }

            // Turns true once a digit is consumed. A prefix or a lone '.' with no digits leaves it
            // false, so "0x" or "." returns false with the line untouched.
            bool flag2 = false;

            // A number that runs to the end of the line ends there.
            while (!flag1 && index_start < ligne_.Length)
            {
                char ch = ligne_[index_start];

                switch (baseInput)
                {
                    case BaseInput.__Decimal__:
                        if (!MiShell_CaractereSet.MiShell_CharSet.Is_Digit(ch))
                        {
                            // Both '.' and ',' start the fraction; Conv_Float reads either one
                            // as the decimal point, whatever the current culture.
                            if (ch == '.' | ch == ',')
                            {
                                index_start++;

                                baseInput = BaseInput.__Flottant__;
                            }
                            else
                                flag1 = true;
                        }
                        else
                        {
                            flag2 = true;

                            index_start++;
                        }
                        break;
                    // Only the first separator switches modes; in this mode a second '.' or ','
                    // ends the number, so "1.2.3" reads 1.2 and leaves ".3".
                    case BaseInput.__Flottant__:
                        if (!MiShell_CaractereSet.MiShell_CharSet.Is_Digit(ch))
                        {
                            flag1 = true;
                        }
                        else
                        {
                            flag2 = true;

                            index_start++;
                        }
                        break;
                    case BaseInput.__Binaire__:
                        if (!MiShell_CaractereSet.MiShell_CharSet.Is_Binaire(ch))
                            flag1 = true;
                        else
                        {
                            flag2 = true;

                            index_start++;
                        }
                        break;
                    case BaseInput.__Hexa__:
                        if (!MiShell_CaractereSet.MiShell_CharSet.Is_Hexa(ch))
                            flag1 = true;
                        else
                        {
                            flag2 = true;

                            index_start++;
                        }
                        break;
                }
            }
            if (flag2)
            {
                // source is everything consumed, prefix included, and the rest of the line is
                // trimmed. For example "12,5 + x" gives source "12,5", float 12.5, what_ 2 and
                // line "+ x".
                string source = ligne_.Substring(0, index_start);

                ligne_ = ligne_.Substring(index_start).Trim();

                what_ = 1;

                switch (baseInput)
                {
                    case BaseInput.__Binaire__:
                        int_ = MiShell_Constantes.Conv_BinToDec(source.Substring(1));
                        break;
                    case BaseInput.__Decimal__:
                        int_ = MiShell_Constantes.Conv_DecToDec(source);
                        break;
                    case BaseInput.__Hexa__:
                        // Strips the prefix kept in source: one character for H, two for 0x, so
                        // "0x1F" and "h1F" both give 31.
                        int_ = MiShell_Constantes.Conv_HexToDec(source.Substring(lesHexa ? 1 : 2));
                        break;
                    case BaseInput.__Flottant__:
                        float_ = MiShell_Constantes.Conv_Float(source);
                        what_ = 2;
                        break;
                    default:
                        int_ = 0;
                        break;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the same scan as ScanForCte_IntOrFloat, but writes only integer results, to cte_.
        /// </summary>
        public static bool ScanForCte(ref string ligne_, ref int cte_)
        {
            bool flag1 = false;

            int index_start = 0;

            bool lesHexa = false;

            MiShell_Constantes.BaseInput baseInput = BaseInput.__Decimal__;

            char caractere = ligne_[0];

            if (caractere == '0')
            {
                if (ligne_.Length > 1 && (ligne_[1] == 'x' | ligne_[1] == 'X'))
                {
                    lesHexa = false;

                    baseInput = BaseInput.__Hexa__;

                    index_start++;
                    index_start++;
                }
            }
            if (caractere == 'H' | caractere == 'h')
            {
                lesHexa = true;

                baseInput = BaseInput.__Hexa__;

                index_start++;
            }

            bool flag2 = false;

            while (!flag1 && index_start < ligne_.Length)
            {
                char ch = ligne_[index_start];

                switch (baseInput)
                {
                    case BaseInput.__Decimal__:
                        if (!MiShell_CaractereSet.MiShell_CharSet.Is_Digit(ch))
                        {
                            if (ch == '.' | ch == ',')
                            {
                                index_start++;

                                baseInput = BaseInput.__Flottant__;
                            }
                            else
                                flag1 = true;
                        }
                        else
                        {
                            flag2 = true;

                            index_start++;
                        }
                        break;
                    case BaseInput.__Flottant__:
                        if (!MiShell_CaractereSet.MiShell_CharSet.Is_Digit(ch))
                        {
                            flag1 = true;
                        }
                        else
                        {
                            flag2 = true;

                            index_start++;
                        }
                        break;
                    case BaseInput.__Binaire__:
                        if (!MiShell_CaractereSet.MiShell_CharSet.Is_Binaire(ch))
                            flag1 = true;
                        else
                        {
                            flag2 = true;

                            index_start++;
                        }
                        break;
                    case BaseInput.__Hexa__:
                        if (!MiShell_CaractereSet.MiShell_CharSet.Is_Hexa(ch))
                            flag1 = true;
                        else
                        {
                            flag2 = true;
                            index_start++;
                        }
                        break;
                }
            }
            if (flag2)
            {
                string source = ligne_.Substring(0, index_start);
                ligne_ = ligne_.Substring(index_start).Trim();
                switch (baseInput)
                {
                    case BaseInput.__Binaire__:

                        cte_ = MiShell_Constantes.Conv_BinToDec(source.Substring(1));

                        break;
                    case BaseInput.__Decimal__:

                        cte_ = MiShell_Constantes.Conv_DecToDec(source);

                        break;
                    case BaseInput.__Hexa__:

                        cte_ = MiShell_Constantes.Conv_HexToDec(source.Substring(lesHexa ? 1 : 2));

                        break;
                    case BaseInput.__Flottant__:

                        float _ = MiShell_Constantes.Conv_Float(source);

                        break;
                    default:

                        cte_ = 0;

                        break;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a double-quoted string with no escape sequences: the trimmed line must start with
        /// '"', and the next '"' closes it. For example `  "ab" + x` gives cte_ "ab" and line " +
        /// x"; the remaining line is not trimmed.
        /// </summary>
        public static bool ScanForCteTxt(ref string ligne_, ref string cte_)
        {
            string str1 = string.Empty;

            string str2 = ligne_.Trim();

            int num1 = str2.IndexOf('"');

            // An empty line gives -1 here and returns false, as does any line that does not start
            // with a quote.
            if (num1 != 0)
                return false;

            int num2 = str2.Substring(1).IndexOf('"');

            // An unclosed string returns false and leaves ligne_ and cte_ unchanged.
            if (num2 == -1)
                return false;

            if (num2 == 0)
            {
                cte_ = string.Empty;
                ligne_ = str2.Substring(2);
                return true;
            }

            cte_ = str2.Substring(1, num2);
            ligne_ = str2.Substring(1 + num2 + 1);
            return true;
        }

        /// <summary>
        /// Shifts left and adds one for each '1', so "101" goes 1, 2, 5; any other character counts
        /// as 0.
        /// </summary>
        private static int Conv_BinToDec(string enbinaire_)
        {
            int length = enbinaire_.Length;

            int num = 0;

            for (int index = 0; index < length; ++index)
            {
                num <<= 1;

                if (enbinaire_[index] == '1')
                    ++num;
            }
            return num;
        }

        /// <summary>
        /// Hex digits are read as a 32-bit pattern, so "FFFFFFFF" gives -1; a value needing more
        /// than 32 bits fails to parse and yields 0.
        /// </summary>
        private static int Conv_HexToDec(string enhexa_) => int.TryParse(enhexa_, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int _outVal) ? _outVal : 0;

        /// <summary>
        /// Parses with the current culture. A value outside the int range fails, so 99999999999
        /// gives 0 while the scan still reports success.
        /// </summary>
        private static int Conv_DecToDec(string endecimal_) => int.TryParse(endecimal_, out int _outVal) ? _outVal : 0;

        /// <summary>
        /// Text such as "12." or ".5" parses to 12 and 0.5; anything unparsable gives 0.
        /// </summary>
        private static float Conv_Float(string endecimal_) => float.TryParse(endecimal_.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float _outFloatVal) ? _outFloatVal : 0.0f;

        private enum BaseInput
        {
            __Decimal__,
            __Hexa__,
            __Flottant__,
            __Binaire__,
        }

        public int DefaultValue => 0;
    }
}
