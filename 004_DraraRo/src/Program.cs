using System;
using System.Windows.Forms;
using DaldaLia;

namespace DraraRo
{
    static class Program
    {
        /// <summary>
        /// Starts the monitor: the kernel frmIni resolves its DataController through, the e-mail
        /// accounts, then the hidden frmIni whose timer sends the queue and closes it when empty.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            NinjectLoc.IniciaKernel();
            Config.carregaConfig();
            Application.Run(new frmIni());
        }
    }
}
