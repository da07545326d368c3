using System;
using System.Windows.Forms;
using DaldaLia.Configs;

namespace DaldaLia
{
    static class Program
    {
        /// <summary>
        /// DaldaLia.exe arquivo.xml [pdf|imprimir]: reads the document and prints it to PDF, to
        /// the printer, or, with neither, shows it on screen.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            NinjectLoc.IniciaKernel();
            Config.Instancia.carregaCongIni();
            Config.CaminhoXML = args.Length > 0 ? args[0] : "";
            TipoImpressao tipo = TipoImpressao.None;
            if (args.Length > 1 && args[1] == "pdf")
            {
                Config.visivel = false;
                tipo = TipoImpressao.Expot;
            }
            else if (args.Length > 1 && args[1] == "imprimir")
            {
                Config.visivel = false;
                tipo = TipoImpressao.Print;
            }
            NFE_ nfe = new Processa().inicia(Config.CaminhoXML);
            if (nfe != null)
            {
                GeraDanfe.ValidarGera(nfe, tipo);
            }
        }
    }
}
