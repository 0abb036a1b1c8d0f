/*
 * Shows a modal prompt whose two buttons close it with OK or Cancel. Callers either pass a message
 * with an optional pair of button captions separated by a space, or pass a numeric code that picks
 * a fixed message. The code also sets the captions and whether the cancel button is enabled, then
 * calls the first overload. The designer captions are saved in the constructor and restored
 * whenever no usable caption pair is given.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
   #region MiShell_CONFIRM_DIALOG

   public class MiShell_ConfirmForm : Form
   {
      System.Windows.Forms.Button bn_OK;
      System.Windows.Forms.Label l_titre;
      System.Windows.Forms.Panel panel1;
      System.Windows.Forms.TextBox tb_texte;
      System.Windows.Forms.Button bn_ESC;
      private string TexteOK;
      string TexteNOK;
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;
      #region --------------------Methods--------------------
      public MiShell_ConfirmForm()
      {
         InitializeComponent();

         // Saves the designer captions OK and NOK so SetDefault can restore them after a call that
         // changed them.
         TexteOK=bn_OK.Text;
         TexteNOK=bn_ESC.Text ;
      }

      private void SetDefault()
      {
         bn_OK.Text=TexteOK;
         bn_ESC.Text=TexteNOK;
      }
      /// <summary>
      /// Trims option_ and splits it at the first space. "Poursuivre Annuler" puts Poursuivre on
      /// the OK button and Annuler on the cancel button, while a single word such as OK restores
      /// both default captions. Returns true only when the dialog closes with OK, from the OK
      /// button or Enter; this overload never changes whether the cancel button is enabled.
      /// </summary>
      internal bool Ask(string texte_, string option_)
      {
         
         if(string.IsNullOrEmpty(option_))
         {
            SetDefault();
         }
         else
         {
            option_=option_.Trim();
            int indx;
            indx=option_.IndexOf(' ');
            if(indx==-1)
            {
               SetDefault();
            }
            else
            {
               bn_OK.Text=option_.Substring(0,indx);
               // Everything after the first space goes to the cancel button, including any further
               // spaces.
               bn_ESC.Text=option_.Substring(indx+1);
            }
         }
         
         tb_texte.Text=texte_;
         return ShowDialog()==DialogResult.OK;
      }

      /// <summary>
      /// Chooses the message, captions and cancel-button state from code_, and codes 3, 4, 5 and 11
      /// insert data_ into the text. A code with no case keeps the fallback text and an empty
      /// option, so the default captions are used and the cancel button keeps its previous enabled
      /// state.
      /// </summary>
      internal bool Ask(int code_,string data_=null)
      {
         string texte="erreur d'analyse voir XX au 01 23 45 67 89"; //1er cas qui ne devrait jamais se produire

         string option=String.Empty;

         switch(code_)
         {


         case 1:
            texte="Avertissement :\r\nUne ou plusieurs lignes du SCRIPT sont détectées en erreur .\r\nCes lignes sont temporairement remplacées par la directive $stop \r\n"
            +"Le script s\'arrétera donc si ces lignes sont atteintes \r\n\r\nVoulez vous poursuivre ou annuler le déroulement du script ?"; 
            option="Poursuivre Annuler";
            bn_ESC.Enabled=true;
            break;

         case 2:
            texte=" ??????? \r\n \r\n Ce script est vide ou constitué de lignes nulles ou d\'espaces ? \r\n Il n\'y a pas de SCRIPT ...";
            // After trimming, this gives OK on the OK button and __ on the disabled cancel button.
            option=" OK __";
            bn_ESC.Enabled=false;
            break;

         case 3:
            texte="Confirmation requise :\r\n\r\n"
            +"OPENFILE sur le fichier :\r\n"+data_+"\r\n\r\nVoulez vous poursuivre ou annuler le déroulement du script ?";
            option="Poursuivre Annuler";
            bn_ESC.Enabled=true;
            break;

         case 4:
            texte="Confirmation requise :\r\n\r\n"
            +"$include : Lancement du script  :\r\n"+data_+"\r\n\r\nVoulez vous suspendre le script initial et lancer ce nouveau script ?";
            option="Confirmer Annuler";
            bn_ESC.Enabled=true;
            break;

         case 5:
            texte="Fichier inexistant:\r\n\r\n"
            +"le fichier précisé sur la ligne d\'appel n\'existe pas  :\r\n"+data_+@"

Utilisez le commande 'Fichier.Open' pour charger un SCRIPT";
            // With no space, the default captions OK and NOK are restored while the cancel button
            // is disabled.
            option="OK";
            bn_ESC.Enabled=false;
            break;

         case 6:
            texte="Attention !\r\n\r\nle script actuel n\'est pas sauvegardé !!"
            +"\r\n\r\n   OK    : poursuivre et ne PAS sauvegarder le script\r\nCANCEL   : annuler l\'opération [NEW]";
            option="OK CANCEL";
            bn_ESC.Enabled=true;
            break;

         case 9:
            texte=@"Avertissement!
Ce fichier est de type RTF ,incompatible avec Mishell_v2022.
Pour poursuivre , il faut convertir ce fichier.
Un fichier compatible sera créé avec une extension .MiShell

 ==> convertir le fichier   : OK
 ==> annuler l'opération   : CANCEL";

            option="OK CANCEL";
            bn_ESC.Enabled=true;
            break;

         case 10:
            texte=@" 
 Le port COM sélectionné n'est pas accessible pour Mishell_2022
 
 il peut être réservé à un usage particulier (Bluetooth) ou 
 utilisé par une autre application
";
            option=" OK __";
            bn_ESC.Enabled=false;

            break;
         case 11:
            texte="Confirmation requise :\r\n\r\n"
            + "DOWNLOAD du fichier :\r\n" + data_ + "\r\n\r\nVoulez vous poursuivre ou annuler le déroulement du script ?";
            option = "Poursuivre Annuler";
            bn_ESC.Enabled = true;
            break;
         }
         return Ask(texte,option);
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if (components != null)
            {
               components.Dispose();
            }
         }
         base.Dispose( disposing );
      }

      #endregion
      #region --------------------Init--------------------

      private void InitializeComponent()
      {
         this.bn_OK = new System.Windows.Forms.Button();
         this.l_titre = new System.Windows.Forms.Label();
         this.panel1 = new System.Windows.Forms.Panel();
         this.bn_ESC = new System.Windows.Forms.Button();
         this.tb_texte = new System.Windows.Forms.TextBox();
         this.panel1.SuspendLayout();
         this.SuspendLayout();
         // 
         // bn_OK
         // 
         this.bn_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.bn_OK.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.bn_OK.Location = new System.Drawing.Point(190, 217);
         this.bn_OK.Name = "bn_OK";
         this.bn_OK.Size = new System.Drawing.Size(163, 39);
         this.bn_OK.TabIndex = 0;
         this.bn_OK.Text = "OK";
         this.bn_OK.UseVisualStyleBackColor = true;
         // 
         // l_titre
         // 
         this.l_titre.BackColor = System.Drawing.Color.Black;
         this.l_titre.Dock = System.Windows.Forms.DockStyle.Top;
         this.l_titre.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.l_titre.ForeColor = System.Drawing.Color.White;
         this.l_titre.Location = new System.Drawing.Point(0, 0);
         this.l_titre.Name = "l_titre";
         this.l_titre.Size = new System.Drawing.Size(776, 33);
         this.l_titre.TabIndex = 1;
         this.l_titre.Text = "MiShell :  Confirm  DialogBox";
         this.l_titre.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // panel1
         // 
         this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.panel1.BackColor = System.Drawing.SystemColors.Control;
         this.panel1.Controls.Add(this.bn_ESC);
         this.panel1.Controls.Add(this.tb_texte);
         this.panel1.Controls.Add(this.l_titre);
         this.panel1.Controls.Add(this.bn_OK);
         this.panel1.Location = new System.Drawing.Point(12, 12);
         this.panel1.Name = "panel1";
         this.panel1.Size = new System.Drawing.Size(776, 266);
         this.panel1.TabIndex = 3;
         // 
         // bn_ESC
         // 
         this.bn_ESC.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.bn_ESC.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.bn_ESC.Location = new System.Drawing.Point(406, 217);
         this.bn_ESC.Name = "bn_ESC";
         this.bn_ESC.Size = new System.Drawing.Size(163, 39);
         this.bn_ESC.TabIndex = 3;
         this.bn_ESC.Text = "NOK";
         this.bn_ESC.UseVisualStyleBackColor = true;
         // 
         // tb_texte
         // 
         this.tb_texte.BackColor = System.Drawing.SystemColors.Control;
         this.tb_texte.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.tb_texte.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.tb_texte.Location = new System.Drawing.Point(73, 40);
         this.tb_texte.Multiline = true;
         this.tb_texte.Name = "tb_texte";
         this.tb_texte.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
         this.tb_texte.Size = new System.Drawing.Size(630, 169);
         this.tb_texte.TabIndex = 2;
         // 
         // MiShell_ConfirmForm
         // 
         this.AcceptButton = this.bn_OK;
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.BackColor = System.Drawing.Color.DarkCyan;
         this.CancelButton = this.bn_ESC;
         this.ClientSize = new System.Drawing.Size(800, 290);
         this.ControlBox = false;
         this.Controls.Add(this.panel1);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "MiShell_ConfirmForm";
         this.ShowInTaskbar = false;
         this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "MiShell ";
         this.panel1.ResumeLayout(false);
         this.panel1.PerformLayout();
         this.ResumeLayout(false);

      }
      #endregion

   }
   #endregion
}
