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
            string caminh = "";
            if (par != null && par.Length > 0)
            {
                for (int i = 0; i < par.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(par[i]) && System.IO.Directory.Exists(par[i]))
                    {
                        caminh = par[i];
                    }
                }
            }
            MessageBox.Show("caminho:" + caminh);
            Application.Run(new frmAtualiza(caminh));
        }
    }
}
