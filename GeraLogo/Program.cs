using System;
using System.Windows.Forms;

namespace GeraLogo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new frmGeraLogo());
        }
    }
}
