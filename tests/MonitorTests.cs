using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using DaldaLia;
using DaldaLia.Configs;
using DaldaLia.EMail;
using MailKit.Security;
using MimeKit;
using Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DraraRo.exe sending DaldaLia's queue through the local SMTP server that .ci/run starts
    /// (tests/smtp: STARTTLS on 587, users vendas@ and padrao@exemplo.local with password
    /// "segredo", messages saved in SMTP_PASTA).
    /// </summary>
    public class MonitorTestes
    {
        static readonly string Recebidos = Environment.GetEnvironmentVariable("SMTP_PASTA") ?? "/tmp/smtp-recebidos";
        const string Modelo = "Prezado #cliente#, segue #numero# série #serie# de #data#.";

        public MonitorTestes()
        {
            Ambiente.Prepara();
        }

        static EMailEF Conta(string id, string remetente, int opcao, bool padrao = false, string senha = "segredo") => new EMailEF
        {
            IdEmail = id, EmailRemtente = remetente, NameRemetente = remetente.Split('@')[0], servidorSMTP = "localhost",
            PortaSaida = 587, SSL = SecureSocketOptions.StartTls, Opcao = opcao, Padrao = padrao, Mensagem = Modelo,
            PassWord = Utilitario.geraCriptografia(EMailEF.chaveMDEmail, senha)
        };

        /// <summary>The accounts file as DaldaLia's EMailEF.Salvar writes it, in the program folder.</summary>
        static void Contas(string pasta, params EMailEF[] contas)
        {
            Ambiente.FechandoJanelas(() => EMailEF.Salvar(contas.ToList()));
            File.Copy(Config.Instancia.ConfigEmail, Path.Combine(pasta, "Conf", "CFEml.ini"), true);
            File.Delete(Config.Instancia.ConfigEmail);
        }

        /// <summary>A job queued by DaldaLia's CopiaDanfe, moved into the program folder's queue.</summary>
        static void Fila(string pasta, string nome, string numero, string idmail, string para, bool reenviar = false)
        {
            string origem = Path.Combine(Ambiente.Pasta, nome + ".pdf");
            File.WriteAllText(origem, "%PDF-1.4 " + nome);
            string enviar = Path.Combine(Ambiente.Exe, "Emails", "Enviar");
            Assert.True(CopiaDanfe.CopyDanfe(origem, nome, Ambiente.Dados("nfe.xml"), para, numero, "Cliente " + nome, "15/03/2024", idmail, "55", "1", reenviar));
            Directory.CreateDirectory(Path.Combine(pasta, "Emails", "Enviar"));
            foreach (string arquivo in Directory.GetFiles(enviar, nome + ".*"))
            {
                string destino = Path.Combine(pasta, "Emails", "Enviar", Path.GetFileName(arquivo));
                if (arquivo.EndsWith(".proc"))
                {
                    File.WriteAllText(destino, File.ReadAllText(arquivo).Replace(Ambiente.Exe + "Emails", pasta + "/Emails"));
                    File.Delete(arquivo);
                }
                else
                {
                    File.Move(arquivo, destino);
                }
            }
        }

        static List<MimeMessage> Mensagens(string para) =>
            (Directory.Exists(Recebidos) ? Directory.GetFiles(Recebidos, "*.eml") : new string[0])
                .Select(f => MimeMessage.Load(f)).Where(m => m.To.Mailboxes.Any(a => a.Address == para)).ToList();

        static string Unico(string nome) => nome + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@teste.local";

        /// <summary>The database with the table DaldaLia creates at its start.</summary>
        static MiraVia.Sqlite.DataController Banco(string pasta)
        {
            Directory.CreateDirectory(Path.Combine(pasta, "Data"));
            var db = new MiraVia.Sqlite.DataController();
            db.setStringConexao(Path.Combine(pasta, "Data", "VelteTec.DB"));
            if (!db.ExisteTabela("EmailsEnviados"))
            {
                db.CriarTabela<DaldaLia.Model.EmailsEnviados>();
            }
            return db;
        }

        static void EsperaTerminar(string pasta, int segundos)
        {
            for (int i = 0; i < segundos * 2 && Programa.Processos().Any(p => p.linha.Contains(pasta)); i++)
            {
                Thread.Sleep(500);
            }
        }

        [Fact]
        public void DaldaLiaEnfileiraEDraraRoEnviaPeloSystemNetMail()
        {
            string pasta = Programa.Pasta();
            try
            {
                Contas(pasta, Conta(Ambiente.Cnpj, "vendas@exemplo.local", 0));
                string para = Unico("nfe");
                string xml = Path.Combine(pasta, "nota.xml");
                File.WriteAllText(xml, File.ReadAllText(Ambiente.Dados("nfe.xml")).Replace("cliente@teste.local", para));
                Assert.Equal(0, Programa.Executa(pasta, "DaldaLia.exe", 120, xml, "pdf"));
                EsperaTerminar(pasta, 90);

                MimeMessage msg = Mensagens(para).Single();
                Assert.Equal("Nota Fiscal Eletrônica 1234 - vendas", msg.Subject);
                Assert.Equal("vendas@exemplo.local", msg.From.Mailboxes.First().Address);
                Assert.Contains("Prezado Cliente Teste SA, segue Nota Fiscal Eletrônica Número 1234 série 01 de 15/03/2024", msg.TextBody);
                Assert.Equal(2, msg.Attachments.Count());
                Assert.Contains(msg.Attachments, a => a.ContentDisposition.FileName.EndsWith("-danfe.pdf"));
                Assert.Contains(msg.Attachments, a => a.ContentDisposition.FileName.EndsWith("-danfe.xml"));
                Assert.True(Banco(pasta).ExisteDados<DaldaLia.Model.EmailsEnviados>("NUMERO='1234' and EMAIL='" + para + "'"));
                Assert.Empty(Directory.GetFiles(Path.Combine(pasta, "Emails", "Enviar")));
            }
            finally
            {
                Programa.Encerra(pasta);
            }
        }

        [Fact]
        public void ContaMontadaPeloConstrutorCompletoEnvia()
        {
            // The constructor takes the password encrypted, as the accounts file holds it.
            string para = Unico("construtor");
            var conta = new EMailEF(Ambiente.Cnpj, "vendas@exemplo.local", "vendas", para, "Cliente", Utilitario.geraCriptografia(EMailEF.chaveMDEmail, "segredo"),
                "", "localhost", null, 587, 0, 0, SecureSocketOptions.StartTls, false, null, "Teste da conta", "Mensagem da conta", null, null, 0);
            Assert.Equal("Enviado", EMailEF.EnviaEmailOpcao1(conta));
            Assert.Equal("Enviado", EMailEF.EnviaEmailOpcao2(conta));
            Assert.Equal(2, Mensagens(para).Count);
        }

        [Fact]
        public void DoisMonitoresMailKitPelaContaDoIdmailOuPelaPadrao()
        {
            string pasta = Programa.Pasta();
            try
            {
                Banco(pasta);
                Contas(pasta, Conta(Ambiente.Cnpj, "vendas@exemplo.local", 1), Conta("99999999000199", "padrao@exemplo.local", 1, padrao: true));
                string paraVendas = Unico("vendas"), paraPadrao = Unico("padrao");
                Fila(pasta, "job1", "000000123", Ambiente.Cnpj, paraVendas);
                Fila(pasta, "job2", "124", "11111111000111", paraPadrao);
                // Two monitors started at once on one folder: the second exits, each job goes once.
                var outro = System.Threading.Tasks.Task.Run(() => Programa.Executa(pasta, "DraraRo.exe", 90));
                Assert.Equal(0, Programa.Executa(pasta, "DraraRo.exe", 90));
                Assert.Equal(0, outro.Result);

                MimeMessage vendas = Mensagens(paraVendas).Single();
                Assert.Equal("Nota Fiscal Eletrônica 123 - vendas", vendas.Subject);
                Assert.Equal("vendas@exemplo.local", vendas.From.Mailboxes.First().Address);
                Assert.Contains("Prezado Cliente job1, segue Nota Fiscal Eletrônica Número 123 série 01", vendas.TextBody);
                Assert.Equal(new[] { "job1.pdf", "job1.xml" }, vendas.Attachments.Select(a => Path.GetFileName(a.ContentDisposition.FileName.Replace('\\', '/'))).OrderBy(n => n));
                Assert.Equal("padrao@exemplo.local", Mensagens(paraPadrao).Single().From.Mailboxes.First().Address);
                Assert.Equal(2, Banco(pasta).ReturnList<DaldaLia.Model.EmailsEnviados>().Count);
            }
            finally
            {
                Programa.Encerra(pasta);
            }
        }

        [Fact]
        public void JaEnviadoEDescartadoEReenviarAtualiza()
        {
            string pasta = Programa.Pasta();
            try
            {
                Contas(pasta, Conta(Ambiente.Cnpj, "vendas@exemplo.local", 1));
                var db = Banco(pasta);
                string paraX = Unico("x"), paraY = Unico("y");
                foreach (var (numero, para) in new[] { ("501", paraX), ("502", paraY) })
                {
                    db.Insert(new DaldaLia.Model.EmailsEnviados { IdEmail = Ambiente.Cnpj, numero = numero, email = para, Modelo = "55", Serie = "01", data = DateTime.Today });
                }
                Fila(pasta, "docx", "501", Ambiente.Cnpj, paraX);
                Fila(pasta, "docy", "502", Ambiente.Cnpj, paraY, reenviar: true);
                Assert.Equal(0, Programa.Executa(pasta, "DraraRo.exe", 90));

                Assert.Empty(Mensagens(paraX));
                Assert.Single(Mensagens(paraY));
                Assert.Equal(DateTime.MinValue, db.ReturnUniq<DaldaLia.Model.EmailsEnviados>("NUMERO='501'").dataReenvio);
                Assert.NotEqual(DateTime.MinValue, db.ReturnUniq<DaldaLia.Model.EmailsEnviados>("NUMERO='502'").dataReenvio);
                Assert.Empty(Directory.GetFiles(Path.Combine(pasta, "Emails", "Enviar")));
            }
            finally
            {
                Programa.Encerra(pasta);
            }
        }

        [Fact]
        public void SenhaErradaMoveParaErroEnvOuMantemNaFila()
        {
            string pasta = Programa.Pasta();
            try
            {
                Banco(pasta);
                Contas(pasta, Conta(Ambiente.Cnpj, "vendas@exemplo.local", 0, senha: "errada"), Conta("22222222000122", "padrao@exemplo.local", 1, senha: "errada"));
                string para0 = Unico("opcao0"), para1 = Unico("opcao1");
                Fila(pasta, "erro0", "777", Ambiente.Cnpj, para0);
                Fila(pasta, "erro1", "778", "22222222000122", para1);
                Assert.Equal(-1, Programa.Executa(pasta, "DraraRo.exe", 28));

                Assert.Empty(Mensagens(para0));
                Assert.Empty(Mensagens(para1));
                string erroEnv = Path.Combine(pasta, "Emails", "ErroEnv");
                Assert.True(File.Exists(Path.Combine(erroEnv, "777.pdf")));
                Assert.True(File.Exists(Path.Combine(erroEnv, "777.xml")));
                var registro = new XmlDocument();
                registro.Load(Path.Combine(erroEnv, Ambiente.Cnpj + "_777_55_01.err"));
                var campos = registro.DocumentElement.ChildNodes.Cast<XmlNode>().ToDictionary(n => n.Name, n => n.InnerText);
                Assert.Equal("777", campos["numnota"]);
                Assert.Equal(Ambiente.Cnpj, campos["idmail"]);
                Assert.Equal(para0, campos["email"]);
                Assert.Equal("Cliente erro0", campos["cliente"]);
                Assert.Equal("55", campos["modelo"]);
                Assert.Equal("01", campos["serie"]);
                Assert.EndsWith("777.pdf", campos["pdf"]);
                Assert.Equal("15/03/2024", campos["data"]);

                Assert.True(File.Exists(Path.Combine(pasta, "Emails", "Enviar", "erro1.proc")));
                string log = string.Concat(Directory.GetFiles(Path.Combine(pasta, "Logs"), "Monitor_*_Erro.log").Select(File.ReadAllText));
                Assert.Contains("ERROR => 535", log);
            }
            finally
            {
                Programa.Encerra(pasta);
            }
        }
    }
}
