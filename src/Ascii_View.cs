/*
 * Shows a byte stream as text in a tool window that is hidden rather than closed. A producer gets
 * a delegate from GetPtrDisplay and calls it with a buffer and a byte count, from any thread.
 * Display formats the bytes for the current mode and adds them to a string shared under a lock,
 * then raises a flag. Every 50 ms a UI-thread timer moves that string into the read-only text box,
 * so the controls are only touched on the UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DaldeTia
{
    public class Ascii_View : Form
    {
        /// <summary>
        /// Has the same signature as Display, so a caller can push bytes through GetPtrDisplay
        /// without holding the form.
        /// </summary>
        public delegate void AsciiView_Display(byte[] _data, int _Nb);
        #region
        private const Boolean _ASCII_ = true;
        private const Boolean _HEX_ = false;

        //#### MEMBERS ####

        //******** FORM ********
        private TextBox tb_edit;

        private Boolean FL_ASCIIorHEX;
        private Panel TopPannel;
        private Panel BottonPannel;
        private Button bn_Clear;
        private Button bn_Hex;
        private Button bn_Ascii;
        private Button bn_Close;
        /// <summary>
        /// Holds 32 bracketed names indexed by byte values 0 to 31, used only by the HEX branch of
        /// Display. The entry at index 26 ends with CR LF, so that byte also starts a new line in
        /// the text box.
        /// </summary>
        private readonly string[] _CODAGE_ = new string[] {"[NUL]","[SOH]","[STX]","[ETX]","[EOT]","[ENQ]","[ACK]","[BEL]","[BS]","[HT]","[LF]","[VT]","[FF]","[CR]","[SO]","[SI]","[DLE]",
                                                    "[DC1]","[DC2]","[DC3]","[DC4]","[NAK]","[SYN]","[ETB]","[XER]","[EM]","[XON]\r\n","[ESC]",
                                                    "[FS]","[GS]","[RS]","[US]"};
        /// <summary>
        /// Holds text formatted but not yet shown. It is written by Display and drained by the
        /// timer, always under theDataLock.
        /// </summary>
        private string theData = string.Empty;
        private readonly object theDataLock = new object();

        //####  THREAD  ####
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Is set by Display and cleared by the tick, both under the lock. The tick reads it once
        /// without the lock as a cheap test, and a missed update is picked up on a later tick.
        /// </summary>
        private Boolean FL_SomethingToDo;
        private System.Windows.Forms.Timer t_Display;
        #endregion
        public AsciiView_Display GetPtrDisplay()
        {
            return new AsciiView_Display(Display);
        }
        public Ascii_View()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            FL_ASCIIorHEX = _ASCII_;

            //---------------- THREAD MANAGEMENT --------------
            FL_SomethingToDo = false;
            //---------------- THREAD MANAGEMENT --------------
            t_Display.Enabled = true;
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.TopPannel = new Panel();
            this.bn_Close = new Button();
            this.bn_Clear = new Button();
            this.BottonPannel = new Panel();
            this.bn_Hex = new Button();
            this.bn_Ascii = new Button();
            this.tb_edit = new TextBox();
            this.t_Display = new Timer(this.components);

            this.TopPannel.SuspendLayout();
            this.BottonPannel.SuspendLayout();
            this.SuspendLayout();
            // 
            // TopPannel
            // 
            this.TopPannel.BackColor = System.Drawing.SystemColors.Control;
            this.TopPannel.Controls.Add(this.bn_Close);
            this.TopPannel.Controls.Add(this.bn_Clear);
            this.TopPannel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopPannel.Location = new System.Drawing.Point(0, 0);
            this.TopPannel.Name = "TopPannel";
            this.TopPannel.Size = new System.Drawing.Size(398, 35);
            this.TopPannel.TabIndex = 0;
            // 
            // bn_Close
            // 
            this.bn_Close.Dock = System.Windows.Forms.DockStyle.Right;
            this.bn_Close.Location = new System.Drawing.Point(286, 0);
            this.bn_Close.Name = "bn_Close";
            this.bn_Close.Size = new System.Drawing.Size(112, 35);
            this.bn_Close.TabIndex = 1;
            this.bn_Close.Text = "Close";
            this.bn_Close.UseVisualStyleBackColor = true;
            this.bn_Close.Click += new System.EventHandler(this.bn_Close_Click);
            // 
            // bn_Clear
            // 
            this.bn_Clear.Dock = System.Windows.Forms.DockStyle.Left;
            this.bn_Clear.Location = new System.Drawing.Point(0, 0);
            this.bn_Clear.Name = "bn_Clear";
            this.bn_Clear.Size = new System.Drawing.Size(112, 35);
            this.bn_Clear.TabIndex = 0;
            this.bn_Clear.Text = "Clear";
            this.bn_Clear.UseVisualStyleBackColor = true;
            this.bn_Clear.Click += new System.EventHandler(this.bn_Clear_Click);
            // 
            // BottonPannel
            // 
            this.BottonPannel.BackColor = System.Drawing.SystemColors.Control;
            this.BottonPannel.Controls.Add(this.bn_Hex);
            this.BottonPannel.Controls.Add(this.bn_Ascii);
            this.BottonPannel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottonPannel.Location = new System.Drawing.Point(0, 339);
            this.BottonPannel.Name = "BottonPannel";
            this.BottonPannel.Size = new System.Drawing.Size(398, 35);
            this.BottonPannel.TabIndex = 1;
            // 
            // bn_Hex
            // 
            this.bn_Hex.Dock = System.Windows.Forms.DockStyle.Right;
            this.bn_Hex.Location = new System.Drawing.Point(286, 0);
            this.bn_Hex.Name = "bn_Hex";
            this.bn_Hex.Size = new System.Drawing.Size(112, 35);
            this.bn_Hex.TabIndex = 1;
            this.bn_Hex.Text = "HEX";
            this.bn_Hex.UseVisualStyleBackColor = true;
            this.bn_Hex.Click += new System.EventHandler(this.bn_Hex_Click);
            // 
            // bn_Ascii
            // 
            this.bn_Ascii.Dock = System.Windows.Forms.DockStyle.Left;
            this.bn_Ascii.Location = new System.Drawing.Point(0, 0);
            this.bn_Ascii.Name = "bn_Ascii";
            this.bn_Ascii.Size = new System.Drawing.Size(112, 35);
            this.bn_Ascii.TabIndex = 0;
            this.bn_Ascii.Text = "ASCII";
            this.bn_Ascii.UseVisualStyleBackColor = true;
            this.bn_Ascii.Click += new System.EventHandler(this.bn_Ascii_Click);
            // 
            // tb_edit
            // 
            this.tb_edit.BackColor = System.Drawing.SystemColors.Control;
            this.tb_edit.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tb_edit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tb_edit.Location = new System.Drawing.Point(0, 35);
            this.tb_edit.Multiline = true;
            this.tb_edit.Name = "tb_edit";
            this.tb_edit.ReadOnly = true;
            this.tb_edit.ScrollBars = ScrollBars.Both;
            this.tb_edit.Size = new System.Drawing.Size(398, 304);
            this.tb_edit.TabIndex = 0;
            this.tb_edit.TabStop = false;
            this.tb_edit.WordWrap = false;
            // 
            // t_Display
            // 
            this.t_Display.Interval = 50;
            this.t_Display.Tick += new System.EventHandler(this.t_Display_Tick);
            this.ClientSize = new System.Drawing.Size(398, 374);

            //
            // Ascii_View
            //
            this.Controls.Add(this.tb_edit);
            this.Controls.Add(this.BottonPannel);
            this.Controls.Add(this.TopPannel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(230, 100);
            this.Name = "Ascii_View";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "ASCII view";
            this.FormClosing += Ascii_View_FormClosing;
            this.TopPannel.ResumeLayout(false);
            this.BottonPannel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void ReFresh()
        {

        }
     
        //#### PUBLIC ####
        public Boolean View
        {
            get { return this.Visible; }
            set
            {
                if (value)
                {
                    ReFresh();// Refresh the FORM when displayed
                }
                this.Visible = value;
            }
        }
        private void Ascii_View_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling keeps the form alive, so the delegate already given out stays usable and
            // View can show the window again.
            e.Cancel = true; // dont close, juste hide the form
            this.Visible = false;
        }
        /// <summary>
        /// Formats the first _Nb bytes of _data; an _Nb above _data.Length throws. It touches no
        /// control: the text is added to theData, under its lock, until the UI-thread timer
        /// appends it.
        /// </summary>
        private void Display(byte[] _data, int _Nb)
        {
            Byte T;
            string batch = string.Empty;
            // In this mode bytes 0 to 31 become names from _CODAGE_, bytes above 127 become two
            // upper-case hex digits, and the rest are shown as characters. For example, bytes 0x41
            // 0x0D 0xC8 give "A[CR]C8".
            if (FL_ASCIIorHEX == false)// HEX
            {
                for (int n = 0; n < _Nb; n++)
                {
                    T = _data[n];
                    if (T < 32)
                    {
                        batch += _CODAGE_[(int)T];
                    }
                    else if (T > 127) batch += _data[n].ToString("X2");
                    else batch += ((char)_data[n]).ToString();
                }
            }
            else // _ASCII_
            {
                for (int n = 0; n < _Nb; n++)
                {
                    // Every byte, control bytes included, is cast straight to a char.
                    batch += ((char)_data[n]).ToString();
                }
            }
            lock (theDataLock)
            {
                theData += batch;
                FL_SomethingToDo = true;
            }

        }
        private void bn_Clear_Click(object sender, EventArgs e)
        {
            // Empties only the text box: text still waiting in theData appears on the next tick.
            tb_edit.Clear();
        }
        private void bn_Close_Click(object sender, EventArgs e)
        {
            this.Visible = false;
        }
        private void bn_Ascii_Click(object sender, EventArgs e)
        {
            // Affects only later Display calls, and text already shown keeps its old format.
            FL_ASCIIorHEX = _ASCII_;
            ReFresh();
        }
        private void bn_Hex_Click(object sender, EventArgs e)
        {
            FL_ASCIIorHEX = _HEX_;
            Refresh();
        }
        /// <summary>
        /// Windows Forms timer, so this runs on the UI thread every 50 ms; the text gathered since
        /// the last tick is taken under the lock and appended once, then the flag waits for the
        /// next Display.
        /// </summary>
        private void t_Display_Tick(object sender, EventArgs e)
        {
            if(FL_SomethingToDo)
            {
                string texte;
                lock (theDataLock)
                {
                    FL_SomethingToDo = false;
                    texte = theData;
                    theData = string.Empty;
                }
                // Runs outside the lock, so a producer is not held up while the text box updates.
                tb_edit.AppendText(texte);
            }
        }
    }
}
