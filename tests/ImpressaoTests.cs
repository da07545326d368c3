using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using DaldaLia;
using DaldaLia.Configs;
using DaldaLia.Configs.Enums;
using DaldaLia.EMail;
using DaldaLia.Model;
using UglyToad.PdfPig;
using Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DaldaLia's prints as the start joins them: Processa.inicia, then GeraDanfe.ValidarGera.
    /// </summary>
    public class ImpressaoTestes
    {
        const string Chave = "41240312345678000195550010000012341123456780";
        static string Danfe(params string[] partes) => Path.Combine(new[] { Ambiente.Pasta, "danfe" }.Concat(partes).ToArray());
        static string Enviar => Path.Combine(Ambiente.Exe, "Emails", "Enviar");

        public ImpressaoTestes()
        {
            Ambiente.Prepara();
            Config.Cancelada = false;
        }

        internal static NFE_ Imprime(string arquivo, TipoImpressao tipo)
        {
            Config.CaminhoXML = File.Exists(arquivo) ? arquivo : Ambiente.Dados(arquivo);
            Config.visivel = tipo == TipoImpressao.None;
            NFE_ nfe = new Processa().inicia(Config.CaminhoXML);
            GeraDanfe.ValidarGera(nfe, tipo);
            return nfe;
        }

        internal static string TextoPdf(string caminho)
        {
            using (PdfDocument pdf = PdfDocument.Open(caminho))
            {
                return string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
            }
        }

        static MiraVia.Sqlite.DataController Banco()
        {
            var db = new MiraVia.Sqlite.DataController();
            db.setStringConexao(Config.Instancia.BaseDados);
            return db;
        }

        static void LimpaFila()
        {
            if (Directory.Exists(Enviar))
            {
                foreach (string f in Directory.GetFiles(Enviar))
                {
                    File.Delete(f);
                }
            }
        }

        [Fact]
        public void NFeEmPdfComCopiaRegistrosEFilaDeEmail()
        {
            LimpaFila();
            Imprime("nfe.xml", TipoImpressao.Expot);
            string pdf = Danfe("2024", "03", Chave + "-danfe.pdf");
            string texto = TextoPdf(pdf);
            foreach (string esperado in new[] { Chave, "1.234", "Empresa Exemplo Ltda", "Cliente Teste SA", "Caneta azul", "Caderno 96 folhas", "110,00", "Cópia não autorizada" })
            {
                Assert.Contains(esperado, texto);
            }
            Assert.DoesNotContain("Sem valor fiscal", texto);
            Assert.Contains("RESERVADO AO FISCO", texto);
            foreach (string configuracao in new[] { "Digest", "CST separado", "Coluna código" })
            {
                Assert.DoesNotContain(configuracao, texto);
            }
            Assert.True(File.Exists(Path.Combine(Ambiente.Pasta, "xml", "2024", "03", Chave + "-nfe.xml")));
            Assert.True(Banco().ExisteDados<RAZSOCIAL>("CNPJ='" + Ambiente.Cnpj + "'"));
            Assert.Equal("000001234", Banco().ReturnUniq<IMPRESSO>("CHVNOTA='" + Chave + "'").NUMERO);

            foreach (string extensao in new[] { ".pdf", ".xml", ".proc" })
            {
                Assert.True(File.Exists(Path.Combine(Enviar, Chave + "-danfe" + extensao)), extensao);
            }
            var proc = new XmlDocument();
            proc.Load(Path.Combine(Enviar, Chave + "-danfe.proc"));
            var campos = proc.DocumentElement.ChildNodes.Cast<XmlNode>().ToDictionary(n => n.Name, n => n.InnerText);
            Assert.Equal("000001234", campos["numnota"]);
            Assert.Equal(Ambiente.Cnpj, campos["idmail"]);
            Assert.Equal("cliente@teste.local", campos["email"]);
            Assert.Equal("Cliente Teste SA", campos["cliente"]);
            Assert.Equal("55", campos["modelo"]);
            Assert.Equal("01", campos["serie"]);
            Assert.Equal("0", campos["reenviar"]);
            Assert.EndsWith(Chave + "-danfe.pdf", campos["pdf"]);
            Assert.EndsWith(Chave + "-danfe.xml", campos["xml"]);
        }

        [Fact]
        public void NFCeEmPdfNaPastaDoAnoMesENomePeloNumero()
        {
            string nfce = Path.Combine(Ambiente.Pasta, "nfce.xml");
            File.WriteAllText(nfce, File.ReadAllText(Ambiente.Dados("nfce.xml")).Replace("<dest><CPF>12345678909</CPF>", "<dest><CPF>12345678909</CPF><xNome>Maria Consumidora</xNome>"
                + "<enderDest><xLgr>Rua das Acacias</xLgr><nro>10</nro><xBairro>Centro</xBairro><xMun>Curitiba</xMun><UF>PR</UF><CEP>80010000</CEP><fone>4133334444</fone></enderDest>"));
            ConfNFCe conf = Config.Instancia.ListEmp.Single().ConfNFCe;
            conf.LarguraPapel = 58;
            conf.MargemDireita = 2;
            try
            {
                Imprime(nfce, TipoImpressao.Expot);
            }
            finally
            {
                conf.LarguraPapel = 80;
                conf.MargemDireita = 0;
            }
            string pdf = Path.Combine(Ambiente.Pasta, "nfcedanfe", "202403", "000000056-2-danfe.pdf");
            string texto = TextoPdf(pdf);
            foreach (string esperado in new[] { "24,90", "Dinheiro*Vale da casa*", "41240312345678000195650020000000561876543214", "Cópia não autorizada" })
            {
                Assert.Contains(esperado, texto);
            }
            // The item and the consumer once, no settings printed, and a 58 mm page that holds
            // every word inside its right margin with no word over another.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(texto, "Cafe torrado 500g"));
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(texto, "CONSUMIDOR CPF: 12345678909 Maria Consumidora Rua das Acacias"));
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(texto, "Maria Consumidora"));
            Assert.DoesNotContain("Papel", texto);
            using (PdfDocument documento = PdfDocument.Open(pdf))
            {
                var pagina = documento.GetPage(1);
                Assert.Equal(58, pagina.Width * 25.4 / 72, 1);
                var palavras = pagina.GetWords().Select(p => p.BoundingBox).ToList();
                Assert.All(palavras, p => Assert.True(p.Right <= pagina.Width - 2 * 72 / 25.4 + 1));
                Assert.DoesNotContain(palavras, p => palavras.Any(q => q != p && p.Left < q.Right && q.Left < p.Right && p.Bottom < q.Top && q.Bottom < p.Top));
            }
            Assert.True(File.Exists(Path.Combine(Ambiente.Pasta, "nfcexml", "202403", "000000056-2-nfe.xml")));
            Assert.True(Banco().ExisteDados<IMPRESSO>("NUMERO='000000056'"));

            // A name with a word wider than a line still prints.
            File.WriteAllText(nfce, File.ReadAllText(Ambiente.Dados("nfce.xml")).Replace("Cafe torrado 500g", "Cafe torrado " + new string('X', 90)));
            Imprime(nfce, TipoImpressao.Expot);
            Assert.Contains("Cafe torrado", TextoPdf(pdf));
        }

        [Fact]
        public void CancelamentoGravaEMarcaAReimpressao()
        {
            Imprime("cancelamento.xml", TipoImpressao.Expot);
            Assert.Contains("Pedido cancelado pelo cliente", TextoPdf(Danfe("2024", "03", "Canc_" + Chave + "-procEventoNFe.pdf")));
            Assert.Equal(135, Banco().ReturnUniq<CANCELADA>("CHNFE='" + Chave + "'").cStat);
            Imprime("nfe.xml", TipoImpressao.Expot);
            Assert.Contains("Documento cancelado", TextoPdf(Danfe("2024", "03", Chave + "-danfe.pdf")));
            Banco().ExecutExcript("DELETE FROM CANCELADA");
        }

        [Fact]
        public void CartaDeCorrecaoEmPdf()
        {
            Imprime("nfe.xml", TipoImpressao.Expot);
            Imprime("cce.xml", TipoImpressao.Expot);
            string texto = TextoPdf(Danfe("2024", "03", "CCE_" + Chave + "-procEventoNFe.pdf"));
            Assert.Contains("Onde se le Sala 2 leia-se Sala 20", texto);
            Assert.Contains("Cliente Teste SA", texto);
            Assert.Contains("Cópia não autorizada", texto);
            Assert.True(File.Exists(Path.Combine(Ambiente.Pasta, "xml", "2024", "03", "CCE_" + Chave + "-procEventoNFe-nfe.xml")));
        }

        [Fact]
        public void InutilizacaoEmPdf()
        {
            Imprime("nfe.xml", TipoImpressao.Expot);
            Imprime("inutilizacao.xml", TipoImpressao.Expot);
            string texto = TextoPdf(Danfe("2024", "03", "Inut_41241234567800019555001000001500000001510-procEventoNFe.pdf"));
            Assert.Contains("1500 a 1510", texto);
            Assert.Contains("12.345.678/0001-95", texto);
            Assert.Contains("Empresa Exemplo Ltda", texto);
            Assert.Contains("Falha no sistema emissor", texto);
        }

        [Fact]
        public void ImprimeNaImpressoraPadrao()
        {
            string saida = Environment.GetEnvironmentVariable("CUPS_PDF_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            var antes = Directory.Exists(saida) ? Directory.GetFiles(saida).ToList() : new List<string>();
            Config.Instancia.ListEmp.Single().ConfNfe.confImp = Impressora.Padrao;
            string paisagem = Path.Combine(Ambiente.Pasta, "paisagem.xml");
            File.WriteAllText(paisagem, File.ReadAllText(Ambiente.Dados("nfe.xml")).Replace("<tpImp>1</tpImp>", "<tpImp>2</tpImp>"));
            Imprime(paisagem, TipoImpressao.Print);
            string novo = null;
            for (int i = 0; i < 60 && novo == null; i++)
            {
                Thread.Sleep(500);
                novo = Directory.Exists(saida) ? Directory.GetFiles(saida).Except(antes).FirstOrDefault() : null;
            }
            Assert.NotNull(novo);
            Thread.Sleep(1000);
            using (PdfDocument pdf = PdfDocument.Open(novo))
            {
                Assert.All(pdf.GetPages(), pagina => Assert.True(pagina.Width > pagina.Height && pagina.Rotation.Value == 0));
            }
        }

        [Fact]
        public void ImpressoraEscolhidaCanceladaNaoImprime()
        {
            string saida = Environment.GetEnvironmentVariable("CUPS_PDF_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            var antes = Directory.Exists(saida) ? Directory.GetFiles(saida).ToList() : new List<string>();
            ConfNfe conf = Config.Instancia.ListEmp.Single().ConfNfe;
            conf.confImp = Impressora.Selecionar;
            try
            {
                Imprime("nfe.xml", TipoImpressao.Expot);
                var janelas = Ambiente.FechandoJanelas(() => Imprime("inutilizacao.xml", TipoImpressao.Print));
                Assert.Contains("Impressão", janelas);
            }
            finally
            {
                conf.confImp = Impressora.Padrao;
            }
            Thread.Sleep(8000);
            Assert.Empty((Directory.Exists(saida) ? Directory.GetFiles(saida).ToList() : new List<string>()).Except(antes));
        }

        [Fact]
        public void SemArgumentoMostraNaTela()
        {
            var janelas = Ambiente.FechandoJanelas(() => Imprime("nfce.xml", TipoImpressao.None));
            Assert.Contains(janelas, t => t.StartsWith("Visualização"));
        }

        [Fact]
        public void NomePelaChaveOuPeloNumeroEPastasPorAnoMes()
        {
            ConfNfe conf = Config.Instancia.ListEmp.Single().ConfNfe;
            conf.salvarNome = (NomeArquivo)1;
            conf.salvarCaminho = DirArquivos.AnoMes;
            try
            {
                Imprime("nfe.xml", TipoImpressao.Expot);
                Assert.True(File.Exists(Danfe("202403", "000001234-1-danfe.pdf")));
                Assert.True(File.Exists(Path.Combine(Ambiente.Pasta, "xml", "202403", "000001234-1-nfe.xml")));
                // Each event's PDF bears the name of its XML copy.
                foreach (var (amostra, prefixo) in new[] { ("cce.xml", "CCE_"), ("inutilizacao.xml", "Inut_") })
                {
                    Imprime(amostra, TipoImpressao.Expot);
                    string copia = Directory.GetFiles(Path.Combine(Ambiente.Pasta, "xml", "202403"), prefixo + "*-procEventoNFe-nfe.xml").Single();
                    Assert.True(File.Exists(Danfe("202403", Path.GetFileName(copia).Replace("-nfe.xml", ".pdf"))), copia);
                }
            }
            finally
            {
                conf.salvarNome = NomeArquivo.Chave_Acesso;
                conf.salvarCaminho = DirArquivos.AnoDiaMes;
            }
            string raiz = Path.Combine(Ambiente.Pasta, "pastas");
            var dia = new DateTime(2025, 7, 9);
            Assert.Equal(raiz + "\\2025\\07", Diretorio.CaminhoDANFE(raiz, (int)DirArquivos.AnoDiaMes, dia));
            Assert.Equal(raiz + "\\202507", Diretorio.CaminhoDANFE(raiz, (int)DirArquivos.AnoMes, dia));
            Assert.Equal("", Diretorio.CaminhoDANFE(raiz, 2, dia));
            Assert.True(Directory.Exists(Path.Combine(raiz, "2025", "07")));
        }

        [Fact]
        public void MarcasSemValorFiscalEDocumentoNaoAutorizado()
        {
            string pasta = Path.Combine(Ambiente.Pasta, "marcas");
            Directory.CreateDirectory(pasta);
            string homologacao = Path.Combine(pasta, "homologacao.xml");
            File.WriteAllText(homologacao, File.ReadAllText(Ambiente.Dados("nfe.xml")).Replace("<tpAmb>1</tpAmb><finNFe>", "<tpAmb>2</tpAmb><finNFe>")
                .Replace("000001234", "000000907").Replace("<nNF>1234</nNF>", "<nNF>907</nNF>"));
            Imprime(homologacao, TipoImpressao.Expot);
            string texto = TextoPdf(Danfe("2024", "03", Chave.Replace("000001234", "000000907") + "-danfe.pdf"));
            Assert.Contains("Nº 907 SÉRIE", texto);
            Assert.Contains("Sem valor fiscal", texto);
            Assert.Contains("Cópia não autorizada", texto);
            Assert.DoesNotContain("Documento cancelado", texto);
            Assert.Empty(Config.Instancia.ListLic);
            Assert.False(Config.Instancia.EmpresaSelecionada.autorizado);
        }

        [Fact]
        public void FilaRecusaDestinatarioSemEmail()
        {
            LimpaFila();
            string origem = Path.Combine(Ambiente.Pasta, "semEmail");
            File.WriteAllText(origem + ".pdf", "pdf");
            Assert.False(CopiaDanfe.CopyDanfe(origem, "semEmail", "", "sem-arroba", "1", "Cliente", "01/01/2024", Ambiente.Cnpj, "55", "1"));
            Assert.False(File.Exists(Path.Combine(Enviar, "semEmail.proc")));
            // A queueing that fails part way leaves nothing that stops the next one.
            Assert.False(CopiaDanfe.CopyDanfe(origem, "semSerie", "", "a@b.local", "1", "Cliente", "01/01/2024", Ambiente.Cnpj, "55", null));
            Assert.True(CopiaDanfe.CopyDanfe(origem, "semSerie", "", "a@b.local", "1", "Cliente", "01/01/2024", Ambiente.Cnpj, "55", "1"));
            Assert.True(CopiaDanfe.CopyDanfe(origem, "comEmail", "", "a@b.local", "1", "Cliente", "01/01/2024", Ambiente.Cnpj, "65", "3"));
            string proc = File.ReadAllText(Path.Combine(Enviar, "comEmail.proc"));
            Assert.Contains("<serie>03</serie>", proc);
            Assert.DoesNotContain("<xml>", proc);
        }

        [Fact]
        public void ConfiguracaoVaziaIniciaSemEmpresa()
        {
            string guardada = File.ReadAllText(Config.Instancia.CaminhoConfig);
            File.WriteAllText(Config.Instancia.CaminhoConfig, "");
            try
            {
                Config.Instancia = null;
                Assert.Empty(Config.Instancia.ListEmp);
                Assert.True(Config.Configurar);
            }
            finally
            {
                File.WriteAllText(Config.Instancia.CaminhoConfig, guardada);
                Config.Instancia = null;
                Config.Instancia.carregaCongIni();
                Config.Instancia.CarregaEmpresa(Ambiente.Cnpj);
            }
        }

        [Fact]
        public void ContasDeEmailIdaEVoltaEChaveErrada()
        {
            var conta = new EMailEF { IdEmail = Ambiente.Cnpj, EmailRemtente = "vendas@exemplo.local", NameRemetente = "Vendas", PassWord = Utilitario.geraCriptografia(EMailEF.chaveMDEmail, "segredo"), servidorSMTP = "localhost", PortaSaida = 587, Mensagem = "Nota #numero#", SSL = MailKit.Security.SecureSocketOptions.StartTls, Opcao = 1, Padrao = true };
            Ambiente.FechandoJanelas(() => EMailEF.Salvar(new List<EMailEF> { conta }));
            MethodInfo carrega = typeof(Config).GetMethod("CarregaEmail", BindingFlags.NonPublic | BindingFlags.Static);
            carrega.Invoke(null, null);
            EMailEF lida = Config.Instancia.ListaEmail.Single();
            Assert.Equal("vendas@exemplo.local", lida.EmailRemtente);
            Assert.Equal("segredo", Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, lida.PassWord));
            Assert.Equal(MailKit.Security.SecureSocketOptions.StartTls, lida.SSL);
            Assert.Equal(587, lida.PortaSaida);
            Assert.True(lida.Padrao);
            Assert.Equal(1, lida.Opcao);

            string arquivo = Config.Instancia.ConfigEmail;
            string guardado = File.ReadAllText(arquivo);
            File.WriteAllText(arquivo, Utilitario.geraCriptografia("outra chave", Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, guardado)));
            try
            {
                Assert.ThrowsAny<Exception>(() => carrega.Invoke(null, null));
            }
            finally
            {
                File.Delete(arquivo);
            }
        }
    }
}
