/*
 * Shows the update window, passing it the last command-line argument that names an existing
 * directory, or an empty string when none does.
 */
using System;
using System.Windows.Forms;

namespace Atualiza
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] par)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string caminho = "";
            if (par != null && par.Length > 0)
            {
                for (int i = 0; i < par.Length; i++)
                {
                    // Later matches overwrite earlier ones, so with arguments "x", "C:\a" and
                    // "C:\b", where both folders exist, caminho ends as "C:\b".
                    if (!string.IsNullOrWhiteSpace(par[i]) && System.IO.Directory.Exists(par[i]))
                    {
                        caminho = par[i];
                    }
                }
            }
            MessageBox.Show("caminho:" + caminho);
            Application.Run(new frmAtualiza(caminho));
        }
    }
}
