/*
 * Shows a small, always-on-top tool window that lists names beside integer counts, drawn by hand
 * on one label that fills the form. The caller sets Label first, which sizes the window and
 * anchors it to the lower right corner of the anchor control, then sets Value, which stores the
 * counts and repaints. View shows or hides the window and re-anchors it only when it goes from
 * hidden to shown. Dragging in the names column moves it within the screen. A double-click calls
 * the notification delegate with 1 and paints every count as zero for one repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
   #region ComStatView_classe

   public class ComStatView : Form
   {
      //#####################################

      Control _Ancre;
      /// <summary>
      /// Row names; only the first _Nb_element entries are measured and drawn.
      /// </summary>
      string[] _Label;
      /// <summary>
      /// Counts shown beside the names; Grid_Paint reads one per drawn row, so this must hold at
      /// least _Nb_element entries before a paint with rows.
      /// </summary>
      int[] _Value;
      Label Grid;

      int _Nb_element = 0;
      int _NameSize = 0;
      /// <summary>
      /// Row height in pixels, the grid font height plus 6, set once in the constructor.
      /// </summary>
      int _H_L;
      int _VerticalSep = 0;

      /// <summary>
      /// True once the window has been placed for the current showing; View clears it on a
      /// hidden-to-shown change, so a dragged position is kept until the window is hidden again.
      /// </summary>
      bool FL_AncrageIsDone;
      /// <summary>
      /// Set by Raz and cleared at the end of Grid_Paint, so only one repaint shows zeros.
      /// </summary>
      bool FL_RazData = false;
      bool f_MouseIsDown = false;



      /// <summary>
      /// Mouse position inside Grid at the press that started a drag; subtracting it keeps the same
      /// grab point under the cursor.
      /// </summary>
      int ancrage_X = 0;
      int ancrage_Y = 0;
      /// <summary>
      /// Bounds of the screen that holds the press point, used to clamp the window while dragging.
      /// </summary>
      Rectangle parentzone;


      #region ------------methods------------

      public delegate void TypePtrDebug(string _texte);
      TypePtrDebug _PtrDebug;
      public delegate void __CSV_Notify(int Whattodo_);
      /// <summary>
      /// Invoked on double-click without a null check, so the constructor needs a non-null delegate
      /// here.
      /// </summary>
      __CSV_Notify My_Notification;
      void Debug(String _texte)
      {
         if (_PtrDebug != null) _PtrDebug(_texte);
      }
      #endregion

      public ComStatView(Control _anchor, __CSV_Notify _notify, TypePtrDebug _value = null)
      {
         // Must run first, because Grid and its font are created here and read for _H_L below.
         InitializeComponent();
         FL_AncrageIsDone = false;
         _Ancre = _anchor;
         My_Notification = _notify;
         _PtrDebug = _value;
         sf = new StringFormat();
         sf.Alignment = StringAlignment.Center;
         _H_L = Grid.Font.Height + 6;
         WhereIam();


      }

      private void InitializeComponent()
      {
         this.Grid = new System.Windows.Forms.Label();
         this.SuspendLayout();
         // 
         // Grid
         // 
         this.Grid.Cursor = System.Windows.Forms.Cursors.Hand;
         this.Grid.Dock = System.Windows.Forms.DockStyle.Fill;
         this.Grid.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.Grid.Location = new System.Drawing.Point(0, 0);
         this.Grid.Name = "Grid";
         this.Grid.Size = new System.Drawing.Size(380, 570);
         this.Grid.TabIndex = 0;
         this.Grid.Paint += new System.Windows.Forms.PaintEventHandler(this.Grid_Paint);
         this.Grid.DoubleClick += new System.EventHandler(this.Grid_Click);
         this.Grid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Grid_MouseDown);
         this.Grid.MouseEnter += new System.EventHandler(this.Grid_MouseEnter);
         this.Grid.MouseLeave += new System.EventHandler(this.Grid_MouseLeave);
         this.Grid.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Grid_MouseMove);
         this.Grid.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Grid_MouseUp);
         // 
         // ComStatView
         // 
         this.ClientSize = new System.Drawing.Size(380, 570);
         this.ControlBox = false;
         this.Controls.Add(this.Grid);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "ComStatView";
         this.Opacity = 0.5D;
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
         this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
         this.TopMost = true;
         this.ResumeLayout(false);

      }


      #region ------------vars------------

      public String[] Label
      {
         set
         {
            _Label = value;
            // The row count is one less than the array length, so an array of 5 strings gives 4
            // rows, and its last string is neither measured nor drawn.
            _Nb_element = _Label.Length - 1;
            _NameSize = 0;
            Size size;
            int _WidthValues;

            for (int i = 0; i < _Nb_element; i++)
            {
               Size text_size = TextRenderer.MeasureText(_Label[i], Grid.Font);
               _NameSize = Math.Max(_NameSize, text_size.Width);
            }
            _NameSize += 5;
            // The value column is as wide as eight digits in the grid font.
            size = TextRenderer.MeasureText("99999999", Grid.Font);
            _WidthValues = size.Width;
            // The client area is recomputed from the labels, so the form must be re-anchored
            // afterwards, and the separator follows the widest name plus 5 pixels. Each row is the
            // font height plus 6 pixels; four rows at a font height of 22 give 112 pixels, and one
            // more for the bottom line.
            ClientSize = new Size(_NameSize + _WidthValues, _Nb_element * _H_L + 1);
            WhereIam();
            _VerticalSep = _NameSize;
         }
      }

      public int[] Value
      {
         set
         {
            _Value = value;
            // Repaints the form and its child label, so Grid_Paint draws the new counts.
            Invalidate(true);
         }
      }
      bool Raz
      {
         // Has no effect while hidden; when visible it flags one repaint in which every count
         // shows as zero, and the stored values are left unchanged.
         set { if (this.Visible) { FL_RazData = true; Invalidate(true); } }
      }

      /// <summary>
      /// Lines up the window's bottom right corner with the bottom right of the anchor's client
      /// area, in screen coordinates. For example, an anchor client origin at (100, 200) with an
      /// 800 x 600 client area and a 300 x 120 window gives Top 200 + 600 - 120 = 680 and Left 100
      /// + 800 - 300 = 600.
      /// </summary>
      void WhereIam()
      {
         Point Pos = _Ancre.PointToScreen(Point.Empty);
         this.Top = Pos.Y + _Ancre.ClientSize.Height - Height;
         this.Left = Pos.X + _Ancre.ClientSize.Width - Width;
         Opacity = 1;
      }
      public bool View
      {
         get
         {
            return this.Visible;
         }
         set
         {
            if (value)
            {
               if (!Visible)
               {
                  FL_AncrageIsDone = false;
               }

               // Setting true while the window is already visible skips this, so a dragged window
               // stays where it is.
               if (!FL_AncrageIsDone)
               {
                  WhereIam();
                  FL_AncrageIsDone = true;
               }
            }
            this.Visible = value;
            // Runs on every change, so focus goes back to the anchor's form rather than staying on
            // this window.
            _Ancre.FindForm().Activate();
         }
      }


      #endregion


      #region ------------inits------------

      StringFormat sf;

      /// <summary>
      /// Draws the grid first: a line at each row start, a top line at y 1, a bottom line and the
      /// column separator. Then it draws each name left of the separator and its count from 5
      /// pixels right of it.
      /// </summary>
      private void Grid_Paint(object sender, PaintEventArgs e)
      {
         Graphics g = e.Graphics;
         int ClientH = Grid.ClientSize.Height;
         int ClientW = Grid.ClientSize.Width;

         for (int _iRow = 0; _iRow < _Nb_element; _iRow++)
         {
            // Row i starts at y = i * _H_L; with _H_L 28, the third row starts at 56.
            g.DrawLine(Pens.Black, 1, _iRow * _H_L, ClientW - 1, _iRow * _H_L);
         }
         g.DrawLine(Pens.Black, 1, 1, ClientW - 1, 1);
         g.DrawLine(Pens.Black, 1, _Nb_element * _H_L, ClientW - 1, _Nb_element * _H_L);
         g.DrawLine(Pens.Black, _VerticalSep, 1, _VerticalSep, _Nb_element * _H_L);




         for (int _iRow = 0; _iRow < _Nb_element; _iRow++)
         {
            int val = _Value[_iRow];
            if (FL_RazData) val = 0;

            g.DrawString(_Label[_iRow], Grid.Font, Brushes.Black, new Rectangle(1, _iRow * _H_L + 1, _VerticalSep - 1, (_iRow + 1) * _H_L));
            g.DrawString(val.ToString(), Grid.Font, Brushes.Black, new Rectangle(_VerticalSep + 5, _iRow * _H_L + 1, ClientW - 1, (_iRow + 1) * _H_L));

         }

         FL_RazData = false;



      }
      #endregion

      #region ------------events------------
      private void Grid_MouseEnter(object sender, EventArgs e)
      {
         Opacity = 1;
      }
      private void Grid_MouseLeave(object sender, EventArgs e)
      {
         Opacity = 0.2;
      }

      private void Grid_MouseDown(object sender, MouseEventArgs e)
      {
         ancrage_X = e.X;
         // Only a press in the names column, left of the separator, starts a drag.
         if (ancrage_X < _VerticalSep)
         {
            f_MouseIsDown = true;
            ancrage_Y = e.Y;
            parentzone = Grid.Parent.ClientRectangle;
            parentzone = Screen.GetBounds(Grid.PointToScreen(e.Location));
            Grid.Cursor = Cursors.SizeAll;
         }
      }

      private void Grid_MouseMove(object sender, MouseEventArgs e)
      {
         if (f_MouseIsDown)
         {
            int _x, _y;

            // For example, window Left 500, a press at x 20 and the cursor now at x 50 give 500 +
            // 50 - 20 = 530.
            _x = Grid.Parent.Left + e.X - ancrage_X;
            _y = Grid.Parent.Top + e.Y - ancrage_Y;

            // aretes de l'ecran pour Aero Windows crossaxe

            if (_y <= parentzone.Top) _y = parentzone.Top + 1;
            if (_x <= parentzone.Left) _x = parentzone.Left + 1;
            // The right and bottom clamps keep the whole window inside the screen bounds.
            if (_x + Grid.Parent.Width >= parentzone.Right) _x = parentzone.Right - Grid.Parent.Width;
            if (_y + Grid.Parent.Height >= parentzone.Bottom) _y = parentzone.Bottom - Grid.Parent.Height;


            Grid.Parent.Top = _y;
            Grid.Parent.Left = _x;
         }
      }
      private void Grid_MouseUp(object sender, MouseEventArgs e)
      {
         if (f_MouseIsDown)
         {
            f_MouseIsDown = false;
            Grid.Cursor = Cursors.Hand;
         }
      }

      /// <summary>
      /// Runs on DoubleClick: it notifies the owner with 1, then shows zeros on the next repaint.
      /// </summary>
      private void Grid_Click(object sender, EventArgs e)
      {

         My_Notification(1);
         Raz = true;
      }

      #endregion


      //#####################################
   }

   #endregion


}
