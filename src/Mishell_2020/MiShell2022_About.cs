/*
 * Shows a modal information box that lists the application name, the version and the caller's
 * text, with two clickable areas on the logo panel. Creating it also shows it, because the
 * constructor ends in ShowDialog. Moving the pointer over either area turns the cursor into a hand
 * and shows the matching address in the bottom text box. Pressing there closes the box and opens
 * that address.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
   #region About_Box
   class MiShell2022_About : Form

   {
      SplitContainer splitContainer1;
      TextBox tb_output;
      Button button1;
      /// <summary>
      /// Clickable areas in the logo panel's coordinates, built in the constructor from the L_
      /// points and S_ sizes.
      /// </summary>
      Rectangle R_Midi;
      Rectangle R_Norlavex;
      Point L_Midi;
      Point L_Norlavex;
      Size S_Midi;
      Size S_Norlavex;
      string Url_Midi;
      string Url_Talsadex;
      PictureBox pictureBox1;
      TextBox tb_info;
      /// <summary>
      /// True while the hand cursor is shown; SetCursor changes the cursor and text only when this
      /// flips, and a press acts only while it is set.
      /// </summary>
      bool CursorIs;
      public MiShell2022_About(string AppName_, string Version_, string DialWhoIam_)
      {
         CursorIs = false;
         InitializeComponent();
         Info(AppName_);
         Info("version : " + Version_);
         Info("Copyright DaldeTia , a Talsadex company");
         Info("");
         Info(DialWhoIam_);
         Url_Midi = "https://www.shell-maker.example";
         Url_Talsadex = "https://www.parent-group.example";
         L_Midi = new Point(30, 70);
         L_Norlavex = new Point(30, 130);
         S_Midi = new Size(600, 55);
         S_Norlavex = new Size(200, 15);
         R_Midi = new Rectangle(L_Midi, S_Midi);
         R_Norlavex = new Rectangle(L_Norlavex, S_Norlavex);
         // Blocks until the box closes, so the constructor returns only after that.
         ShowDialog();
      }


      private void InitializeComponent()
      {
         this.splitContainer1 = new System.Windows.Forms.SplitContainer();
         this.tb_info = new System.Windows.Forms.TextBox();
         this.tb_output = new System.Windows.Forms.TextBox();
         this.button1 = new System.Windows.Forms.Button();
         this.pictureBox1 = new System.Windows.Forms.PictureBox();
         ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
         this.splitContainer1.Panel2.SuspendLayout();
         this.splitContainer1.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
         this.SuspendLayout();
         // 
         // splitContainer1
         // 
         this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
         this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
         this.splitContainer1.IsSplitterFixed = true;
         this.splitContainer1.Location = new System.Drawing.Point(5, 5);
         this.splitContainer1.Name = "splitContainer1";
         this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
         // 
         // splitContainer1.Panel1
         // 
         this.splitContainer1.Panel1.BackColor = System.Drawing.Color.Black;
         this.splitContainer1.Panel1.BackgroundImage = global::DaldeTia.Mishell_2020.Properties.Resources.Logo_mini_ingenierie2021_Blanc_;
         this.splitContainer1.Panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
         this.splitContainer1.Panel1.Padding = new System.Windows.Forms.Padding(5);
         this.splitContainer1.Panel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.splitContainer1_Panel1_MouseDown);
         this.splitContainer1.Panel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.splitContainer1_Panel1_MouseMove);
         this.splitContainer1.Panel1MinSize = 141;
         // 
         // splitContainer1.Panel2
         // 
         this.splitContainer1.Panel2.Controls.Add(this.tb_info);
         this.splitContainer1.Panel2.Controls.Add(this.pictureBox1);
         this.splitContainer1.Panel2.Controls.Add(this.tb_output);
         this.splitContainer1.Panel2.Controls.Add(this.button1);
         this.splitContainer1.Size = new System.Drawing.Size(658, 395);
         this.splitContainer1.SplitterDistance = 197;
         this.splitContainer1.TabIndex = 0;
         // 
         // tb_info
         // 
         this.tb_info.BackColor = System.Drawing.Color.DarkGray;
         this.tb_info.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.tb_info.Enabled = false;
         this.tb_info.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.tb_info.ForeColor = System.Drawing.Color.Black;
         this.tb_info.Location = new System.Drawing.Point(107, 12);
         this.tb_info.Multiline = true;
         this.tb_info.Name = "tb_info";
         this.tb_info.ReadOnly = true;
         this.tb_info.Size = new System.Drawing.Size(465, 111);
         this.tb_info.TabIndex = 3;
         this.tb_info.WordWrap = false;
         // 
         // tb_output
         // 
         this.tb_output.BackColor = System.Drawing.Color.DarkGray;
         this.tb_output.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.tb_output.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.tb_output.Location = new System.Drawing.Point(0, 181);
         this.tb_output.Name = "tb_output";
         this.tb_output.Size = new System.Drawing.Size(658, 13);
         this.tb_output.TabIndex = 1;
         this.tb_output.WordWrap = false;
         // 
         // button1
         // 
         this.button1.Font = new System.Drawing.Font("Consolas", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.button1.Location = new System.Drawing.Point(289, 147);
         this.button1.Name = "button1";
         this.button1.Size = new System.Drawing.Size(101, 36);
         this.button1.TabIndex = 0;
         this.button1.Text = "OK";
         this.button1.UseVisualStyleBackColor = true;
         this.button1.Click += new System.EventHandler(this.Button1_Click);
         // 
         // pictureBox1
         // 
         this.pictureBox1.BackColor = System.Drawing.Color.DarkGray;
         this.pictureBox1.BackgroundImage = global::DaldeTia.Mishell_2020.Properties.Resources.mishell_2022;
         this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
         this.pictureBox1.Location = new System.Drawing.Point(34, 43);
         this.pictureBox1.Name = "pictureBox1";
         this.pictureBox1.Size = new System.Drawing.Size(48, 48);
         this.pictureBox1.TabIndex = 2;
         this.pictureBox1.TabStop = false;
         // 
         // MiShell_2022_About
         // 
         this.BackColor = System.Drawing.Color.DarkGray;
         this.ClientSize = new System.Drawing.Size(668, 405);
         this.ControlBox = false;
         this.Controls.Add(this.splitContainer1);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "MiShell_2022_About";
         this.Padding = new System.Windows.Forms.Padding(5);
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
         this.TopMost = true;
         this.splitContainer1.Panel2.ResumeLayout(false);
         this.splitContainer1.Panel2.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
         this.splitContainer1.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
         this.ResumeLayout(false);

      }

      private void Output(string texte_) { tb_output.Text = $"{texte_}"; }
      /// <summary>
      /// Each call adds one line to the information box.
      /// </summary>
      private void Info(string texte_) { tb_info.AppendText($"{texte_}\r\n"); }
      private void Button1_Click(object sender, EventArgs e) { Close(); }

      private void splitContainer1_Panel1_MouseMove(object sender, MouseEventArgs e)
      {
         if (R_Midi.Contains(e.Location))
         {
            SetCursor(true, 0);
         }
         else if (R_Norlavex.Contains(e.Location))
         {
            SetCursor(true, 1);
         }
         else SetCursor(false, 0);
      }

      private void SetCursor(bool OnOff, int qui)
      {
         if (OnOff)
         {
            if (!CursorIs)
            {
               Cursor = Cursors.Hand;
               // qui 0 selects the first address and any other value selects the second.
               Output(qui == 0 ? Url_Midi : Url_Talsadex);
               CursorIs = true;
            }
         }
         else
         {
            if (CursorIs)
            {
               Cursor = Cursors.Arrow;
               Output("");
               CursorIs = false;
            }
         }
      }

      private void splitContainer1_Panel1_MouseDown(object sender, MouseEventArgs e)
      {
         if (!CursorIs) return;
         if (R_Midi.Contains(e.Location))
         {
            // Closes the box before handing the stored address to Process.Start.
            Close();
            System.Diagnostics.Process.Start(Url_Midi);
         }
         else if (R_Norlavex.Contains(e.Location))
         {
            Close();
            System.Diagnostics.Process.Start(Url_Talsadex);
         }
      }
   }
   #endregion
}
