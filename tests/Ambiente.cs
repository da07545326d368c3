using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DaldaLia;
using DaldaLia.Configs;
using DaldaLia.Configs.Enums;
using Util;

namespace Tests
{
    /// <summary>
    /// DaldaLia's working folder as the program finds it beside its exe (here, the tests' bin):
    /// a company in Conf\CFIni.ini written by Config.Salvar, an empty database and queue, the
    /// kernel started once. Its backup folders lie in a temporary folder.
    /// </summary>
    static class Ambiente
    {
        public const string Cnpj = "12345678000195";
        public static readonly string Pasta = Path.Combine(Path.GetTempPath(), "daldalia_" + Guid.NewGuid().ToString("N"));
        public static readonly string Exe = Utilitario.caminhoEXE();
        static bool pronto;

        public static string Dados(string nome) => Path.Combine(Exe, "amostras", nome);

        public static void Prepara()
        {
            if (pronto)
            {
                return;
            }
            pronto = true;
            Directory.CreateDirectory(Pasta);
            foreach (string pasta in new[] { "Data", "Emails", "Conf", "LicGer", "Logs" })
            {
                if (Directory.Exists(Path.Combine(Exe, pasta)))
                {
                    Directory.Delete(Path.Combine(Exe, pasta), true);
                }
            }
            Directory.CreateDirectory(Path.Combine(Exe, "Conf"));
            Directory.CreateDirectory(Path.Combine(Exe, "LicGer"));
            File.WriteAllText(Path.Combine(Exe, "LicGer", "EMPRESA.LIC"), "CNPJ" + Cnpj + "|RAZAEmpresa Exemplo Ltda|VALI31/12/2099|VERC1");
            var config = new Config();
            config.ListEmp.Add(new Empresa
            {
                cnpj = Cnpj,
                RazSocial = "Empresa Exemplo Ltda",
                ImprimirParcelas = true,
                ConfNfe = new ConfNfe { camXML = Path.Combine(Pasta, "xml"), camDanfe = Path.Combine(Pasta, "danfe"), salvarCaminho = DirArquivos.AnoDiaMes, salvarNome = NomeArquivo.Chave_Acesso, enviarEmail = true, numCopias = 1 },
                ConfNFCe = new ConfNFCe { camXML = Path.Combine(Pasta, "nfcexml"), camDanfe = Path.Combine(Pasta, "nfcedanfe"), salvarCaminho = DirArquivos.AnoMes, salvarNome = (NomeArquivo)1, enviarEmail = true, numCopias = 1, LarguraPapel = 80 }
            });
            config.Salvar(config);
            NinjectLoc.IniciaKernel();
            Config.Instancia.carregaCongIni();
        }

        /// <summary>
        /// Runs acao while a timer closes every window it opens, and returns their titles; a
        /// window that responde answers (returns true for) is left to it.
        /// </summary>
        public static List<string> FechandoJanelas(Action acao, Func<Form, bool> responde = null)
        {
            var titulos = new List<string>();
            using (var timer = new Timer { Interval = 300 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.OfType<Form>().ToList())
                    {
                        titulos.Add(f.Text);
                        if (responde == null || !responde(f))
                        {
                            f.Close();
                        }
                    }
                };
                timer.Start();
                acao();
            }
            return titulos;
        }
    }
}
