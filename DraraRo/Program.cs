using System;
using System.IO;
using System.Windows.Forms;
using DaldaLia;
using Util;

namespace DraraRo
{
    static class Program
    {
        /// <summary>
        /// Starts the monitor: the kernel frmIni resolves its DataController through, the e-mail
        /// accounts, then the hidden frmIni whose timer sends the queue and closes it when empty.
        /// One monitor runs per program folder: while one holds the lock on DraraRo.lock there, a
        /// second start exits at once and the running one takes the new jobs on its next tick.
        /// The lock is a file region because Mono keeps named mutexes inside one process.
        /// </summary>
        [STAThread]
        static void Main()
        {
            using (var trava = new FileStream(Utilitario.caminhoEXE() + "DraraRo.lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                try
                {
                    trava.Lock(0, 1);
                }
                catch (IOException)
                {
                    return;
                }
                Application.EnableVisualStyles();
                NinjectLoc.IniciaKernel();
                Config.carregaConfig();
                Application.Run(new frmIni());
            }
        }
    }
}
