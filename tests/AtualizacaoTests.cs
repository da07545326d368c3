extern alias janela;
extern alias servico;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Janela = janela::Update.Atualizacao;
using Servico = servico::Update.Atualizacao;

namespace Tests
{
    /// <summary>
    /// Both updaters' copies of Update.Atualizacao, as Atualiza's window and the AtualizaSrv
    /// service call them, against the FTP server .ci/run starts (pyftpdlib on port 2225 serving
    /// FTP_RAIZ, the hosts ftp.updates.example and updates.example mapped to this machine).
    /// </summary>
    public class AtualizacaoTestes
    {
        static readonly string Raiz = Environment.GetEnvironmentVariable("FTP_RAIZ") ?? "/tmp/ftp-raiz";
        static readonly string Publicada = Path.Combine(Raiz, "Public", "PastaFTP", "DaldaLia");

        /// <summary>DaldaLia's folder with its exe (file version 1.0.0.0); the server offers versao.</summary>
        static string Prepara(string versao)
        {
            Directory.CreateDirectory(Publicada);
            foreach (string f in Directory.GetFiles(Publicada))
            {
                File.Delete(f);
            }
            File.WriteAllText(Path.Combine(Publicada, "versao.ver"), versao);
            File.WriteAllText(Path.Combine(Publicada, "Leiame.txt"), "versão " + versao);
            string pasta = Path.Combine(Path.GetTempPath(), "atualiza_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            File.Copy(Path.Combine(Ambiente.Exe, "DaldaLia.exe"), Path.Combine(pasta, "DaldaLia.exe"));
            return pasta;
        }

        [Fact]
        public void VersaoMaisNovaBaixaOsArquivos()
        {
            string pasta = Prepara("1.0.0.1");
            Assert.True(Janela.VerificaVersao(pasta));
            Janela.Atualiza(pasta);
            Assert.Equal("versão 1.0.0.1", File.ReadAllText(Path.Combine(pasta, "Leiame.txt")));
            Assert.Equal("1.0.0.1", File.ReadAllText(Path.Combine(pasta, "versao.ver")));

            // The server's updater is downloaded, never replaced by the client's own copy.
            pasta = Prepara("1.0.1.0");
            File.WriteAllText(Path.Combine(Publicada, "AtualizarSrv.exe"), "servidor");
            File.WriteAllText(Path.Combine(pasta, "AtualizarSrv.exe"), "cliente");
            Assert.True(Servico.VerificaVersao(pasta));
            Servico.Atualiza(pasta);
            Assert.Equal("versão 1.0.1.0", File.ReadAllText(Path.Combine(pasta, "Leiame.txt")));
            Assert.Equal("servidor", File.ReadAllText(Path.Combine(Publicada, "AtualizarSrv.exe")));
            Assert.Equal("servidor", File.ReadAllText(Path.Combine(pasta, "AtualizarSrv.exe")));
            File.WriteAllText(Path.Combine(pasta, "AtualizarSrv.exe"), "cliente");
            Janela.Atualiza(pasta);
            Assert.Equal("servidor", File.ReadAllText(Path.Combine(Publicada, "AtualizarSrv.exe")));
        }

        [Fact]
        public void MesmaVersaoMaisAntigaOuVaziaNaoAtualiza()
        {
            // 0.9.9.10 is older than 1.0.0.0, whatever its digits say when joined.
            foreach (string versao in new[] { "1.0.0.0", "0.9.9.9", "0.9.9.10", "" })
            {
                Assert.False(Janela.VerificaVersao(Prepara(versao)), versao);
                Assert.False(Servico.VerificaVersao(Prepara(versao)), versao);
            }
        }

        [Fact]
        public void SemServidorRespondeFalso()
        {
            string pasta = Prepara("2.0.0.0");
            string servidor = Programa.Processos().Select(p => p.linha).FirstOrDefault(l => l.Contains("pyftpdlib"));
            Assert.NotNull(servidor);
            Programa.Encerra("pyftpdlib");
            Thread.Sleep(500);
            try
            {
                Assert.False(Janela.VerificaVersao(pasta));
                Assert.False(Servico.VerificaVersao(pasta));
            }
            finally
            {
                // Started again as before, detached from the tests' output.
                string comando = string.Join(" ", servidor.Split('\0').Where(p => p != "").Select(p => "'" + p + "'"));
                Process.Start(new ProcessStartInfo("bash", "-c \"setsid " + comando + " >/dev/null 2>&1 < /dev/null &\"") { UseShellExecute = false }).WaitForExit();
                Thread.Sleep(1500);
            }
            Assert.True(Janela.VerificaVersao(pasta));
        }

        [Fact]
        public void RemoveCaracterMantemSoDigitos()
        {
            Assert.Equal("1002", Janela.RemoveCaracter("v1.0.0.2\n"));
            Assert.Equal("1002", Servico.RemoveCaracter("v1.0.0.2\n"));
            Assert.Null(Janela.RemoveCaracter(null));
            Assert.Equal("", Servico.RemoveCaracter(""));
        }

        [Fact]
        public void JanelaDizQueHaAtualizacaoEOBotaoBaixa()
        {
            string pasta = Prepara("1.0.0.5");
            using (var janelaAtualiza = new janela::Atualiza.frmAtualiza(pasta))
            {
                janelaAtualiza.Show();
                Application.DoEvents();
                Assert.Contains("nova versão", janelaAtualiza.Controls.OfType<Label>().Single().Text);
                janelaAtualiza.Controls.OfType<Button>().Single().PerformClick();
                Assert.Equal("versão 1.0.0.5", File.ReadAllText(Path.Combine(pasta, "Leiame.txt")));
            }
            pasta = Prepara("1.0.0.0");
            using (var janelaAtualiza = new janela::Atualiza.frmAtualiza(pasta))
            {
                janelaAtualiza.Show();
                Application.DoEvents();
                Assert.Contains("Não há atualização", janelaAtualiza.Controls.OfType<Label>().Single().Text);
                Assert.False(File.Exists(Path.Combine(pasta, "Leiame.txt")));
            }
        }

        [Fact]
        public void ServicoBaixaUmMinutoDepoisDeIniciar()
        {
            string pasta = Prepara("1.1.0.0");
            string conf = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo", "AtualizaDaldaLia", "AtualizaSrv.conf");
            Directory.CreateDirectory(Path.GetDirectoryName(conf));
            File.WriteAllText(conf, pasta);
            string trava = Path.Combine(pasta, "AtualizaSrv.lock");
            var info = new ProcessStartInfo("mono-service", "-l:" + trava + " AtualizaSrv.exe") { WorkingDirectory = Programa.Origem, UseShellExecute = false };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["LANG"] = "pt_BR.UTF-8";
            Process.Start(info).WaitForExit();
            try
            {
                Thread.Sleep(50000);
                Assert.False(File.Exists(Path.Combine(pasta, "Leiame.txt")));
                for (int i = 0; i < 40 && !File.Exists(Path.Combine(pasta, "Leiame.txt")); i++)
                {
                    Thread.Sleep(1000);
                }
                Assert.Equal("versão 1.1.0.0", File.ReadAllText(Path.Combine(pasta, "Leiame.txt")));
            }
            finally
            {
                Process.GetProcessById(int.Parse(File.ReadAllText(trava).Trim())).Kill();
            }
        }
    }
}
