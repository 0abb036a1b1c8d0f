/*
 * Reads numbered values out of a text frame fetched on demand through the delegate given to Set.
 * Get maps a function number to a frame kind and a word position, calls the delegate once, and
 * hands the frame to one of three extractors. Each extractor splits the frame into words, checks
 * the first word with CodeTrame, and parses the chosen word as decimal, hexadecimal or plain text.
 * Set must be called before Get, and the type of the result comes back through TypeRetour.
 */
using System;

namespace DaldeTia.MiShell_2020
{
  public class MiShell_Function_SM4F
  {
    #region  Interface Invoque
    /// <summary>
    /// Com_Info is called on every Get, so the frame is always the one current at the time of the
    /// request.
    /// </summary>
    public delegate string __ComInfo();
    __ComInfo Com_Info;
    public void Set(__ComInfo ptrfn_) => Com_Info = ptrfn_;
    #endregion

    #region "Declaration locales"

    /// <summary>
    /// CodeTrame returns one of these three codes. Each extractor compares it with the code it
    /// needs, so asking a field from a frame of another kind fails instead of reading a wrong word.
    /// </summary>
    const int __QD__ = 291, __QL__ = 1110, __QX__ = 1929;
    const int __none__ = 0;
    const int __SEQUENCE__ = 1;
    const int __PHASE__ = 2;
    /// <summary>
    /// The field constants are word indexes into the split frame; word 0 is the topic that
    /// CodeTrame checks.
    /// </summary>
    const int __POSITION__ = 5, __INPUT__ = 6, __OUTPUT__ = 7, __WL__ = 2;

    const int __WH__ = 4;

    const int __WTA__ = 6;

    const int __WTD__ = 7;

    const int __WN__ = 8;

    const int __GI__ = 12;

    const int __codeError__ = 1;
    #endregion

    /// <summary>
    /// Only a topic of exactly four characters is recognised, and only its fourth character counts,
    /// case-sensitively. For example "ABCD" gives __QD__, while "ABCd" or "ABCDE" give __none__,
    /// which matches no extractor's needed code.
    /// </summary>
    static int CodeTrame(String Topic)
    {
      if (string.IsNullOrEmpty(Topic)) return __none__;
      var l = Topic.Length;
      if (l == 4)
      {
        Char i = Topic[3];
        if (i == 'E') return __QX__;
        if (i == 'L') return __QL__;
        if (i == 'D') return __QD__;
      }
      return __none__;
    }

    #region "Trame decimal"
    /// <summary>
    /// The frame must hold at least one word, plus enough words for the requested index; both ' '
    /// and ':' separate words, and runs of separators are merged.
    /// </summary>
    bool ExtractDecimal(String Trame, int CodeTrameNeed, int Numero_de_Champs, ref int ValeurRetour)
    {
      ValeurRetour = -1;
      char[] Sep = { ' ', ':' };
      // The marker is removed before splitting, so it is never counted as a word and cannot move
      // the field indexes.
      Trame = Trame.Replace("12vE1", "");
      var listemot = Trame.Split(Sep, StringSplitOptions.RemoveEmptyEntries);

      int MyCodeTrame = CodeTrame(listemot[0]);
      if (MyCodeTrame != CodeTrameNeed)
      {
        return false;
      }

      // Some __QL__ frames carry one word more or fewer, and the requested index is moved to keep
      // the same field. With 20 words, field 8 is read from word 9 and field 12 from word 13; with
      // 19 words, field 7 is read from word 6.
      if (MyCodeTrame == __QL__)
      {
        if (listemot.Length == 19)
        {
          if (Numero_de_Champs == __WTD__) Numero_de_Champs--;
        }
        if (listemot.Length == 20)
        {
          if (Numero_de_Champs == __WN__) Numero_de_Champs++;
          if (Numero_de_Champs == __GI__) Numero_de_Champs++;
        }
      }

      // On a failed parse TryParse leaves 0 in ValeurRetour and returns false, so Get drops the
      // value and reports an error type.
      return int.TryParse(listemot[Numero_de_Champs], out ValeurRetour);
    }

    /// <summary>
    /// Only spaces separate words here and the marker is not removed. The word is read as plain hex
    /// digits, so "1F" gives 31, while a "0x" prefix makes the parse fail.
    /// </summary>
    bool ExtractHexaDecimal(String Trame, int CodeTrameNeed, int Numero_de_Champs, ref int ValeurRetour)
    {
      ValeurRetour = -1;
      char[] Sep = { ' ' };
      var ListeMot = Trame.Split(Sep, StringSplitOptions.RemoveEmptyEntries);

      int MyCodeTrame = CodeTrame(ListeMot[0]);

      if (MyCodeTrame != CodeTrameNeed)
      {
        return false;
      }

      return int.TryParse(ListeMot[Numero_de_Champs], System.Globalization.NumberStyles.HexNumber, null, out ValeurRetour);
    }
    #endregion
    #region "Trame String"
    /// <summary>
    /// Uses the same separators as ExtractDecimal but does no marker removal and no index shift;
    /// the word is returned as it stands.
    /// </summary>
    bool ExtractString(String Trame, int CodeTrameNeed, int Numero_de_Champs, ref String ValeurRetour)
    {
      ValeurRetour = string.Empty;
      char[] Sep = { ' ', ':' };
      var ListeMot = Trame.Split(Sep, StringSplitOptions.RemoveEmptyEntries);

      int MyCodeTrame = CodeTrame(ListeMot[0]);
      if (MyCodeTrame != CodeTrameNeed)
      {
        return false;
      }
      ValeurRetour = ListeMot[Numero_de_Champs];
      return true;
    }
    #endregion

    /// <summary>
    /// The return value is boxed: an int when TypeRetour is 2, a string when it is 3. An empty or
    /// null frame, an unlisted function number, or a failed extraction leaves the value null and
    /// TypeRetour 11.
    /// </summary>
    public object Get(int Numero_Fonction, ref int TypeRetour)
    {
      const int TypeNumerique = 2;
      const int TypeString = 3;
      const int TypeErreur = 11;
      object ValeurRetour = null;

      var Trame = Com_Info();

      if (!string.IsNullOrEmpty(Trame))
      {
        int ValTmp_Numerique = -1;
        string ValTmp_String = string.Empty;

        #region "Fonction MiShell"
        switch (Numero_Fonction)
        {
          case 1:
            if (ExtractDecimal(Trame, __QD__, __SEQUENCE__, ref ValTmp_Numerique))
            {
              ValeurRetour = ValTmp_Numerique;
              TypeRetour = TypeNumerique;
              return ValeurRetour;
            }
            break;
          case 2:
            if (ExtractDecimal(Trame, __QD__, __PHASE__, ref ValTmp_Numerique))
            {
              ValeurRetour = ValTmp_Numerique;
              TypeRetour = TypeNumerique; ;
              return ValeurRetour;
            }
            break;
          case 5:
            if (ExtractDecimal(Trame, __QD__, __POSITION__, ref ValTmp_Numerique))
            {
              ValeurRetour = ValTmp_Numerique;
              TypeRetour = TypeNumerique;
              return ValeurRetour;
            }
            break;
          case 6:
            if (ExtractHexaDecimal(Trame, __QD__, __INPUT__, ref ValTmp_Numerique))
            {
              ValeurRetour = ValTmp_Numerique;
              TypeRetour = TypeNumerique;
              return ValeurRetour;
            }
            break;
          case 7:
            if (ExtractHexaDecimal(Trame, __QD__, __OUTPUT__, ref ValTmp_Numerique))
            {
              ValeurRetour = ValTmp_Numerique;
              TypeRetour = TypeNumerique;
              return ValeurRetour;
            }
            break;

          case 11:
            if (ExtractDecimal(Trame, __QL__, __WL__, ref ValTmp_Numerique))
            {
              ValeurRetour = ValTmp_Numerique;
              TypeRetour = TypeNumerique;
              return ValeurRetour;
            }
            break;
          case 12:
            if (ExtractDecimal(Trame, __QL__, __WH__, ref ValTmp_Numerique))
            {
              ValeurRetour = ValTmp_Numerique;
              TypeRetour = TypeNumerique;
              return ValeurRetour;
            }
            break;
          case 13:
            if (ExtractDecimal(Trame, __QL__, __WTA__, ref ValTmp_Numerique))
            {
              ValeurRetour = ValTmp_Numerique;
              TypeRetour = TypeNumerique;
              return ValeurRetour;
            }
            break;
          case 14:
            if (ExtractDecimal(Trame, __QL__, __WTD__, ref ValTmp_Numerique))
            {
              ValeurRetour = ValTmp_Numerique;
              TypeRetour = TypeNumerique;
              return ValeurRetour;
            }
            break;
          case 15:
            if (ExtractDecimal(Trame, __QL__, __WN__, ref ValTmp_Numerique))
            {
              ValeurRetour = ValTmp_Numerique;
              TypeRetour = TypeNumerique; ;
              return ValeurRetour;
            }
            break;
          case 17:
            if (ExtractDecimal(Trame, __QL__, __GI__, ref ValTmp_Numerique))
            {
              ValeurRetour = ValTmp_Numerique;
              TypeRetour = TypeNumerique;
              return ValeurRetour;
            }
            break;
          case 21:
            if (ExtractString(Trame, __QX__, 1, ref ValTmp_String))
            {
              ValeurRetour = ValTmp_String;
              TypeRetour = TypeString;
              return ValeurRetour;
            }
            break;

        }
        #endregion
      }
      // Reached by every break in the switch and by an empty frame, so every failure path ends
      // with the error type.
      TypeRetour = TypeErreur;
      return ValeurRetour;
    }

  }
}
