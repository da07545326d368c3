/*
 * Builds and outputs the printed report for an NF-e/NFC-e number-range cancellation (Inut) from an
 * Inutilizacao object, using a report template stored next to the executable. It fills the
 * template's parameters from the object, the company's address row in the local SQLite base and
 * the selected company's settings. It copies the event XML into the save folder, then, depending
 * on configuration and TipoImpressao, opens the designer, exports, prints or shows the report.
 */
using VelteTec.Sqlite;
using EFRel;
using System;
using System.Drawing.Printing;
using System.IO;
using DaldaLia.Configs;
using DaldaLia.Configs.Enums;
using DaldaLia.Model;
using Util;

namespace DaldaLia.MontaDanfe
{
    public class ImprimeInutilizacao
    {
        public static void GeraRelInut(Inutilizacao xml, TipoImpressao tipo)
        {
            VelteTec.Sqlite.MiraVia base_local = new VelteTec.Sqlite.MiraVia(Config.Instancia.BaseDados);
            string prefix = "";
            Relatorio relatorio = new Relatorio();
            // The template sits in the Rep folder beside the executable; if it does not exist the
            // method does nothing at all, not even the XML copy.
            string relatorioPath = Utilitario.caminhoEXE() + "\\Rep\\DanfeRNDE-Inut.frx";

            if (File.Exists(relatorioPath))
            {
                relatorio.Load(@relatorioPath);
                prefix = "Inut_";
                // The CNPJ goes through removeCaracter and any single quote is doubled so it can
                // sit inside the quoted filter literal; a null result becomes an empty string. The
                // row's end1 is what the report shows as razsocial.
                RAZSOCIAL emp = base_local.ReturnUniq<RAZSOCIAL>("cnpj=='" + (Utilitario.removeCaracter(xml.CNPJ) ?? "").Replace("'", "''") + "'", true);

                relatorio.DefinirParametros("CNPJ", Utilitario.FormataString("##.###.###/####-##", xml.CNPJ));
                relatorio.DefinirParametros("razsocial", emp.end1);
                relatorio.DefinirParametros("cStat", xml.cStat);
                relatorio.DefinirParametros("dhRegEvento", xml.dhRegEvento);
                relatorio.DefinirParametros("nProt_", xml.nProt_);
                relatorio.DefinirParametros("modelo", xml.modelo);
                relatorio.DefinirParametros("ano", xml.Ano);
                relatorio.DefinirParametros("serie", xml.serie);
                // Only "1" maps to "1-Normal"; any other value, including null, is shown as
                // "2-Homologação".
                relatorio.DefinirParametros("tpAmb", xml.tpAmb == "1" ? "1-Normal" : "2-Homologação");
                relatorio.DefinirParametros("tpAmb_", xml.tpAmb_);
                relatorio.DefinirParametros("verAplic", xml.verAplic);
                relatorio.DefinirParametros("xMotivo", xml.xMotivo);
                // The range is shown as text, e.g. nNFIni "10" and nNFFin "15" give "10 a 15".
                relatorio.DefinirParametros("numNFe", xml.nNFIni + " a " + xml.nNFFin);
                relatorio.DefinirParametros("tipo", xml.modelo == "65" ? "NFCe" : "NFe");
                relatorio.DefinirParametros("IE", xml.IE);
                relatorio.DefinirParametros("xJust", xml.xJust);
                relatorio.DefinirParametros("camLogo", xml.camLogo);
                relatorio.DefinirParametros("LogoPrincipal", xml.LogoPrincipal);
                relatorio.DefinirParametros("logoSegundario", xml.logoSegundario);
                relatorio.DefinirParametros("Autorizado", Config.Instancia.EmpresaSelecionada.autorizado ? "" : "Cópia não autorizada");

                // The date comes from dhEvento, or from dhRegEvento when dhEvento is null, and
                // DateTime.Parse throws if that text is not a date. With serie "1", "Inut_" and 10
                // to 15 the name is "Inut_10-151-procEventoNFe".
                if (Config.Instancia.EmpresaSelecionada.ConfNfe.salvarNome == Configs.Enums.NomeArquivo.Chave_Acesso)
                    Configs.Arquivo.copyXML(Config.Instancia.EmpresaSelecionada.ConfNfe.camXML, Config.Instancia.EmpresaSelecionada.ConfNfe.salvarCaminho, prefix + xml.chNFe + "-procEventoNFe", DateTime.Parse(xml.dhEvento  ?? xml.dhRegEvento));
                else
                    Configs.Arquivo.copyXML(Config.Instancia.EmpresaSelecionada.ConfNfe.camXML, Config.Instancia.EmpresaSelecionada.ConfNfe.salvarCaminho, prefix + xml.nNFIni + "-" + xml.nNFFin + xml.serie + "-procEventoNFe", DateTime.Parse(xml.dhEvento  ?? xml.dhRegEvento));

                // The PDF folder is derived from camDanfe, the save-path mode as an int and the
                // same event date used for the XML copy.
                string caminhoPDF = Configs.Diretorio.CaminhoDANFE(Config.Instancia.EmpresaSelecionada.ConfNfe.camDanfe, (int)Config.Instancia.EmpresaSelecionada.ConfNfe.salvarCaminho, DateTime.Parse(xml.dhEvento  ?? xml.dhRegEvento));
                string nome = "";

                // The report name repeats the XML naming rule, so the exported or printed file
                // matches the copied XML.
                if (Config.Instancia.EmpresaSelecionada.ConfNfe.salvarNome == Configs.Enums.NomeArquivo.Chave_Acesso)
                {
                    nome = prefix + xml.chNFe + "-procEventoNFe";
                }
                else
                {
                    nome = prefix + xml.nNFIni + "-" + xml.nNFFin + xml.serie + "-procEventoNFe";
                }

                if (Config.EditarRelat)
                {
                    relatorio.Editar();
                }

                // When Config.visivel is set, the report is only shown, whatever tipo asks for.
                // Any tipo other than Expot or Print is also just shown.
                if (!Config.visivel)
                {
                    if (tipo == TipoImpressao.Expot)
                        relatorio.Export(caminhoPDF + "\\" + nome);

                    else if (tipo == TipoImpressao.Print)
                    {
                        // Stays true for the Padrao and Especifica modes; only the Selecionar
                        // dialog can cancel the print.
                        bool confirmado = true;
                        relatorio.FileName = nome;
                        if (Config.Instancia.EmpresaSelecionada.ConfNfe.confImp == Impressora.Padrao)
                        {
                            relatorio.PrintSettings.Copies = Config.Instancia.EmpresaSelecionada.ConfNfe.numCopias;
                            // A new PrinterSettings carries the system default printer's name.
                            relatorio.PrintSettings.PrinterName = new PrinterSettings().PrinterName;
                        }
                        else if (Config.Instancia.EmpresaSelecionada.ConfNfe.confImp == Impressora.Selecionar)
                        {
                            // Print options are taken from the confirmed dialog; closing it
                            // without confirming prints nothing.
                            frmImpressao frmImp = new frmImpressao();
                            confirmado = frmImp.ShowDialog() == System.Windows.Forms.DialogResult.OK;
                            relatorio.PrintSettings.Copies = frmImp.FPrinterSettings.Copies;
                            relatorio.PrintSettings.Collate = frmImp.FPrinterSettings.Collate;
                            relatorio.PrintSettings.PrintToFile = frmImp.FPrinterSettings.PrintToFile;
                            relatorio.PrintSettings.PrinterName = frmImp.FPrinterSettings.PrinterName;
                            relatorio.PrintSettings.Duplex = frmImp.FPrinterSettings.Duplex;
                            // Disposed only after its settings have been copied into the report.
                            frmImp.Dispose();

                        }
                        else if (Config.Instancia.EmpresaSelecionada.ConfNfe.confImp == Impressora.Especifica)
                        {
                            relatorio.PrintSettings.Copies = Config.Instancia.EmpresaSelecionada.ConfNfe.numCopias;

                            // Uses the configured printer with collation on, no print dialog and
                            // the printer's default duplex.
                            relatorio.PrintSettings.PrinterName = Config.Instancia.EmpresaSelecionada.ConfNfe.impressora;
                            relatorio.PrintSettings.Copies = Config.Instancia.EmpresaSelecionada.ConfNfe.numCopias;
                            relatorio.PrintSettings.Collate = true;
                            relatorio.PrintSettings.PrintToFile = false;
                            relatorio.PrintSettings.PrinterName = Config.Instancia.EmpresaSelecionada.ConfNfe.impressora;
                            relatorio.PrintSettings.ShowDialog = false;
                            relatorio.PrintSettings.Duplex = Duplex.Default;
                        }

                        relatorio.FileName = nome;
                        if (confirmado)
                            relatorio.Print(true);
                    }
                    else
                        relatorio.Mostrar();
                }
                else
                    relatorio.Mostrar();

            }
        }
    }
}
