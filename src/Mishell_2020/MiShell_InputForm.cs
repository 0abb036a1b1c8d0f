/*
 * A fixed-size modal prompt. Ask puts the text in a read-only box and pre-fills the answer box,
 * then blocks in ShowDialog. The answer is copied back only when the dialog closes with OK,
 * through the button or Enter.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
   /// <summary>
   /// Boîte de saisie de $input : le texte, une zone pour la réponse, OK et Annuler.
   /// </summary>
   public class MiShell_InputForm : Form
   {
      System.Windows.Forms.Button bn_OK;
      System.Windows.Forms.Button bn_ESC;
      System.Windows.Forms.TextBox tb_texte;
      System.Windows.Forms.TextBox tb_saisie;

      public MiShell_InputForm()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Affiche le texte ; OK rend vrai et la réponse tapée dans reponse_, Annuler rend faux.
      /// </summary>
      internal bool Ask(string texte_, ref string reponse_)
      {
         tb_texte.Text = texte_;
         tb_saisie.Text = reponse_;
         // Annuler, Escape or closing the window returns false and leaves reponse_ exactly as the
         // caller passed it.
         if (ShowDialog() != DialogResult.OK) return false;
         reponse_ = tb_saisie.Text;
         return true;
      }

      private void InitializeComponent()
      {
         this.bn_OK = new System.Windows.Forms.Button();
         this.bn_ESC = new System.Windows.Forms.Button();
         this.tb_texte = new System.Windows.Forms.TextBox();
         this.tb_saisie = new System.Windows.Forms.TextBox();
         this.SuspendLayout();
         //
         // tb_texte
         //
         this.tb_texte.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.tb_texte.BackColor = System.Drawing.SystemColors.Control;
         this.tb_texte.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
         this.tb_texte.Location = new System.Drawing.Point(12, 12);
         this.tb_texte.Multiline = true;
         this.tb_texte.ReadOnly = true;
         this.tb_texte.Name = "tb_texte";
         this.tb_texte.Size = new System.Drawing.Size(560, 110);
         this.tb_texte.TabStop = false;
         //
         // tb_saisie
         //
         this.tb_saisie.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
         this.tb_saisie.Location = new System.Drawing.Point(12, 130);
         this.tb_saisie.Name = "tb_saisie";
         this.tb_saisie.Size = new System.Drawing.Size(560, 26);
         this.tb_saisie.TabIndex = 0;
         //
         // bn_OK
         //
         this.bn_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.bn_OK.Location = new System.Drawing.Point(150, 170);
         this.bn_OK.Name = "bn_OK";
         this.bn_OK.Size = new System.Drawing.Size(130, 32);
         this.bn_OK.TabIndex = 1;
         this.bn_OK.Text = "OK";
         //
         // bn_ESC
         //
         this.bn_ESC.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.bn_ESC.Location = new System.Drawing.Point(300, 170);
         this.bn_ESC.Name = "bn_ESC";
         this.bn_ESC.Size = new System.Drawing.Size(130, 32);
         this.bn_ESC.TabIndex = 2;
         this.bn_ESC.Text = "Annuler";
         //
         // MiShell_InputForm
         //
         this.AcceptButton = this.bn_OK;
         this.CancelButton = this.bn_ESC;
         this.ClientSize = new System.Drawing.Size(584, 214);
         this.Controls.Add(this.tb_texte);
         this.Controls.Add(this.tb_saisie);
         this.Controls.Add(this.bn_OK);
         this.Controls.Add(this.bn_ESC);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "MiShell_InputForm";
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "MiShell : $input";
         this.ResumeLayout(false);
         this.PerformLayout();
      }
   }
}
