/*
 * Shows a borderless strip form that sends a text file line by line through a caller-supplied send
 * delegate, painting progress inside the file-name label and listing failures below it. DownLoad
 * chooses the mode, places the form and checks the file; in auto mode it runs Process_Download at
 * once. On success it starts a one-second timer whose tick calls Conclusion to hide the form; on
 * failure it switches to manual so the start label can retry. Each line first passes through
 * ptrAnalyse, which decides whether it is sent and what text goes out. The flags fl_Run,
 * fl_Cancel, fl_Done and fl_Fail tie the send loop to the quit click, which can run mid-loop
 * because the loop calls Application.DoEvents.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DaldeTia.MiTools {
  public class Mi_DownLoadTool : Form {
    public delegate void TypeDelegate_Debug(string _texte);
    /// <summary>
    /// Process_Download treats a returned value above 0x8000 as a failed send; 0x8000 itself counts
    /// as success.
    /// </summary>
    public delegate int TypeDelegate_Send(string _texte);
    /// <summary>
    /// WhereIsTheLocation uses the int returned for "WhereX" and "WhereY" as the form position;
    /// Conclusion ignores the return value.
    /// </summary>
    public delegate int TypeDelegate_Notify(string _texte, int _cr);
    /// <summary>
    /// Returns true when the line must be sent; the text to send is written through the ref
    /// parameter, which is left untouched on false.
    /// </summary>
    public delegate bool TypeDelegate_Analyse(string _lignefichier, ref string _cmdetosend);

    /// <summary>
    /// Each Visual overload handles only the values meant for its argument type and ignores the
    /// rest, so passing a value with the wrong argument type silently does nothing.
    /// </summary>
    private enum Visuel {
      _InitAll_, _ModeOption_, _DisplayMain_
      , _DisplayFileName_
      , _SetTipsFullFileName_
      , _FileNotExist_
      , _ResetProgress_
      , _DisplayProgess_
      , _DisplayError_
      , _ClearError_
      , _FirstView_, _StartView_, _StartHide_
      , _ResetHeightForm_, _IncHeightForm_
      , Last
    }

    private enum Info {
      FormWidth, FormHeight
      , FileNameWidth
      , ErrorLineHeight
      , FileNameBkColor, ProgressBkColor
      , Last
    }

    /// <summary>
    /// These values are compared only for equality; DownLoad_Option holds one of them after
    /// DownLoad, or 0 before the first call.
    /// </summary>
    private const int __MODE_AUTO__ = 5240;
    private const int __MODE_MANUAL__ = 9609;
    private const int __MODE_NOTHING__ = 13975;

    private Label l_progress;
    private Label l_Download;
    private Label l_name;
    private TextBox tb_ListError;
    private Label l_Coin;
    private Label l_Start;
    private ToolTip toolTip1;
    private Label l_quit;
    private Timer timer1;
    private System.ComponentModel.IContainer components = null;
    private Panel p_DownLoad;

    private TypeDelegate_Debug ptrDebug;
    private TypeDelegate_Send ptrSend;
    private TypeDelegate_Notify ptrNotify;
    private TypeDelegate_Analyse ptrAnalyse;

    private bool fl_MouseIsDown = false;
    private int Ancrage_X = 0;
    private int Ancrage_Y = 0;

    private string FileName;
    /// <summary>
    /// Text actually drawn in l_name by the paint handler, possibly shortened with ".." path
    /// segments; FileName keeps the full path.
    /// </summary>
    private string DisplayName;
    private Point Where;
    private int DownLoad_Option;
    /// <summary>
    /// Pixel height of one error line, measured once during _InitAll_ and used to size
    /// tb_ListError.
    /// </summary>
    private int H_LigneError;
    private bool fl_Cancel;
    private bool fl_Done;
    private bool fl_Fail;
    private bool fl_Run;
    private bool fl_NeedToUpper;
    /// <summary>
    /// Br_Fond paints the unfilled part of the bar; Br_Pen switches between Br_Good and Br_Bad so
    /// the filled part turns red after the first failed send.
    /// </summary>
    private Brush Br_Fond;
    private Brush Br_Pen;
    private Brush Br_Black;
    private Brush Br_Good;
    private Brush Br_Bad;
    private Font Fnt;

    private Color StartColor;
    /// <summary>
    /// Whole percentage from 0 to 100, read by Lname__Paint to size the bar.
    /// </summary>
    private decimal Glb_Visu;
    private string StartText;
    private const bool __INUTILE__ = false;
    private const bool __UTILE__ = true;

    /// <summary>
    /// InitializeComponent must run before Visual(_InitAll_) and before Fnt is read, because both
    /// use the controls it creates; _InitAll_ replaces the white Br_Fond with l_name's own back
    /// color.
    /// </summary>
    public Mi_DownLoadTool(TypeDelegate_Send _ptr) {
      Set_Analyse();
      Br_Fond = new SolidBrush(Color.White);
      Br_Black = new SolidBrush(Color.Black);
      Br_Good = new SolidBrush(Color.LightGreen);
      Br_Bad = new SolidBrush(Color.Red);
      Br_Pen = Br_Good;
      InitializeComponent();
      Visual(Visuel._InitAll_);
      this.Fnt = l_name.Font;
      fl_Done = false;
      fl_Fail = false;
      fl_Cancel = false;
      fl_NeedToUpper = false;
      ptrDebug = null;
      ptrNotify = null;
      ptrSend = _ptr;
      FileName = string.Empty;
      DisplayName = string.Empty;
      DownLoad_Option = 0;
      Where = new Point(0, 0);
    }

    private void Output(string texte) {
      this.ptrDebug?.Invoke(texte);
    }

    private Color Get_Color(Info _whatinfo) {
      switch (_whatinfo) {
      case Info.FileNameBkColor:
        return this.l_name.BackColor;
      case Info.ProgressBkColor:
        return this.l_progress.BackColor;
      default:
        return Color.Red;
      }
    }

    /// <summary>
    /// FormHeight is the bottom of l_Coin plus the panel top plus 4 px of margin; with the designer
    /// layout that is 19 + 1 + 2 + 0 + 2 = 24.
    /// </summary>
    private int Get_Info(Info _whatinfo) {
      switch (_whatinfo) {
      case Info.FormWidth:
        return this.p_DownLoad.Width;
      case Info.FormHeight:
        return this.l_Coin.Height + this.l_Coin.Top + 2 + this.p_DownLoad.Top + 2;
      case Info.ErrorLineHeight:
        // One error line is the measured height of a sample text in the error box font, plus 2 px.
        var _size = System.Windows.Forms.TextRenderer.MeasureText("CR = 0x8008", this.tb_ListError.Font);
        return _size.Height + 2;
      case Info.FileNameWidth:
        return this.l_name.Width;
      default:
        return 0;
      }
    }

    private void Visual(Visuel _WhatToDo) {
      Visual(_WhatToDo, "");
    }

    private void Visual(Visuel _WhatToDo, decimal _moreInfo) {
      switch (_WhatToDo) {
      case Visuel._DisplayProgess_:
        // Right-aligns the percentage in three characters, such as " 42%"; invalidating l_name
        // makes its Paint handler redraw the bar at the new width.
        this.l_progress.Text = $"{_moreInfo,3}%";
        this.l_name.Invalidate();
        break;
      }
    }

    private void Visual(Visuel _WhatToDo, string _moreInfo) {
      switch (_WhatToDo) {
      case Visuel._InitAll_:
        Br_Fond = new SolidBrush(Get_Color(Info.FileNameBkColor));
        StartText = this.l_Start.Text;
        StartColor = this.l_Start.ForeColor;
        H_LigneError = Get_Info(Info.ErrorLineHeight);
        break;
      case Visuel._DisplayFileName_:
        this.l_name.Text = _moreInfo;
        break;
      case Visuel._DisplayError_:
        break;
      case Visuel._ClearError_:
        Br_Pen = Br_Good;
        // Shrinks the error box back, empties it and hides it, then cuts the form down to the
        // strip height.
        this.tb_ListError.Height = 2 * H_LigneError;
        this.tb_ListError.Clear();
        this.tb_ListError.Visible = false;
        Visual(Visuel._ResetHeightForm_);
        break;
      case Visuel._FirstView_:
        Br_Pen = Br_Good;
        this.Visible = true;
        this.tb_ListError.Visible = false;
        Visual(Visuel._ResetHeightForm_);
        // Places the form at Where, with X shifted by the form's left padding.
        this.Left = Where.X + Padding.Left;
        this.Top = Where.Y;
        this.TopMost = true;
        Visual(Visuel._ResetProgress_);
        break;
      case Visuel._SetTipsFullFileName_:
        this.toolTip1.SetToolTip(this.l_name, _moreInfo);
        break;
      case Visuel._FileNotExist_:
        Visual(Visuel._DisplayFileName_, "Fichier inexistant");
        break;
      case Visuel._ResetProgress_:
        Visual(Visuel._DisplayProgess_, 0M);
        break;
      case Visuel._StartView_:
        this.l_Start.Visible = true;
        this.l_Start.Text = this.StartText;
        this.l_Start.ForeColor = this.StartColor;
        this.l_Start.Enabled = true;
        break;
      case Visuel._StartHide_:
        this.l_Start.Visible = false;
        this.l_Start.Text = this.StartText;
        this.l_Start.ForeColor = this.StartColor;
        this.l_Start.Enabled = false;
        break;
      case Visuel._ResetHeightForm_:
        // Same formula as Get_Info(Info.FormHeight), so the form shows only the strip.
        this.Height = this.l_Coin.Height + this.l_Coin.Top + 2 + this.p_DownLoad.Top + 2;
        break;
      }
    }

    private void Visual(Visuel _WhatToDo, int _moreInfo) {
      switch (_WhatToDo) {
      case Visuel._ModeOption_:
        switch (_moreInfo) {
        // Shown when the file is missing: the start label is visible but disabled, so no download
        // can begin.
        case Mi_DownLoadTool.__MODE_NOTHING__:
          this.l_Start.Visible = true;
          this.l_Start.Text = "L";
          this.l_Start.ForeColor = Color.Red;
          this.l_Start.Enabled = false;
          break;
        case Mi_DownLoadTool.__MODE_MANUAL__:
          Visual(Visuel._StartView_);
          break;
        case Mi_DownLoadTool.__MODE_AUTO__:
          Visual(Visuel._StartHide_);
          break;
        }
        break;
      }
    }

    private void Visual(Visuel _WhatToDo, bool _moreInfo) {
      switch (_WhatToDo) {
      case Visuel._DisplayMain_:
        bool _upper = _moreInfo;
        this.l_Download.Text = (_upper) ? "Download" : "download";
        break;
      }
    }

    private void Notify(string _notify = "", int _leCR = 0) {
      this.ptrNotify?.Invoke(_notify,_leCR);
    }

    /// <summary>
    /// Restores the default analyser; Process_Download calls ptrAnalyse for every non-null line
    /// whenever ptrSend is set.
    /// </summary>
    public void Set_Analyse() {
      Set_Analyse(AnalyseForDownLoad);
    }
    public void Set_Analyse(TypeDelegate_Analyse _ptr) {
      this.ptrAnalyse = _ptr;
    }

    public TypeDelegate_Debug Set_Debug {
      set {
        this.ptrDebug = value;
      }
    }

    public TypeDelegate_Notify Set_Notify {
      set {
        this.ptrNotify = value;
      }
    }

    /// <summary>
    /// Hiding the start label disables it while the send runs synchronously, so a click let through
    /// by DoEvents cannot start a second pass.
    /// </summary>
    private void L_Start_Click(object sender, EventArgs e) {
      Visual(Visuel._ClearError_);
      Visual(Visuel._StartHide_);
      Process_Download(this.FileName, fl_NeedToUpper);
      Visual(Visuel._StartView_);
    }

    private void L_quit_Click(object sender, EventArgs e) {
      Conclusion();
    }

    /// <summary>
    /// _option true selects auto mode and false selects manual mode. A missing file forces
    /// __MODE_NOTHING__. In auto mode a failed pass drops to manual so the start label can retry,
    /// while a clean pass closes the form through the one-second timer.
    /// </summary>
    public void DownLoad(string _filename, bool _option = true, bool _Upper = false, int _posX = 0, int _posY = 0)  {
      fl_Run = false;
      DownLoad_Option = ( _option==true) ? __MODE_AUTO__ : __MODE_MANUAL__;
      fl_NeedToUpper = _Upper;
      Visual(Visuel._DisplayMain_, fl_NeedToUpper);

      Glb_Visu = 0;
      FileName = _filename;
      DisplayName = _filename;
      Where = WhereIsTheLocation(_posX, _posY);
      Visual(Visuel._FirstView_);
      Visual(Visuel._SetTipsFullFileName_, FileName);
      if (!System.IO.File.Exists(FileName))
      {
        Visual(Visuel._FileNotExist_);
        DownLoad_Option = __MODE_NOTHING__;
      } else {
        // Adapte_Filename_Display always returns true, and it rewrites DisplayName in place until
        // it fits the label width.
        if (!Adapte_Filename_Display(ref DisplayName,Get_Info(Info.FileNameWidth) ))
        {
          DisplayName = "... !! out of scope !! ...";
        }
        Visual(Visuel._DisplayFileName_, DisplayName);
      }
      Visual(Visuel._ModeOption_, DownLoad_Option);

      if (DownLoad_Option == __MODE_AUTO__)
      {
        Visual(Visuel._ClearError_);
        Process_Download(FileName, fl_NeedToUpper);
        if (fl_Fail) {
          DownLoad_Option = __MODE_MANUAL__;
          Visual(Visuel._StartView_);
        } else {
          timer1.Start();
        }
      }
    }

    /// <summary>
    /// Coordinates are used as given only when both are positive. For example, (0, 50) falls
    /// through, and a parentless form with a notify delegate asks it for "WhereX" and "WhereY",
    /// passing the form width and height. Otherwise the position is (100, 200).
    /// </summary>
    public Point WhereIsTheLocation(int _OnX, int _OnY) {
      Point _where = new Point(_OnX, _OnY);
      if ((_OnX > 0) & (_OnY > 0 ))
      {
        return _where;
      } else
      {
        if (this.Parent == null)
        {
          if (ptrNotify!=null)
          {
            _OnX = ptrNotify("WhereX", Get_Info(Info.FormWidth));
            _OnY = ptrNotify("WhereY", Get_Info(Info.FormHeight));
            _where.X = _OnX;
            _where.Y = _OnY;
            return _where;
          }
        }
        _where.X = 100;
        _where.Y = 200;
        return _where;
      }
    }

    /// <summary>
    /// Resets the three status flags, then reads the file to its end or until fl_Cancel is set. A
    /// missing file ends at once with both fl_Done and fl_Fail set.
    /// </summary>
    private void Process_Download(string _TheFile, bool _needToUpper) {
      string _data;
      int _err;
      long _bytetosend = 0;
      bool _endfile = false;
      int _ligne = 0;

      this.fl_Cancel = false;
      this.fl_Done = false;
      this.fl_Fail = false;

      if (!System.IO.File.Exists(_TheFile))
      {
        this.fl_Done = true;
        this.fl_Fail = true;
        return;
      }
      System.IO.FileInfo _info = new System.IO.FileInfo(_TheFile);
      long l = _info.Length;

      System.IO.StreamReader _file = System.IO.File.OpenText(_TheFile);

      try {
        while (!_endfile) {
          this.fl_Run = true;
          _data = _file.ReadLine();
          Output($"file = [{_data}]");
          _ligne++;
          if (_data != null) {
            if (this.ptrSend != null) {
              if (ptrAnalyse(_data, ref _data)) {
                if (_needToUpper)
                {
                  _data = _data.ToUpper();
                }
                // A failed send marks the pass as failed and logs it, but the loop carries on with
                // the next line.
                _err = this.ptrSend(_data);
                if (_err > 0x8000) {
                  this.fl_Fail = true;
                  Display_Error(_data, _err, _ligne);
                }
              }
            }
            // Progress assumes two line-ending bytes per line, using long division. For a
            // 1000-byte file whose first line is 48 characters, the running count becomes 50 and
            // Glb_Visu becomes 5.
            _bytetosend += _data.Length + 2; // un CR LF
            this.Glb_Visu = _bytetosend * 100 / l;
            Visual(Visuel._DisplayProgess_, this.Glb_Visu);
            // Lets repaints and clicks run inside this synchronous loop; a quit click sets
            // fl_Cancel, which is checked once the current line is done.
            Application.DoEvents();

          } else {
            // An empty file returns null on the first read, so the division by the file length
            // above is never reached.
            _endfile = true;
            this.fl_Done = true;
            this.Glb_Visu = 100;
            Visual(Visuel._DisplayProgess_, this.Glb_Visu);
            this.fl_Run = false;
          }
          if (fl_Cancel) {
            _endfile = true;
            this.fl_Done = true;
          }
        }
      }
      finally {
        if (_file != null) ((IDisposable)_file).Dispose();
      }

    }

    private void Display_Error(string _cmde_In_Error, int _cr, int _ligne) {

      Br_Pen = Br_Bad;

      if (!this.tb_ListError.Visible)
      {
        this.tb_ListError.Visible = true;
        this.tb_ListError.Width = p_DownLoad.Width;
        this.tb_ListError.Top = p_DownLoad.Top + p_DownLoad.Height + 2;
        this.tb_ListError.Left = p_DownLoad.Left;
        this.tb_ListError.Height = 3 * H_LigneError;
      } else
      {
        if (this.tb_ListError.Height / H_LigneError < 15)
        {
          this.tb_ListError.Height += H_LigneError;
          if (!(this.tb_ListError.ScrollBars == ScrollBars.Horizontal)) {
            this.tb_ListError.ScrollBars = ScrollBars.Horizontal;
          }
        } else
        {
          if (!(this.tb_ListError.ScrollBars == ScrollBars.Both)) {
            this.tb_ListError.ScrollBars = ScrollBars.Both;
          }
        }
      }
      this.Height = this.tb_ListError.Top + this.tb_ListError.Height + 10;
      this.tb_ListError.AppendText($"[L{_ligne:D4} 0x{_cr:X4}] > {_cmde_In_Error}\r\n");

    }

    private void Lname__Paint(object sender, PaintEventArgs e) {
      // In __MODE_NOTHING__ the label paints its own text, so "Fichier inexistant" stays visible
      // without a bar.
      if (this.DownLoad_Option == __MODE_NOTHING__) return;

      Graphics g = e.Graphics;
      Rectangle r = ((Control)sender).ClientRectangle;
      // Bar width is percent/100 of the label width, so 25% of a 400 px label fills 100 px.
      decimal _dim = this.Glb_Visu / 100 * r.Width;

      // Paints the filled part of the bar, then the background for the rest, then the display name
      // on top.
      g.FillRectangle(this.Br_Pen, 0, 0, (float)_dim, r.Height);
      g.FillRectangle(this.Br_Fond, (float)_dim, 0, r.Width, r.Height);
      g.DrawString(this.DisplayName, this.Fnt, this.Br_Black, (float)r.Left, (float)r.Top);
    }

    private void Bn_DownLoad_Click(object sender, EventArgs e) {
      this.TopMost = !TopMost;
    }

    /// <summary>
    /// While a pass is running, this only raises fl_Cancel and reports "Cancel"; the loop stops
    /// after its current line. Otherwise it reports "Quit". Either way the form is hidden, not
    /// closed.
    /// </summary>
    private void Conclusion() {
      if (this.fl_Run) {
        this.fl_Cancel = true;
        Notify("Cancel", 0);
        Output("*********************** DOWNLOAD IS CANCELLED ***********************");

      } else {
        Notify("Quit", 0);
        Output("***********************    DOWNLOAD IS DONE   ***********************");
      }
      this.Visible = false;
    }

    private void L_Coin_MouseDown(object sender, MouseEventArgs e) {
      fl_MouseIsDown = true;
      // The anchor is the press point in l_Coin coordinates; later moves shift the form by the
      // mouse's offset from it.
      Ancrage_X = e.X;
      Ancrage_Y = e.Y;
      l_Coin.Cursor = Cursors.Cross;
    }

    private void L_Coin_MouseUp(object sender, MouseEventArgs e) {
      fl_MouseIsDown = false;
      l_Coin.Cursor = Cursors.Hand;
    }

    private void L_Coin_MouseMove(object sender, MouseEventArgs e) {
      if (fl_MouseIsDown) {
        // l_Coin sits in p_DownLoad, which sits in the form, so Parent.Parent is the form being
        // dragged.
        int _nx = l_Coin.Parent.Parent.Left + e.X - Ancrage_X;
        int _ny = l_Coin.Parent.Parent.Top + e.Y - Ancrage_Y;
        // A move that would put the left or top edge at zero or below is ignored.
        if ((_nx > 0) & (_ny > 0)) {
          l_Coin.Parent.Parent.Left = _nx;
          l_Coin.Parent.Parent.Top = _ny;
        }
      }
    }

    /// <summary>
    /// Repeatedly replaces the next path segment with ".." until the measured text is narrower than
    /// width, or until Tronque has nothing left to replace. For example, "C:\a\b\f.txt" becomes
    /// "C:\..\b\f.txt", then "C:\..\..\f.txt", then "C:\..\..\..".
    /// </summary>
    private bool Adapte_Filename_Display(ref string filename, int width) {
      Size _size;
      bool ok = false;
      string a = filename;

      while (!ok) {
        _size = System.Windows.Forms.TextRenderer.MeasureText(a, this.l_name.Font);
        if (_size.Width < width) {
          ok = true;
        } else {
          if (!Tronque(ref a)) {
            ok = true;
          }
        }
      }
      filename = a;
      return true;
    }

    /// <summary>
    /// Splits on backslashes and turns the first segment after the first one that is not already
    /// ".." into "..", then rebuilds the path. Returns false when there is a single segment or
    /// every later segment is already "..".
    /// </summary>
    private bool Tronque(ref string _filename) {
      string t = _filename;
      char[] delimiters = new char[] { '\\' };

      var a = t.Split(delimiters);

      int i = 0;
      bool fini = false;

      if (a.Length == 0) return false;

      foreach (var param in a) {
        if (i != 0 && !fini) {
          if (param.CompareTo("..") != 0) {
            a[i] = "..";
            fini = true;
          }
        }
        i++;
      }

      if (!fini) return false;

      t = a[0];

      i = 0;
      foreach (var param in a) {
        if (i != 0) {
          t += '\\' + param;
        }
        i++;
      }

      _filename = t;
      return true;
    }

    private void Timer1_Tick(object sender, EventArgs e) {
      // Stopping first makes the tick fire only once; after a clean pass fl_Run is false, so
      // Conclusion reports "Quit".
      timer1.Stop();
      Conclusion();
    }

    public bool AnalyseForDownLoad(string _in, ref string _out) {
      char[] sep = { ' ', '\t' };
      string _result = _in;
      _result = _result.Trim(new char[] { ' '});
      
      if (string.IsNullOrEmpty(_result)) return false;

      _result = _result.Trim(sep);
      if (string.IsNullOrEmpty(_result)) return false;
      if (_result[0] == '*') return false;   // NE PAS ENVOYER Les commentaires IAR
      if (_result[0] == ';') return false;   // NE PAS ENVOYER Les commentaires Mac
      if (_result.StartsWith("/*")) return false; // NE PAS ENVOYER Les commentaires C
      if (_result.StartsWith("//")) return false; // NE PAS ENVOYER Les commentaires C

      _result = _result.Trim();
      if (string.IsNullOrEmpty(_result)) return false;

      var posi = _result.IndexOf(";");
      if (posi != -1) _result = _result.Substring(0, posi);

      posi = _result.IndexOf("//");
      if (posi != -1) _result = _result.Substring(0, posi);

      _result = _result.Replace('\t', ' ');
      _result = _result.Trim();
      if (string.IsNullOrEmpty(_result)) return false;

      _out = _result;
      return true;
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Code généré par le Concepteur Windows Form

    /// <summary>
    /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
    /// le contenu de cette méthode avec l'éditeur de code.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.p_DownLoad = new System.Windows.Forms.Panel();
      this.l_quit = new System.Windows.Forms.Label();
      this.l_Start = new System.Windows.Forms.Label();
      this.l_name = new System.Windows.Forms.Label();
      this.l_Coin = new System.Windows.Forms.Label();
      this.l_progress = new System.Windows.Forms.Label();
      this.l_Download = new System.Windows.Forms.Label();
      this.tb_ListError = new System.Windows.Forms.TextBox();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.p_DownLoad.SuspendLayout();
      this.SuspendLayout();
      // 
      // p_DownLoad
      // 
      this.p_DownLoad.BackColor = System.Drawing.Color.LightGray;
      this.p_DownLoad.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.p_DownLoad.Controls.Add(this.l_quit);
      this.p_DownLoad.Controls.Add(this.l_Start);
      this.p_DownLoad.Controls.Add(this.l_name);
      this.p_DownLoad.Controls.Add(this.l_Coin);
      this.p_DownLoad.Controls.Add(this.l_progress);
      this.p_DownLoad.Controls.Add(this.l_Download);
      this.p_DownLoad.Location = new System.Drawing.Point(0, 0);
      this.p_DownLoad.Name = "p_DownLoad";
      this.p_DownLoad.Size = new System.Drawing.Size(663, 24);
      this.p_DownLoad.TabIndex = 3;
      // 
      // l_quit
      // 
      this.l_quit.AutoEllipsis = true;
      this.l_quit.AutoSize = true;
      this.l_quit.BackColor = System.Drawing.Color.LightGray;
      this.l_quit.Cursor = System.Windows.Forms.Cursors.Hand;
      this.l_quit.Font = new System.Drawing.Font("Wingdings", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
      this.l_quit.ForeColor = System.Drawing.Color.Black;
      this.l_quit.Location = new System.Drawing.Point(623, 1);
      this.l_quit.Name = "l_quit";
      this.l_quit.Size = new System.Drawing.Size(31, 21);
      this.l_quit.TabIndex = 9;
      this.l_quit.Text = "x";
      this.l_quit.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
      this.toolTip1.SetToolTip(this.l_quit, "Quit , Cancel  operation if downloading");
      this.l_quit.Click += new System.EventHandler(this.L_quit_Click);
      // 
      // l_Start
      // 
      this.l_Start.Cursor = System.Windows.Forms.Cursors.Hand;
      this.l_Start.Font = new System.Drawing.Font("Wingdings", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
      this.l_Start.ForeColor = System.Drawing.Color.ForestGreen;
      this.l_Start.Location = new System.Drawing.Point(585, 1);
      this.l_Start.Name = "l_Start";
      this.l_Start.Size = new System.Drawing.Size(30, 19);
      this.l_Start.TabIndex = 8;
      this.l_Start.Text = "\uF0E8";
      this.toolTip1.SetToolTip(this.l_Start, "Start  (or Restart) the download");
      this.l_Start.Click += new System.EventHandler(this.L_Start_Click);
      // 
      // l_name
      // 
      this.l_name.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.l_name.Location = new System.Drawing.Point(110, 1);
      this.l_name.Name = "l_name";
      this.l_name.Size = new System.Drawing.Size(400, 19);
      this.l_name.TabIndex = 0;
      this.l_name.Text = "test";
      this.l_name.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.toolTip1.SetToolTip(this.l_name, "FileName");
      this.l_name.Paint += new System.Windows.Forms.PaintEventHandler(this.Lname__Paint);
      // 
      // l_Coin
      // 
      this.l_Coin.BackColor = System.Drawing.Color.LightGray;
      this.l_Coin.Cursor = System.Windows.Forms.Cursors.Hand;
      this.l_Coin.Font = new System.Drawing.Font("Wingdings", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
      this.l_Coin.ForeColor = System.Drawing.Color.Black;
      this.l_Coin.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
      this.l_Coin.Location = new System.Drawing.Point(1, 1);
      this.l_Coin.Name = "l_Coin";
      this.l_Coin.Size = new System.Drawing.Size(19, 19);
      this.l_Coin.TabIndex = 7;
      this.l_Coin.Text = "\uF0B1";
      this.l_Coin.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.toolTip1.SetToolTip(this.l_Coin, "Move  form on mouse down");
      this.l_Coin.MouseDown += new System.Windows.Forms.MouseEventHandler(this.L_Coin_MouseDown);
      this.l_Coin.MouseMove += new System.Windows.Forms.MouseEventHandler(this.L_Coin_MouseMove);
      this.l_Coin.MouseUp += new System.Windows.Forms.MouseEventHandler(this.L_Coin_MouseUp);
      // 
      // l_progress
      // 
      this.l_progress.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.l_progress.Location = new System.Drawing.Point(511, 1);
      this.l_progress.Name = "l_progress";
      this.l_progress.Size = new System.Drawing.Size(66, 19);
      this.l_progress.TabIndex = 3;
      this.l_progress.Text = "100%";
      this.l_progress.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // l_Download
      // 
      this.l_Download.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.l_Download.ForeColor = System.Drawing.SystemColors.GrayText;
      this.l_Download.Location = new System.Drawing.Point(20, 1);
      this.l_Download.Name = "l_Download";
      this.l_Download.Size = new System.Drawing.Size(90, 19);
      this.l_Download.TabIndex = 2;
      this.l_Download.Text = "Download:";
      this.l_Download.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.l_Download.Click += new System.EventHandler(this.Bn_DownLoad_Click);
      // 
      // tb_ListError
      // 
      this.tb_ListError.Anchor = System.Windows.Forms.AnchorStyles.Top;
      this.tb_ListError.BackColor = System.Drawing.SystemColors.Window;
      this.tb_ListError.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.tb_ListError.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.tb_ListError.ForeColor = System.Drawing.SystemColors.InfoText;
      this.tb_ListError.Location = new System.Drawing.Point(-97, 30);
      this.tb_ListError.Multiline = true;
      this.tb_ListError.Name = "tb_ListError";
      this.tb_ListError.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.tb_ListError.Size = new System.Drawing.Size(500, 60);
      this.tb_ListError.TabIndex = 6;
      this.tb_ListError.TabStop = false;
      this.tb_ListError.Visible = false;
      this.tb_ListError.WordWrap = false;
      // 
      // timer1
      // 
      this.timer1.Interval = 1000;
      this.timer1.Tick += new System.EventHandler(this.Timer1_Tick);
      // 
      // Mi_DownLoadTool
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.BackColor = System.Drawing.SystemColors.Window;
      this.ClientSize = new System.Drawing.Size(663, 118);
      this.ControlBox = false;
      this.Controls.Add(this.p_DownLoad);
      this.Controls.Add(this.tb_ListError);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "MiShell_DownloadForm";
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = " ";
      this.p_DownLoad.ResumeLayout(false);
      this.p_DownLoad.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
