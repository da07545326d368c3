using System;
using System.Globalization;
using System.IO;
using System.Threading;
using DaldaLia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each document kind read as the program reads it: Processa.inicia.
    /// </summary>
    public class LeituraTestes
    {
        public LeituraTestes()
        {
            Ambiente.Prepara();
        }

        static NFE_ Le(string arquivo) => new Processa().inicia(Ambiente.Dados(arquivo));

        [Fact]
        public void NFe()
        {
            NFE_ nfe = Le("nfe.xml");
            Assert.Equal(NFTipo.NFe, nfe.Tipo);
            Assert.Equal("41240312345678000195550010000012341123456780", nfe.ide.chave);
            Assert.Equal("1234", nfe.ide.nNF);
            Assert.Equal(1, nfe.ide.serie);
            Assert.Equal("55", nfe.ide.mod.ToString());
            Assert.Equal(1, nfe.ide.tpImp);
            Assert.Equal(new DateTime(2024, 3, 15), nfe.ide.dhEmi.Date);
            Assert.Equal("Empresa Exemplo Ltda", nfe.emit.xNome);
            Assert.Equal("Curitiba", nfe.emit.enderEmit.xMun);
            Assert.Equal(3, nfe.emit.CRT);
            Assert.Equal("98765432000110", nfe.dest.CNPJ);
            Assert.Equal("cliente@teste.local", nfe.dest.email);
            Assert.Equal("Maringa", nfe.dest.enderDest.xMun);
            Assert.Equal(2, nfe.prod.Count);
            Assert.Equal("Caderno 96 folhas", nfe.prod[1].xProd);
            Assert.Equal(2.5, nfe.prod[0].vUnCom);
            Assert.Equal(7.5, nfe.prod[0].vTotTrib);
            Assert.Equal("000", nfe.prod[0].CST);
            Assert.Equal(110.0, nfe.Total.ICMSTot.vNF);
            Assert.Equal(12.3, nfe.Total.ICMSTot.vFrete);
            Assert.Equal(ModFrete.ContaEmitente, nfe.Transp.modFrete);
            Assert.Equal("Transportes Rapido Ltda", nfe.Transp.Transporta.xNome);
            Assert.Equal(4.0, nfe.Transp.Vol[0].pesoB);
            Assert.Equal("1234", nfe.cobr.Fat.nFat);
            Assert.Equal(new DateTime(2024, 5, 15), nfe.cobr.Dup[1].dVenc);
            Assert.Equal(TpFormaPagamento.BoletoBancario, nfe.pag.detPags[0].tPag);
            Assert.Equal("Boleto Bancário", nfe.pag.detPags[0].desctPag);
            Assert.Equal("Pedido interno 778", nfe.infAdic.infCpl);
            Assert.Equal("PED-778", nfe.compra.xPed);
            Assert.Equal("141240000123456", nfe.protNFe.nProt);
            Assert.Equal(100, nfe.protNFe.cStat);
            Assert.Equal(Ambiente.Cnpj, DaldaLia.Configs.Config.Instancia.EmpresaSelecionada.cnpj);
        }

        [Fact]
        public void NFCe()
        {
            NFE_ nfce = Le("nfce.xml");
            Assert.Equal(NFTipo.NFCe, nfce.Tipo);
            Assert.Equal("56", nfce.ide.nNF);
            Assert.Equal("12345678909", nfce.dest.CPF);
            Assert.Equal("", nfce.dest.xNome);
            Assert.StartsWith("https://www.fazenda.pr.gov.br/nfce/qrcode?p=4124", nfce.qrCode.qrCode_);
            Assert.Equal("http://www.fazenda.pr.gov.br/nfce/consulta", nfce.qrCode.urlChave_);
            Assert.Equal("Dinheiro*Vale da casa*", nfce.TipoPagNFCe(nfce.pag.detPags));
            Assert.Equal(5.1, nfce.pag.vTroco);
            Assert.Equal("0102", nfce.prod[0].CST);
        }

        [Fact]
        public void CartaDeCorrecao()
        {
            NFE_ evento = Le("cce.xml");
            Assert.Equal(NFTipo.CCe, evento.Tipo);
            Assert.Equal("Onde se le Sala 2 leia-se Sala 20", evento.cce.xCorrecao);
            Assert.Null(evento.cce.xJust);
            Assert.Equal("41240312345678000195550010000012341123456780", evento.cce.chNFe);
            Assert.Equal("000001234", evento.cce.numNFe);
            Assert.Equal("001", evento.cce.serie);
            Assert.Equal("135", evento.cce.cStat);
            Assert.Equal("141240000200001", evento.cce.nProt_);
            Assert.Equal("cliente@teste.local", evento.cce.emailDest);
            Assert.Equal(DateTime.Parse("2024-03-18T09:00:00-03:00").ToString("dd/MM/yyyy HH:mm:ss"), evento.cce.dhEvento);
        }

        [Fact]
        public void Cancelamento()
        {
            NFE_ evento = Le("cancelamento.xml");
            Assert.Equal(NFTipo.CCe, evento.Tipo);
            Assert.Equal("Pedido cancelado pelo cliente antes da entrega", evento.cce.xJust);
            Assert.Null(evento.cce.xCorrecao);
            Assert.Equal("141240000123456", evento.cce.nProt);
            Assert.Equal("110111", evento.cce.tpEvento);
        }

        [Fact]
        public void Inutilizacao()
        {
            NFE_ inut = Le("inutilizacao.xml");
            Assert.Equal(NFTipo.INU, inut.Tipo);
            Assert.Equal("1500", inut.inutilizacao.nNFIni);
            Assert.Equal("1510", inut.inutilizacao.nNFFin);
            Assert.Equal("102", inut.inutilizacao.cStat);
            Assert.Equal("141240000400001", inut.inutilizacao.nProt_);
            Assert.Equal("41241234567800019555001000001500000001510", inut.inutilizacao.chNFe);
            Assert.Equal(DateTime.Parse("2024-03-22T16:45:00-03:00").ToString("dd/MM/yyyy HH:mm:ss"), inut.inutilizacao.dhRegEvento);
        }

        [Fact]
        public void TipoPeloModeloEPelaRaiz()
        {
            string pasta = Path.Combine(Ambiente.Pasta, "leitura");
            Directory.CreateDirectory(pasta);
            string nfce55 = Path.Combine(pasta, "mod55.xml");
            File.WriteAllText(nfce55, File.ReadAllText(Ambiente.Dados("nfce.xml")).Replace("<mod>65</mod>", "<mod>55</mod>"));
            Assert.Equal(NFTipo.NFe, new Processa().inicia(nfce55).Tipo);
            string semProc = Path.Combine(pasta, "semproc.xml");
            string nfe = File.ReadAllText(Ambiente.Dados("nfe.xml"));
            int inicio = nfe.IndexOf("<NFe>"), fim = nfe.IndexOf("</NFe>") + 6;
            File.WriteAllText(semProc, nfe.Substring(inicio, fim - inicio).Replace("<NFe>", "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">"));
            NFE_ naoAutorizada = new Processa().inicia(semProc);
            Assert.Equal(NFTipo.NFe, naoAutorizada.Tipo);
            Assert.Null(naoAutorizada.protNFe.nProt);
            string outro = Path.Combine(pasta, "outro.xml");
            File.WriteAllText(outro, "<resNFe><chNFe>1</chNFe></resNFe>");
            Assert.Equal(default(NFTipo), new Processa().inicia(outro).Tipo);
        }

        [Fact]
        public void DecimaisLidosComACulturaAtualETagsAusentes()
        {
            CultureInfo antes = Thread.CurrentThread.CurrentCulture;
            try
            {
                foreach (string cultura in new[] { "pt-BR", "en-US" })
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(cultura);
                    NFE_ nfce = Le("nfce.xml");
                    Assert.Equal(12.45, nfce.prod[0].vUnCom);
                    Assert.Equal(24.9, nfce.Total.ICMSTot.vNF);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = antes;
            }
            NFE_ semTags = Le("nfce.xml");
            Assert.Equal(DateTime.MinValue, semTags.ide.dhSaiEnt);
            Assert.Equal(0, semTags.Total.ICMSTot.vIPI);
            Assert.Empty(semTags.cobr.Dup);
            Assert.Empty(semTags.Transp.Vol);
        }

        [Fact]
        public void ArquivoInexistenteAvisaEDevolveNulo()
        {
            NFE_ nfe = null;
            var janelas = Ambiente.FechandoJanelas(() => nfe = new Processa().inicia(Path.Combine(Ambiente.Pasta, "naoexiste.xml")));
            Assert.Null(nfe);
            Assert.Contains("Arquivo não encontrado", janelas);
        }
    }
}
