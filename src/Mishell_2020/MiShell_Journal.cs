/*
 * Keeps a running log in a WinForms TextBox and can save it to a text file. Write goes through
 * Insert, which may drop the line, clear the box when the line limit is passed (saving first if
 * AutoSave is on), and prefix the time before Append adds the text and moves an optional
 * ProgressBar. Save writes the whole box to the journal path, or to a time-stamped variant, and
 * reports success or failure to the owner through the __JournalNotify delegate. Init must run
 * before any write or save, since the box is only known from then on.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
  public class MiShell_Journal
  {
    /// <summary>
    /// Default line limit and also its ceiling; SetLimite keeps any new limit between 100 and this
    /// value.
    /// </summary>
    private const int _MAX_LIGNE_ = 8000;

    /// <summary>
    /// These codes only decide which notification Save sends; the file is written the same way for
    /// all three.
    /// </summary>
    private const int __SAVE__ = 16;
    private const int __SAVEAS__ = 32;
    private const int __AUTOSAVE__ = 48;

    private const int __SAVEJNL_OK__ = 38994;
    private const int __SAVEJNL_FALSE__ = 38995;
    private const int __SAVEAS_OK__ = 38996;
    private const int __SAVEAS_FALSE__ = 38997;
    private const int __AUTOSAVE_OK__ = 38998;
    private const int __AUTOSAVE_FALSE__ = 38999;

    private __JournalNotify parentNotify;
    public delegate void __JournalNotify(int whattodo_, string complement_, ref string data_);

    #region "declaration locale"

    internal const string _nl_ = "\r\n";
    internal const string _tab_ = "\t";
    internal const string _nothing_ = "";

    private string myName;
    private string myFolder;
    private string MiShellVersion;
    private int MaxLigne;

    private TextBox jnl;
    private ProgressBar pgb;

    private bool f_AutoSave;
    private bool f_MultiFile;
    private bool f_TimeInJournal;
    private bool f_All_or_Diff;
    private bool f_OutputInJournal;

    private String LastSavefileName;
    private String LastWrite;
    #endregion

    #region "Proprieté public"
    public bool TimeInJournal { get => f_TimeInJournal; set => f_TimeInJournal = value; }
    public bool All_or_Diff { get => f_All_or_Diff; set => f_All_or_Diff = value; }
    public bool OutputInJournal { get => f_OutputInJournal; set => f_OutputInJournal = value; }
    public bool AutoSave { get => f_AutoSave; set => f_AutoSave = value; }
    public bool MultiFile { get => f_MultiFile; set => f_MultiFile = value; }

    /// <summary>
    /// The setter splits a full path into folder and file name, and the getter joins them again, so
    /// Name always gives the file that Save writes when MultiFile is off.
    /// </summary>
    public string Name
    {
      get
      {
        return Path.Combine(myFolder, myName);
      }
      set
      {
        myFolder = Path.GetDirectoryName(value);
        myName = Path.GetFileName(value);
      }
    }
    public TextBox JnlControl => jnl;
    public string Limit
    {
      get
      {
        return MaxLigne.ToString();
      }
      set
      {
        SetLimite(value);
      }
    }

    /// <summary>
    /// True only while the box holds no lines, since an empty TextBox gives an empty Lines array.
    /// </summary>
    public bool IsChangeLimit_OK => Count == 0;

    public MiShell_Journal(string appVersion_, string currentdirectory_, __JournalNotify notify_)
    {
      MiShellVersion = appVersion_;
      myFolder = currentdirectory_;
      myName = "MishellJournal.txt";
      MaxLigne = _MAX_LIGNE_;
      parentNotify = notify_;
    }

    /// <summary>
    /// Besides binding the box, this drops any progress bar set earlier and restores every option
    /// to its default, so Pgb and option setters must be called after Init.
    /// </summary>
    public void Init(ref TextBox _theControl)
    {
      jnl = _theControl;
      pgb = null;
      ResetValue();
    }

    /// <summary>
    /// LastSavefileName is updated before the write is tried, so a failed save still reports the
    /// path it tried.
    /// </summary>
    public bool Save(int CodeFonction)
    {
      const int SaveAs = __SAVEAS__;
      const int Save = __SAVE__;
      const int AutoSave = __AUTOSAVE__;

      String data = string.Empty;

      String Fullpath = Name;
      if (f_MultiFile)
      {
        Fullpath = Get_MultiFileName(Fullpath);
      }
      LastSavefileName = Fullpath;

      bool b = SaveJournal(Fullpath);

      if (CodeFonction == SaveAs)
      {
parentNotify(b ? __SAVEAS_OK__ : __SAVEAS_FALSE__, LastSavefileName, ref data);
        return b;
      }
      if (CodeFonction == Save)
      {
        parentNotify(b ? __SAVEJNL_OK__ : __SAVEJNL_FALSE__, LastSavefileName, ref data);
        return b;
      }
      if (CodeFonction == AutoSave)
      {
        parentNotify(b ? __AUTOSAVE_OK__ : __AUTOSAVE_FALSE__, LastSavefileName, ref data);
        return b;
      }
      // Any other code saves the file but sends no notification.
      return b;
    }
    #endregion

    #region "Local Propertie"
    private int Count => jnl.Lines.Length;
    /// <summary>
    /// The value must not be null, because its Maximum is set at once to the current limit.
    /// </summary>
    public ProgressBar Pgb
    {
      set
      {
        pgb = value;
        pgb.Maximum = MaxLigne;
      }
    }


    #endregion

    #region "fonction propres : jnl"
    private void ResetValue()
    {
      MaxLigne = _MAX_LIGNE_;
      if (pgb != null) pgb.Maximum = MaxLigne;
      TimeInJournal = true;
      All_or_Diff = true;
      OutputInJournal = true;
      AutoSave = false;
      MultiFile = false;
      // Seeds the last text seen by duplicate filtering, so in diff mode the first line is dropped
      // only if it equals this text.
      LastWrite = " joli moi de mai ";
      LastSavefileName = string.Empty;
    }

    public void Effacement()
    {
      jnl.Clear();
      if (pgb != null)
      {
        pgb.Value = 0;
        pgb.Maximum = MaxLigne;
      }
    }
    /// <summary>
    /// The count is taken before the new text is added, so the box is cleared only once it already
    /// holds more than MaxLigne lines.
    /// </summary>
    private bool IsOverFlow() => jnl.Lines.Length > MaxLigne;

    private string GetTime => System.DateTime.Now.ToLongTimeString() + " ";
    private string GetDate => System.DateTime.Now.ToShortDateString() + " ";
    private void Append(string texte_)
    {
      jnl.AppendText(texte_);
      if (pgb != null)
      {
        int len = Count;
        // The bar value is capped at the limit because a ProgressBar does not accept a Value above
        // its Maximum.
        pgb.Value = (len < MaxLigne) ? (len) : (MaxLigne);
      }
    }
    private void Insert(string _theText, string _nl_or_nothing_)
    {
      if (!OutputInJournal)
      {

        return;
      }
      // In diff mode the raw text is compared, before any time prefix, so a repeated message is
      // dropped even when its time would differ.
      if (!All_or_Diff)
      {
        if (_theText.CompareTo(LastWrite) == 0)
        {
          return;
        }
        LastWrite = _theText;
      }
      // With AutoSave on, the full box is written before it is cleared. Without MultiFile every
      // overflow overwrites the same file.
      if (IsOverFlow())
      {
        if (f_AutoSave)
        {
          Save(__AUTOSAVE__);
        }
        Effacement();
      }

      if (TimeInJournal)
      {
        Append(GetTime + _theText + _nl_or_nothing_);
      }
      else
      {
        Append(_theText + _nl_or_nothing_);
      }
    }

    #region "fonction propres et public"
    internal void Generique(string _theName) { ResetValue(); Entete(_theName); }
    /// <summary>
    /// Appends directly, so the header skips the output switch, duplicate filtering, the overflow
    /// check and the time prefix.
    /// </summary>
    public void Entete(string scriptfilename_)
    {
      Append(string.Format(";Script [{0}] {1} {2} by v{3}{4}"
        , scriptfilename_, GetDate, GetTime, MiShellVersion, _nl_));
    }
    #endregion

    #region "fonction public"
    /// <summary>
    /// With With_NewLine false the next write continues the same line, but it still gets its own
    /// time prefix.
    /// </summary>
    public void Write(string _theText, bool With_NewLine = true) => Insert(_theText, With_NewLine ? _nl_ : _nothing_);
    #endregion

    /// <summary>
    /// Adds the current date and time before the extension. At 09:05:03, for example, the name ends
    /// in "__09h05m03" followed by the extension, so two saves within the same second use the same
    /// file.
    /// </summary>
    private string Get_MultiFileName(string base_)
    {
      var date = DateTime.Now;
      var apptime = date.ToString("yyyy_MM_dd__") + date.Hour.ToString("D2") + 'h' + date.Minute.ToString("D2") + 'm' + date.Second.ToString("D2");
      var directory = Path.GetDirectoryName(base_);
      var Name = Path.GetFileNameWithoutExtension(base_);
      var Ext = Path.GetExtension(base_);
      var m = Path.Combine(directory, Name + apptime);
      m += Ext;
      return m;
    }
    #endregion

    #region "Save To File"
    /// <summary>
    /// Any exception from writing, such as a bad path or a denied access, makes this return false,
    /// and Save turns that result into the failure notification.
    /// </summary>
    private bool SaveJournal(string Fullpath_)
    {
      string exmess;

      string toJournal = jnl.Text;
      bool ok = false;

      try
      {
        File.WriteAllText(Fullpath_, toJournal);
        ok = true;
      }
      catch (Exception ex)
      {
        exmess = ex.Message;
      }

      if (ok)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Text that is not a number leaves the limit unchanged. Otherwise "50" gives 100, "9000" gives
    /// 8000, and "2500" is kept as it is.
    /// </summary>
    private void SetLimite(string newvalue)
    {
      if (int.TryParse(newvalue, out int ret))
      {
        if (ret >= 100)
        {
          if (ret <= _MAX_LIGNE_)
          {
            MaxLigne = ret;
          }
          else
          {
            MaxLigne = _MAX_LIGNE_;
          }
        }
        else
        {
          MaxLigne = 100;
        }
        if (pgb != null) pgb.Maximum = MaxLigne;
      }
    }
    #endregion
  }
}
