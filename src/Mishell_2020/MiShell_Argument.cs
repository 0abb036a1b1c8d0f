using System;
using System.IO;

namespace DaldeTia.MiShell_2020
{
  /// <summary>
  /// Reads the process command line once, at construction, into flags that the getters expose.
  /// </summary>
  internal class MiShell_Argument
  {
    public delegate void PtrDebug(string _ptr);

    private bool f_StartFromArg;
    private bool f_ScriptIsSet;
    private bool f_ComsSetting;
    private string Setting;
    private string Script;
    private int Nbre;
    private string ExePath;

    #region "Inerrogation des variables"
    public bool Is_StartAuto => f_StartFromArg;
    public bool Is_ScriptFile => f_ScriptIsSet;
    public bool Is_ComSetting => f_ComsSetting;
    public string ComSetting => Setting;
    public string ScriptName => Script;
    public string MiShellPath => ExePath;
    #endregion

    private void InitialisationDesLocales()
    {
      f_StartFromArg = false;
      f_ScriptIsSet = false;
      f_ComsSetting = false;
      Setting = string.Empty;
      Script = string.Empty;
      ExePath = string.Empty;
      Nbre = 0;
    }

    private readonly PtrDebug _CallDebug;

    private void Debug(string _texte) => _CallDebug?.Invoke(_texte);

    public MiShell_Argument(PtrDebug _calldebug = null)
    {
      _CallDebug = _calldebug;
      InitialisationDesLocales();
      Analyse_LigneAppel();
    }

    private void Analyse_LigneAppel()
    {
      // Element 0 is the executable path, so a call with no arguments gives a length of 1.
      string[] TheLine = Environment.GetCommandLineArgs();
      Nbre = TheLine.Length;

      ExePath = Path.GetDirectoryName(TheLine[0]);
      if (Nbre == 1) //MiShell without arg
      {
        return;
      }
      string TmpArg;
      // A first argument that does not begin with '/' is taken as the script name; the options
      // after it, or a first '/' option, go through the loop below.
      if (Nbre >= 2) //MiShell Script [options]
      {
        TmpArg = TheLine[1];
        if (TmpArg.IndexOf('/') != 0)
        {
          Script = TmpArg;
          f_ScriptIsSet = true;
          if (Nbre == 2) return;
        }
      }

      char[] cut = { ' ', '=' };
      bool skipfirst = true;
      foreach (var param in TheLine)
      {
        if (skipfirst == false)
        {
          // The trailing space keeps the Trim and Substring calls below working on a bare option
          // with no value.
          TmpArg = param.ToLower() + ' ';

          // script
          if (TmpArg.IndexOf("/script") == 0)
          {
            // The '=' position is found in the lowered copy, but the value is cut from the
            // original param so the script path keeps its case; the indexes match because only a
            // trailing space was added.
            // A bare /script names no script and sets nothing.
            int pos = TmpArg.IndexOf('=');
            if (pos != -1)
            {
              TmpArg = param.Substring(pos + 1);
              Script = TmpArg.Trim(cut);
              f_ScriptIsSet = true;
            }
          }

          if (TmpArg.IndexOf("/comsetting") == 0)
          {
            // Both /comsetting and /$set fill the same Setting, so when both are given the later
            // one wins.
            Setting = TmpArg.Substring("/comsetting".Length).Trim(cut);
            f_ComsSetting = true;
          }
          if (TmpArg.IndexOf("/$set") == 0)
          {
            Setting = TmpArg.Substring("/$set".Length).Trim(cut);
            f_ComsSetting = true;
          }


          if (string.Compare(TmpArg.Trim(), "/autostart", true) == 0)
          {
            f_StartFromArg = true;
          }
        }
        skipfirst = false;
      }
    }
  }
}
