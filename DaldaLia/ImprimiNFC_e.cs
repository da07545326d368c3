/*
 * Fills a report template with a consumer invoice's emitter, recipient, item, total, payment, QR
 * code and authorization data, then exports it, prints it or shows it on screen, depending on the
 * configuration and the requested TipoImpressao. imprime drives the whole flow. textoProdutos and
 * qtdLinhas measure item descriptions in 7-point Arial: the first lays out the item text and the
 * second estimates how many lines it takes. Before output, imprime checks a local database for a
 * cancellation record so the document can be marked cancelled, and copies the XML to a configured
 * folder. Afterwards it records the emitter and the printed invoice in two tables unless matching
 * rows already exist, reusing the MiraVia instance opened inside the report block.
 */
using VelteTec.Sqlite;
using EFRel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DaldaLia.Configs;
using Enums = DaldaLia.Configs.Enums;
using DaldaLia.Model;
using Util;

namespace DaldaLia
{
    class ImprimiNFC_e
    {
        /// <summary>
        /// NFCe must carry dest, Total, qrCode, infAdic, protNFe, pag, ide and emit objects,
        /// because each is read without a null check. tipo Expot exports and Print prints; any
        /// other value shows the report on screen.
        /// </summary>
        public void imprime(NFE_ NFCe, TipoImpressao tipo)
        {
            string xNome = "";
            double f;
            VelteTec.Sqlite.MiraVia miravia;
            string arqXML;
            // A recipient with no name is shown as CONSUMIDOR plus its document. A CPF takes
            // precedence over a CNPJ because it overwrites documento. With neither, documento is
            // empty, its length is below 7, and the generic label is used; a CPF of "1" gives
            // "CPF: 1" (6 characters), which also falls back to the generic label.
            if (NFCe.dest != null && string.IsNullOrWhiteSpace(NFCe.dest.xNome))
            {
                string documento = string.IsNullOrWhiteSpace(NFCe.dest.CNPJ) ? "" : "CNPJ: " + NFCe.dest.CNPJ;
                documento = string.IsNullOrWhiteSpace(NFCe.dest.CPF) ? documento : "CPF: " + NFCe.dest.CPF;
                xNome = "CONSUMIDOR " + documento;
                if (documento.Length < 7) xNome = "CONSUMIDOR NÃO IDENTIFICADO";
            }
            else
            {
                string documento = string.IsNullOrWhiteSpace(NFCe.dest.CNPJ) ? "" : "CNPJ: " + NFCe.dest.CNPJ;
                documento = string.IsNullOrWhiteSpace(NFCe.dest.CPF) ? documento : "CPF: " + NFCe.dest.CPF;
                xNome = "CONSUMIDOR " + documento;
                // The document line is printed above the recipient name; NFCe.dest.xNome stays.
                xNome = xNome + "\n" + NFCe.dest.xNome;
            }
            // f carries one signed adjustment for VLDesconto. A discount is passed as negative, so
            // vDesc 5.00 gives -5.00. A positive vOutro is used only when there is no discount,
            // and with neither, f stays 0.
            f = 0;
            if (NFCe.Total.ICMSTot.vDesc > 0)
                f = NFCe.Total.ICMSTot.vDesc * -1;
            else if (NFCe.Total.ICMSTot.vOutro > 0)
                f = NFCe.Total.ICMSTot.vOutro;

            // Rel is disposed when this block ends, so every use of it, including export and
            // print, has to stay inside.
            using (var Rel = new Relatorio())
            {
                // The template is loaded from the Rep folder next to the executable, not from the
                // working directory.
                Rel.Load(Utilitario.caminhoEXE() + @"\Rep\RepDNFC-e1.frx");

                // The company's configured logo is used only when the selected company's CNPJ
                // equals the emitter's after removeCaracter is applied to both; otherwise a fixed
                // logo file in the main directory is used.
                Rel.DefinirParametros("logo", Utilitario.removeCaracter(Config.Instancia.EmpresaSelecionada.cnpj) == Utilitario.removeCaracter(NFCe.emit.CNPJ) ? Config.Instancia.EmpresaSelecionada.ConfNFCe.camLogo : Config.Instancia.DiretorioPrincipal + "logo_nfc-e.jpg");
                Rel.DefinirParametros("DadosEmit", NFCe.emit.xNome + "\nCNPJ: " + NFCe.emit.CNPJ + " IE: " + NFCe.emit.IE + "\n" + NFCe.emit.enderEmit.xLgr + "  nº: " +
                                                            NFCe.emit.enderEmit.nro + "\n" + NFCe.emit.enderEmit.xBairro + ", " + NFCe.emit.enderEmit.xMun + ", " + NFCe.emit.enderEmit.UF + "\nCEP: " + NFCe.emit.enderEmit.CEP);

                // The items are registered as a data source and also rendered to preformatted
                // text. qtdProd and QtdLinha give the template the item count and the estimated
                // line count.
                Rel.RegistrarDados(NFCe.prod, "produtos");
                Rel.DefinirParametros("Dados", textoProdutos(NFCe.prod));
                Rel.DefinirParametros("qtdProd", NFCe.prod.Count);

                Rel.DefinirParametros("qrCod", NFCe.qrCode.qrCode_);
                Rel.DefinirParametros("urlChave", NFCe.qrCode.urlChave_);
                // Each '#' in the additional information becomes a line break, and a trailing
                // newline is always appended.
                Rel.DefinirParametros("infAdic", (NFCe.infAdic.infCpl.Contains("#") ? NFCe.infAdic.infCpl.Replace('#', '\n') : NFCe.infAdic.infCpl) + "\n");
                Rel.DefinirParametros("Chave", NFCe.ide.chave);

                Rel.DefinirParametros("xNomeDest", xNome);
                // With a named recipient, the address lines follow the name and document text;
                // with no name, only that text is passed.
                Rel.DefinirParametros("EnderecoDest", string.IsNullOrWhiteSpace(NFCe.dest.xNome) ? xNome : xNome + "\n" + NFCe.dest.enderDest.xLgr + " " + NFCe.dest.enderDest.nro + " \n" +
                                                            NFCe.dest.enderDest.xCpl + " " + NFCe.dest.enderDest.xBairro + "\n" + NFCe.dest.enderDest.xMun + "-" + NFCe.dest.enderDest.UF +
                                                            " " + NFCe.dest.enderDest.CEP + "\n" + NFCe.dest.enderDest.fone);

                Rel.DefinirParametros("VLProdutos", NFCe.Total.ICMSTot.vProd);
                Rel.DefinirParametros("VLTotal", NFCe.Total.ICMSTot.vNF);
                Rel.DefinirParametros("VLOutro", NFCe.Total.ICMSTot.vOutro);
                Rel.DefinirParametros("VLDesconto", f);
                Rel.DefinirParametros("TipoPag", NFCe.TipoPagNFCe(NFCe.pag.detPags));
                Rel.DefinirParametros("Troco", Math.Round(NFCe.pag.vTroco, 2, MidpointRounding.AwayFromZero));
                Rel.DefinirParametros("ValorPag", NFCe.ValorPagNFCe(NFCe.pag.detPags));

                // nNF and serie are zero-padded to 6 and 3 digits. NumDoc joins them, so serie 1
                // and nNF 42 give 001000042.
                Rel.DefinirParametros("nNF", NFCe.ide.nNF.ToString().PadLeft(6, '0'));
                Rel.DefinirParametros("serie", NFCe.ide.serie.ToString().PadLeft(3, '0'));
                Rel.DefinirParametros("vTotTrib", Math.Round(NFCe.Total.ICMSTot.vTotTrib, 2));
                Rel.DefinirParametros("Link", NFCe.qrCode.urlChave_);
                Rel.DefinirParametros("QtdLinha", qtdLinhas(NFCe.prod));
                Rel.DefinirParametros("Protocolo", NFCe.protNFe.nProt);
                Rel.DefinirParametros("dhRecibo", NFCe.protNFe.dhRecbto);
                Rel.DefinirParametros("dhEmiss", NFCe.ide.dhEmi);
                Rel.DefinirParametros("NumDoc", NFCe.ide.serie.ToString().PadLeft(3, '0') + NFCe.ide.nNF.ToString().PadLeft(6, '0'));

                Rel.DefinirParametros("MargemEsq", Config.Instancia.EmpresaSelecionada.ConfNFCe.MargemEsquerda);
                Rel.DefinirParametros("MargemDir", Config.Instancia.EmpresaSelecionada.ConfNFCe.MargemDireita);
                Rel.DefinirParametros("MargemTopo", Config.Instancia.EmpresaSelecionada.ConfNFCe.MargemTopo);
                Rel.DefinirParametros("LarguraPapel", Config.Instancia.EmpresaSelecionada.ConfNFCe.LarguraPapel);

                // Cancelado starts from the global Config.Cancelada flag. It is forced true when
                // the CANCELADA table holds a row for this emitter CNPJ and access key. Both
                // values pass through EscapaSql before going into the filter string.
                var contingencia = Config.Cancelada;
                // miravia is also used after the using block for the RAZSOCIAL and IMPRESSO writes.
                miravia = new VelteTec.Sqlite.MiraVia(Config.Instancia.BaseDados);
                //verifica se a nota esta cancelada
                if (miravia.ExisteDados<CANCELADA>("CNPJ='" + EscapaSql(Utilitario.removeCaracter(NFCe.emit.CNPJ)) + "' and chNfe='" + EscapaSql(NFCe.ide.chave) + "'"))
                    contingencia = true;

                Rel.DefinirParametros("Cancelado", contingencia);
                Rel.DefinirParametros("Autorizado", Config.Instancia.EmpresaSelecionada.autorizado ? "" : "Cópia não autorizada");
                // The template is prepared before heightPaper is read. A value that parses as
                // float is set back as a float; otherwise the parameter is left as it is.
                Rel.Prepare();


                if (float.TryParse(Rel.GetParameter("heightPaper").Value.ToString(), out float altura))
                {
                    Rel.DefinirParametros("heightPaper", altura);
                }

                // Editing opens when Config.EditarRelat is set or a file named editar exists in
                // the current working directory.
                if (Config.EditarRelat || File.Exists("editar"))
                {
                    Rel.Editar();
                }

                //caminho do diretorio do danfe
                string CaminhoDanfe = Diretorio.CaminhoDANFE(Config.Instancia.EmpresaSelecionada.ConfNFCe.camDanfe, (int)Config.Instancia.EmpresaSelecionada.ConfNFCe.salvarCaminho, NFCe.ide.dhEmi);
                // The DANFE name follows the same salvarNome choice as the XML, with a -danfe
                // suffix. For example, nNF 42 and serie 1 give 000000042-1-danfe.
                string arqDanfe = "";
                arqXML = "";

                // salvarNome Chave_Acesso names the XML by the access key, taking infNFe.ID from index 3 on;
                // otherwise by nNF padded to 9 digits, a dash and the series.
                if (Config.Instancia.EmpresaSelecionada.ConfNFCe.salvarNome == Enums.NomeArquivo.Chave_Acesso)
                    arqXML = Arquivo.copyXML(Config.Instancia.EmpresaSelecionada.ConfNFCe.camXML,
                                                    Config.Instancia.EmpresaSelecionada.ConfNFCe.salvarCaminho,
                                                    NFCe.infNFe.ID.Substring(3, NFCe.infNFe.ID.Length - 3), NFCe.ide.dhEmi);
                else
                    arqXML = Arquivo.copyXML(Config.Instancia.EmpresaSelecionada.ConfNFCe.camXML,
                                                Config.Instancia.EmpresaSelecionada.ConfNFCe.salvarCaminho,
                                                NFCe.ide.nNF.ToString().PadLeft(9, '0') + "-" + NFCe.ide.serie.ToString(), NFCe.ide.dhEmi);

                if (Config.Instancia.EmpresaSelecionada.ConfNFCe.salvarNome == Enums.NomeArquivo.Chave_Acesso)
                    arqDanfe = NFCe.ide.chave + "-danfe";
                else
                    arqDanfe = Utilitario.removeCaracter(NFCe.ide.nNF.ToString()).PadLeft(9, '0') + "-" + NFCe.ide.serie.ToString() + "-danfe";

                // Config.visivel overrides tipo and always shows the report on screen.
                if (!Config.visivel)
                {
                    if (tipo == TipoImpressao.Expot)
                    {
                        // When a DANFE with this name already exists, the export goes to a
                        // "Copia-" file, and CopyDanfe below queues the file just exported.
                        string pdfExportado = CaminhoDanfe + @"\" + arqDanfe;
                        if (File.Exists(pdfExportado))
                            pdfExportado = CaminhoDanfe + @"\Copia-" + arqDanfe;
                        Rel.Export(pdfExportado);

                        // Only the exported path can carry the Copia- prefix; the arqDanfe passed
                        // next to it keeps the plain name.
                        CopiaDanfe.CopyDanfe(pdfExportado, arqDanfe, arqXML, NFCe.dest.email, Utilitario.removeCaracter(NFCe.ide.nNF.ToString().PadLeft(9, '0')),
                                            NFCe.dest.xNome, NFCe.ide.dhEmi.ToString("dd/MM/yyyy"), Utilitario.removeCaracter(Config.Instancia.EmpresaSelecionada.cnpj), NFCe.ide.mod.ToString(),
                                            NFCe.ide.serie.ToString(),false);
                    }
                    else if (tipo == TipoImpressao.Print)
                    {
                        // confirmado stays true for Padrao and Especifica; only the Selecionar
                        // dialog can clear it.
                        bool confirmado = true;
                        //se não tiver nenhum impressora selecionada selecicona a primeira disponivel
                        if (Config.Instancia.EmpresaSelecionada.ConfNFCe.confImp == Enums.Impressora.Padrao)
                        {
                            // A new PrinterSettings reports the system default printer's name.
                            Rel.PrintSettings.Copies = Config.Instancia.EmpresaSelecionada.ConfNFCe.numCopias; //numero de copia pega da config
                                                                                                             //seta a 1 impressora disponivel
                            Rel.PrintSettings.PrinterName = new PrinterSettings().PrinterName;
                        }
                        else if (Config.Instancia.EmpresaSelecionada.ConfNFCe.confImp == Enums.Impressora.Selecionar)
                        {
                            frmImpressao imp = new frmImpressao();
                            // Closing the dialog without confirming prints nothing.
                            confirmado = imp.ShowDialog() == DialogResult.OK;
                            // The dialog's settings are copied even when it was cancelled, but
                            // nothing is printed in that case.
                            Rel.PrintSettings.Copies = imp.FPrinterSettings.Copies;
                            Rel.PrintSettings.Collate = imp.FPrinterSettings.Collate;
                            Rel.PrintSettings.PrintToFile = imp.FPrinterSettings.PrintToFile;
                            Rel.PrintSettings.PrinterName = imp.FPrinterSettings.PrinterName;
                            Rel.PrintSettings.Duplex = imp.FPrinterSettings.Duplex;
                            imp.Dispose();
                        }
                        else if (Config.Instancia.EmpresaSelecionada.ConfNFCe.confImp == Enums.Impressora.Especifica)
                        {
                            // Especifica prints on the configured printer with the configured copy
                            // count, collation on, no print-to-file and no print dialog.
                            Rel.PrintSettings.Copies = Config.Instancia.EmpresaSelecionada.ConfNFCe.numCopias; //numero de copia pega da config
                            Rel.PrintSettings.PrinterName = Config.Instancia.EmpresaSelecionada.ConfNFCe.impressora;
                            Rel.PrintSettings.Copies = Config.Instancia.EmpresaSelecionada.ConfNFCe.numCopias;
                            Rel.PrintSettings.Collate = true;
                            Rel.PrintSettings.PrintToFile = false;
                            Rel.PrintSettings.PrinterName = Config.Instancia.EmpresaSelecionada.ConfNFCe.impressora;
                            Rel.PrintSettings.Duplex = Duplex.Default;
                            Rel.PrintSettings.ShowDialog = false;
                        }
                        Rel.FileName = arqDanfe;
                        if (confirmado)
                            Rel.Print(true);
                    }
                    else
                        Rel.Mostrar();
                }
                else
                    Rel.Mostrar();
            }

            //grava dados nas tabelas de relatorio impresso e rasão sosial
            RAZSOCIAL razao = new RAZSOCIAL();
            // These writes run after the report is closed, whichever tipo was requested, including
            // the on-screen path.
            IMPRESSO impresso = new IMPRESSO();
            razao.cnpj = Utilitario.removeCaracter(NFCe.emit.CNPJ);
            razao.insc = Utilitario.removeCaracter(NFCe.emit.IE);
            razao.end1 = NFCe.emit.xNome;
            // end2 holds the address in three lines, with the CEP shaped as #####-### and the
            // phone, stripped by removeCaracter, shaped as (##)####-####.
            razao.end2 = NFCe.emit.enderEmit.xLgr + ", " + NFCe.emit.enderEmit.nro + " - " + NFCe.emit.enderEmit.xCpl + " - " + NFCe.emit.enderEmit.xBairro + "\n"
                                + Utilitario.FormataString(@"#####-###", NFCe.emit.enderEmit.CEP.ToString()) + " " + NFCe.emit.enderEmit.xMun + " - "
                                + NFCe.emit.enderEmit.UF + "\n" + Utilitario.FormataString("(##)####-####", Utilitario.removeCaracter(NFCe.emit.enderEmit.fone));


            // RAZSOCIAL keeps one row per emitter CNPJ; an existing row is left unchanged, not
            // updated.
            if (!miravia.ExisteDados<RAZSOCIAL>("CNPJ='" + EscapaSql(razao.cnpj) + "'"))
            {
                miravia.Insert(razao);
            }
            impresso.CNPJ = razao.cnpj;
            impresso.ChvNota = NFCe.ide.chave;
            // IMPRESSO rows are matched by CNPJ and the 9-digit number. A reprint of the same
            // number adds no row, so CAMINHO and DATAINC keep the values from the first print.
            impresso.NUMERO = NFCe.ide.nNF.PadLeft(9, '0');
            impresso.CAMINHO = arqXML;
            impresso.DATAINC = DateTime.Now.ToString("yyyy-MM-dd");
            if (!miravia.ExisteDados<IMPRESSO>("CNPJ='" + EscapaSql(impresso.CNPJ) + "' and numero='" + EscapaSql(impresso.NUMERO) + "'"))
            {
                miravia.Insert(impresso);
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays within its quoted SQL literal; null is
        /// returned as null.
        /// </summary>
        private static string EscapaSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Estimates the printed lines of all item descriptions. Each xProd is measured in pixels
        /// and counted against the thresholds 235, 471, 706 and 940. For example, width 500 counts
        /// 3, and width 1000 counts 1000 / 235 + 1 = 5. An empty list gives 0.
        /// </summary>
        private int qtdLinhas(List<ProdutoServico> lista)
        {
            int qtd = 0;
            if (lista.Count < 1)
                return 0;
            Font font = new Font("Arial", 7);
            for (int i = 0; i < lista.Count; i++)
            {
                Size textSize = TextRenderer.MeasureText(lista[i].xProd, font);
                if (textSize.Width < 235) qtd += 1;
                else if (textSize.Width < 471) qtd += 2;
                else if (textSize.Width < 706) qtd += 3;
                else if (textSize.Width < 940) qtd += 4;
                else qtd += textSize.Width / 235 + 1;
            }

            return qtd;
        }

        /// <summary>
        /// Builds the item text, one block per item. Each block is cProd right-aligned in 14
        /// characters, three spaces and xProd, wrapped at about 330 pixels, followed by a line of
        /// quantity, unit, unit price, value and tax. Every emitted line starts with '.'.
        /// </summary>
        private string textoProdutos(List<ProdutoServico> lista)
        {
            Font font = new Font("Arial", 7);
            var dados = "";
            if (lista.Count < 1)
                return "";

            for (int i = 0; i < lista.Count; i++)
            {
                string linha = lista[i].cProd.ToString().PadLeft(14, ' ') + "   " + lista[i].xProd;
                bool primeiraLinha = true;
                // The measured prefix grows one character at a time. Once it passes 330 pixels, it
                // is cut at its last space and emitted, the remainder becomes linha, and x is
                // reset to measure it from its start.
                for (int x = 0; x < linha.Length; x++)
                {
                    string novaLinha = linha.Substring(0, x);
                    var textSize = TextRenderer.MeasureText(novaLinha, font);
                    if (textSize.Width > 330)
                    {
                        // A prefix with no space but a leading one breaks the word at the width.
                        int pos = novaLinha.LastIndexOf(' ');
                        if (pos < 1) pos = novaLinha.Length - 1;
                        // The first wrapped piece is indented four spaces, and later pieces
                        // fourteen.
                        dados += primeiraLinha ? "." + "    " + novaLinha.Substring(0, pos) + "\n" : "." + "              " + novaLinha.Substring(0, pos) + "\n";
                        x = 0;
                        primeiraLinha = false;
                        // The remainder starts at the space itself, so each continuation keeps a
                        // leading space.
                        linha = linha.Substring(pos, linha.Length - pos);
                    }
                }

                // The last piece is indented four spaces if the item never wrapped, and
                // twenty-five otherwise.
                dados += primeiraLinha ? "." + "    " + linha : "." + "                         " + linha;
                // N2 formats by the current culture. The fixed left-padding (7 for quantity, 8 for
                // each value) keeps the columns aligned under a constant indent.
                dados += "\n.                                        " + lista[i].qCom.ToString("N2").PadLeft(7, ' ') + "    " + lista[i].uCom + "  " +
lista[i].vUnCom.ToString("N2").PadLeft(8, ' ') + "  " + lista[i].vProd.ToString("N2").PadLeft(8, ' ') + "  " +
lista[i].vTotTrib.ToString("N2").PadLeft(8, ' ') + " \n";
            }
            return dados;
        }
    }
}
