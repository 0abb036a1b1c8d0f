using System;
using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
    static class Program
    {
        /// <summary>
        /// Point d'entrée : la fenêtre MiShell lit elle-même la ligne de commande.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MiShell());
        }
    }
}
