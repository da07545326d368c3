/*
 * Prints or exports Brazilian fiscal documents and records what was printed. ValidarGera looks at
 * the document type and hands regular notes to GeraRelDanfe, consumer notes to ImprimiNFC_e,
 * cancellation and correction events to GeraRelCCe, and number voids to the void printer. Each
 * report path loads an .frx template, fills named parameters, copies the XML into the configured
 * storage folder, and then exports, prints or previews depending on Config.visivel and the
 * TipoImpressao. GeraRelDanfe writes IMPRESSO rows holding the stored XML path, and GeraRelCCe
 * later reads them to find the recipient. GeraRelCCe writes CANCELADA rows, which
 * BuscaNotaCancelada checks so that a reprinted DANFE shows the cancellation notice.
 */
using EFRel;
using MiraVia;
using System;
using System.Drawing;
using System.Windows.Forms;
using Util;
using Log;
using DaldaLia.Model;
using Ninject;
using DaldaLia.Configs;
using System.IO;
using System.ServiceProcess;
using MiraVia.Sqlite;
using DaldaLia.Configs.Enums;
using VelteTec.Sqlite;

namespace DaldaLia
{
    class GeraDanfe
    {

        /// <summary>
        /// Chooses the printer by xml.Tipo. Only NFe, NFCe, CCe and INU are handled; any other
        /// value prints nothing and raises no error.
        /// </summary>
        public static void ValidarGera(NFE_ xml, TipoImpressao tipo)
        {
            if (xml.Tipo == NFTipo.NFe)
                GeraRelDanfe(xml, tipo);
            else if (xml.Tipo == NFTipo.NFCe)
            {
                // ImprimiNFC_e does all of the consumer-note printing, so none of the template,
                // file naming or database steps in this class run for NFCe.
                ImprimiNFC_e nfce = new ImprimiNFC_e();
                nfce.imprime(xml, tipo);
            }
            else if (xml.Tipo == NFTipo.CCe)
                GeraRelCCe(xml.cce, tipo);
            else if (xml.Tipo == NFTipo.INU)
                MontaDanfe.ImprimeInutilizacao.GeraRelInut(xml.inutilizacao, tipo);
        }

        /// <summary>
        /// Prints a cancellation or correction-letter event. The recipient does not come from the
        /// event itself: it is read from the original note's XML, found through the IMPRESSO row
        /// that GeraRelDanfe stored for the same access key.
        /// </summary>
        private static void GeraRelCCe(CCe xml, TipoImpressao tipo)
        {
            // With no access key there is nothing to look up or name files by, so the event is
            // neither printed nor stored.
            if (xml.chNFe == null)
                return;

            // This label stays as the report caption when no recipient document is found.
            string documento = "CNPJ/CPF";
            VelteTec.Sqlite.MiraVia miraVia = new VelteTec.Sqlite.MiraVia(Config.Instancia.BaseDados);
            Dest destinatario = null;

            // The key is passed through removeCaracter and Escapar before it is placed inside the
            // quoted ChvNota equality filter.
            IMPRESSO impresso = miraVia.ReturnUniq<IMPRESSO>("ChvNota==" + "'" + Escapar(Util.Utilitario.removeCaracter(xml.chNFe)) + "'", true);

            // The recipient is filled only when the row exists and the XML file at CAMINHO is
            // still on disk. If the file was moved or deleted, every recipient parameter below
            // prints empty.
            if (impresso != null && System.IO.File.Exists(impresso.CAMINHO))
            {
                ReadXML xmlCCe = new ReadXML();
                xmlCCe.ReadFromXml(impresso.CAMINHO);

                // A missing nfe or dest section leaves destinatario null, which the parameter
                // lines below treat as "no recipient".
                if (xmlCCe != null && xmlCCe.nfe != null && xmlCCe.nfe.dest != null)
                    destinatario = xmlCCe.nfe.dest;
            }


            // tpEvento becomes the file-name prefix for both the copied XML and the PDF. xJust is
            // tested first, so an event carrying both fields uses the cancellation template. With
            // neither field, no template is loaded and the prefix stays empty.
            string tipoEvento = "";
            EFRel.Relatorio arrel = new EFRel.Relatorio();
            if (xml.xJust != null)
            {
                arrel.Load(Utilitario.caminhoEXE() + @"\Rep\DanfeRNDE-Cancel.frx");
                tipoEvento = "Canc_";
            }
            else if (xml.xCorrecao != null)
            {
                arrel.Load(Utilitario.caminhoEXE() + @"\Rep\DanfeRNDE-CCe.frx");
                tipoEvento = "CCE_";
            }

            string documentoDest = "";

            // CNPJ wins over CPF, and either counts only with at least 8 characters. Example: CNPJ
            // "" and CPF "12345678901" give DocDest "12345678901" and TipoDocDest "CPF". With
            // neither, DocDest is empty and the caption stays "CNPJ/CPF".
            if (destinatario != null)
            {
                if (destinatario.CNPJ != null && destinatario.CNPJ.Length >= 8)
                {
                    documentoDest = destinatario.CNPJ;
                    documento = "CNPJ";
                }
                else if (destinatario.CPF != null && destinatario.CPF.Length >= 8)
                {
                    documentoDest = destinatario.CPF;
                    documento = "CPF";
                }
            }

            arrel.DefinirParametros("chNFe", xml.chNFe);
            arrel.DefinirParametros("chNFe_", xml.chNFe_);
            arrel.DefinirParametros("CNPJ", xml.CNPJ);
            arrel.DefinirParametros("CNPJDest", xml.CNPJDest);
            arrel.DefinirParametros("cOrgao", xml.cOrgao);
            arrel.DefinirParametros("cOrgao_", xml.cOrgao_);
            arrel.DefinirParametros("cStat", xml.cStat);
            arrel.DefinirParametros("descEvento", xml.descEvento);
            arrel.DefinirParametros("dhEvento", xml.dhEvento);
            arrel.DefinirParametros("dhRegEvento", xml.dhRegEvento);
            arrel.DefinirParametros("emailDest", xml.emailDest);
            // A null nProt falls back to nProt_. nProt_ is also sent on its own below.
            arrel.DefinirParametros("nProt", xml.nProt != null ? xml.nProt : xml.nProt_);
            arrel.DefinirParametros("nProt_", xml.nProt_);

            // Each recipient field falls back to an empty string when no recipient was found. When
            // a recipient exists, its enderDest is read without a null check.
            arrel.DefinirParametros("IEDest", destinatario != null ? destinatario.IE : "");
            arrel.DefinirParametros("xNomeDest", destinatario != null ? destinatario.xNome : "");
            arrel.DefinirParametros("DocDest", documentoDest);
            arrel.DefinirParametros("TipoDocDest", documento);
            arrel.DefinirParametros("xBairroDest", destinatario != null ? destinatario.enderDest.xBairro : "");
            arrel.DefinirParametros("xMunDest", destinatario != null ? destinatario.enderDest.xMun : "");
            arrel.DefinirParametros("CepDest", destinatario != null ? destinatario.enderDest.CEP : "");
            arrel.DefinirParametros("xLgrDest", destinatario != null ? destinatario.enderDest.xLgr : "");
            arrel.DefinirParametros("nroDest", destinatario != null ? destinatario.enderDest.nro : "");
            arrel.DefinirParametros("foneDest", destinatario != null ? destinatario.enderDest.fone : "");
            arrel.DefinirParametros("UFrDest", destinatario != null ? destinatario.enderDest.UF : "");

            arrel.DefinirParametros("nSeqEvento", xml.nSeqEvento);
            arrel.DefinirParametros("nSeqEvento_", xml.nSeqEvento_);
            // Only the exact string "1" shows as normal environment; any other value, null
            // included, is labelled as homologation.
            arrel.DefinirParametros("tpAmb", xml.tpAmb == "1" ?  "1-Normal" : "2-Homologação");
            arrel.DefinirParametros("tpAmb_", xml.tpAmb_);
            arrel.DefinirParametros("tpEvento", xml.tpEvento);
            arrel.DefinirParametros("tpEvento_", xml.tpEvento_);
            arrel.DefinirParametros("verAplic", xml.verAplic);
            arrel.DefinirParametros("verEvento", xml.verEvento);

            arrel.DefinirParametros("xCondUso", xml.xCondUso);
            arrel.DefinirParametros("xCorrecao", xml.xCorrecao);
            arrel.DefinirParametros("xMotivo", xml.xMotivo);
            // The note number is shown with the nine-digit grouping mask.
            arrel.DefinirParametros("numNFe", Util.Utilitario.FormataString("###.###.###", xml.numNFe));
            // In the 44-digit NF-e access key, positions 20–21 hold the model and 22–24 the
            // series, after the state, year-month and issuer CNPJ. A key shorter than 25
            // characters throws here.
            string modelo = xml.chNFe.Substring(20, 2);
            string serie = xml.chNFe.Substring(22, 3);
            arrel.DefinirParametros("serie", serie);
            arrel.DefinirParametros("modelo", modelo);
            arrel.DefinirParametros("IE", xml.IE);
            arrel.DefinirParametros("xJust", xml.xJust);
            arrel.DefinirParametros("camLogo", xml.camLogo);
            arrel.DefinirParametros("LogoPrincipal", xml.LogoPrincipal);
            arrel.DefinirParametros("logoSegundario", xml.logoSegundario);
            // The watermark text appears only when the selected company is not authorized;
            // otherwise it is empty.
            arrel.DefinirParametros("Autorizado", Config.Instancia.EmpresaSelecionada.autorizado ? "" : "Cópia não autorizada");

            // The event XML is copied under either its access key or its number plus series, into
            // a folder chosen from salvarCaminho and the event date. DateTime.Parse throws if
            // dhEvento cannot be parsed. The returned path is not used here.
            if(Config.Instancia.EmpresaSelecionada.ConfNfe.salvarNome == NomeArquivo.Chave_Acesso)
                Arquivo.copyXML(Config.Instancia.EmpresaSelecionada.ConfNfe.camXML, Config.Instancia.EmpresaSelecionada.ConfNfe.salvarCaminho, tipoEvento + xml.chNFe + "-procEventoNFe", DateTime.Parse(xml.dhEvento));
            else
                Arquivo.copyXML(Config.Instancia.EmpresaSelecionada.ConfNfe.camXML, Config.Instancia.EmpresaSelecionada.ConfNfe.salvarCaminho, tipoEvento + xml.numNFe + xml.serie  +"-procEventoNFe", DateTime.Parse(xml.dhEvento));

            // The PDF folder comes from camDanfe, the same salvarCaminho mode and the event date,
            // so the XML and PDF are filed by the same date.
            var camPDF = Diretorio.CaminhoDANFE(Config.Instancia.EmpresaSelecionada.ConfNfe.camDanfe, (int)Config.Instancia.EmpresaSelecionada.ConfNfe.salvarCaminho, DateTime.Parse(xml.dhEvento));

            var nomeXml = "";

            // nomeXml repeats the base name given to the copied XML, so the exported PDF and the
            // XML share a name.
            if(Config.Instancia.EmpresaSelecionada.ConfNfe.salvarNome == NomeArquivo.Chave_Acesso)
                nomeXml = tipoEvento + xml.chNFe + "-procEventoNFe";
            else
                nomeXml = tipoEvento + xml.numNFe + xml.serie + "-procEventoNFe";
            
            // When report editing is switched on, the designer opens before any output so the
            // template can be adjusted first.
            if (Config.EditarRelat)
                arrel.Editar();

            // When Config.visivel is true, the report is always previewed on screen, whatever tipo
            // asks for. Otherwise Expot exports, Print prints, and any other value previews.
            if (!Config.visivel)
            {
                if (tipo == TipoImpressao.Expot)
                    arrel.Export(camPDF + @"\" + nomeXml);
                else if (tipo == TipoImpressao.Print)
                {
                    // Only the Selecionar dialog can set confirmado to false. If confImp matches
                    // none of the three modes, the report prints with the template's own settings.
                    bool confirmado = true;
                    arrel.FileName = nomeXml;
                    if (Config.Instancia.EmpresaSelecionada.ConfNfe.confImp == Impressora.Padrao)
                    {
                        arrel.PrintSettings.Copies = Config.Instancia.EmpresaSelecionada.ConfNfe.numCopias;
                        // A freshly built PrinterSettings reports the system default printer, so
                        // Padrao prints there with the configured copy count.
                        arrel.PrintSettings.PrinterName = new System.Drawing.Printing.PrinterSettings().PrinterName;
                    }
                    else if (Config.Instancia.EmpresaSelecionada.ConfNfe.confImp == Impressora.Selecionar)
                    {
                        // The dialog's settings are copied even when it was cancelled; confirmado
                        // alone stops the print. The dialog is disposed only after its settings
                        // have been read.
                        frmImpressao printer = new frmImpressao();
                        confirmado = printer.ShowDialog() == DialogResult.OK;
                        arrel.PrintSettings.Copies = printer.FPrinterSettings.Copies;
                        arrel.PrintSettings.Collate = printer.FPrinterSettings.Collate;
                        arrel.PrintSettings.PrintToFile = printer.FPrinterSettings.PrintToFile;
                        arrel.PrintSettings.PrinterName = printer.FPrinterSettings.PrinterName;
                        arrel.PrintSettings.Duplex = printer.FPrinterSettings.Duplex;
                        printer.Dispose();
                    }
                    else if (Config.Instancia.EmpresaSelecionada.ConfNfe.confImp == Impressora.Especifica)
                    {
                        arrel.PrintSettings.Copies = Config.Instancia.EmpresaSelecionada.ConfNfe.numCopias;
                        arrel.PrintSettings.PrinterName = Config.Instancia.EmpresaSelecionada.ConfNfe.impressora;
                        arrel.PrintSettings.Copies = Config.Instancia.EmpresaSelecionada.ConfNfe.numCopias;
                        arrel.PrintSettings.Collate = true;
                        arrel.PrintSettings.PrintToFile = false;
                        arrel.PrintSettings.PrinterName = Config.Instancia.EmpresaSelecionada.ConfNfe.impressora;
                        arrel.PrintSettings.ShowDialog = false;
                        arrel.PrintSettings.Duplex = System.Drawing.Printing.Duplex.Default;
                    }
                    arrel.FileName = nomeXml;
                    if (confirmado)
                        arrel.Print(true);
                }
                else
                    arrel.Mostrar();

            }
            else
                arrel.Mostrar();
            // The report is released before the database write below, so the cancellation record
            // is stored whichever output path ran.
            arrel.Dispose();

            // Grava notas canceladas
            if (xml.xJust != null)
            {
                // Only cancellation events are recorded; correction letters leave no row.
                // int.Parse throws on a null or non-numeric cStat. NUMNFE is zero-padded to nine
                // digits, e.g. "123" becomes "000000123", the same form GeraRelDanfe uses for
                // IMPRESSO.NUMERO.
                CANCELADA notaCancelada = new CANCELADA();
                notaCancelada.Cnpj = Util.Utilitario.removeCaracter(xml.CNPJ);
                notaCancelada.cStat = int.Parse(xml.cStat);
                notaCancelada.descEvento = xml.descEvento;
                notaCancelada.chNfe = xml.chNFe;
                notaCancelada.dhRegEvento = xml.dhRegEvento;
                notaCancelada.NUMNFE = xml.numNFe.PadLeft(9,'0');

                // A cancellation is stored only once per CNPJ and access key, so printing the same
                // cancellation event again adds no duplicate row. A failed insert is logged with
                // its message.
                if (!miraVia.ExisteDados<CANCELADA>("CNPJ='" + Escapar(notaCancelada.Cnpj) + "' and chNfe='" + Escapar(notaCancelada.chNfe) + "'"))
                {
                    if (miraVia.Insert(notaCancelada) < 1)
                        Config.Log.Add(miraVia.MsgRetorno, "ERRO", TipoLog.Erro, false);
                }
            }
        }

        /// <summary>
        /// Builds and outputs the DANFE for an authorized note. It then records the emitter in
        /// RAZSOCIAL and the printed note in IMPRESSO, whose CAMINHO later lets GeraRelCCe find
        /// this note's recipient.
        /// </summary>
        private static void GeraRelDanfe(NFE_ xml, TipoImpressao tipo)
        {
            // infoComplement starts with a line break, so the export line is placed under the
            // note's own infCpl text. With no export data, only that line break is appended.
            string infoComplement = "\n ";
            if (xml.exporta != null && !String.IsNullOrEmpty(xml.exporta.UFSaidaPais))
                infoComplement += @"EMBARQUE/SAÍDA PAÍS: " + xml.exporta.UFSaidaPais + @"/" + xml.exporta.xLocExporta;

            // The number is padded to nine characters to fit the nine-place mask and then trimmed.
            // If the result starts with a dot left over from empty leading groups, that one dot is
            // removed.
            var nDocumento = Utilitario.FormataString("###.###.###", xml.ide.nNF.PadLeft(9, ' ')).Trim();
            if (nDocumento.Substring(0, 1).Equals("."))
                nDocumento = nDocumento.Substring(1);

            // The data controller comes from the Ninject kernel and is pointed at the configured
            // database. It is used only at the end, for the RAZSOCIAL and IMPRESSO writes.
            DataController YYD_ = NinjectLoc.Kernel.Get<DataController>();
            YYD_.setStringConexao(Config.Instancia.BaseDados);

            string Chave = xml.ide.chave;

            Relatorio arrel = new Relatorio();

            // A tpImp of 1 loads the RepD-R template; any other value loads RepD-P.
            arrel.Load(
                (xml.ide.tpImp == 1) ?
                Utilitario.caminhoEXE() + @"\Rep\RepD-R.frx" :
                Utilitario.caminhoEXE() + @"\Rep\RepD-P.frx");

            // The product list is registered as the "Produtos" data source, so the template prints
            // one row per item.
            arrel.RegistrarDados(xml.prod, "Produtos");
            arrel.DefinirParametros("CRT", xml.emit.CRT.ToString());

            #region Cabeçalho

            // Cabeçalho
            arrel.DefinirParametros("Chave", Chave);
            arrel.DefinirParametros("finNFe", xml.ide.finNFe);
            arrel.DefinirParametros("cDV", xml.ide.cDV);
            arrel.DefinirParametros("cMunFG", xml.ide.cMunFG);
            arrel.DefinirParametros("nNF", nDocumento);
            arrel.DefinirParametros("cUF", xml.ide.cUF);
            arrel.DefinirParametros("tpNF", xml.ide.tpNF);
            arrel.DefinirParametros("idDest", xml.ide.idDest);
            arrel.DefinirParametros("indFinal", xml.ide.indFinal);
            arrel.DefinirParametros("indPag", xml.ide.indPag);
            arrel.DefinirParametros("serie", xml.ide.serie);
            arrel.DefinirParametros("NatOP", xml.ide.natOp);
            // Dates before 01/01/2010, such as an unset DateTime, print as blank instead of a
            // meaningless date. The cutoff string is parsed with the current culture.
            arrel.DefinirParametros("dhEmi", xml.ide.dhEmi < DateTime.Parse("01/01/2010") ? "" : xml.ide.dhEmi.ToString("dd/MM/yyyy"));
            // A midnight time is treated as "no exit time" and printed blank. A real exit at
            // exactly 00:00:00 is therefore blank too.
            arrel.DefinirParametros("hSaiEnt", xml.ide.dhSaiEnt.ToString("HH:mm:ss").Equals("00:00:00") ? "" : xml.ide.dhSaiEnt.ToString("HH:mm:ss")); //2018-08-03T11:29:38
            arrel.DefinirParametros("dSaiEnt", xml.ide.dhSaiEnt < DateTime.Parse("01/01/2010") ? "" : xml.ide.dhSaiEnt.ToString("dd/MM/yyyy"));
            arrel.DefinirParametros("IE", xml.emit.IE);
            // A CNPJ shorter than 14 characters means the party is a person, so the CPF is shown
            // instead. The recipient line below uses the same rule.
            arrel.DefinirParametros("CNPJEmit", xml.emit.CNPJ.Length < 14 ? xml.emit.CPF : xml.emit.CNPJ);
            arrel.DefinirParametros("CNPJDest", xml.dest.CNPJ.Length < 14 ? xml.dest.CPF : xml.dest.CNPJ);
            arrel.DefinirParametros("RazEmitente", xml.emit.xNome);
            // The configured logo is used only when the selected company's CNPJ matches the
            // issuer's, comparing both after removeCaracter. Notes from other issuers print
            // without a logo.
            arrel.DefinirParametros("logo",
                Utilitario.removeCaracter(Config.Instancia.EmpresaSelecionada.cnpj) == Utilitario.removeCaracter(xml.emit.CNPJ) ? Config.Instancia.EmpresaSelecionada.ConfNfe.camLogo : "");
            arrel.DefinirParametros("logoNome1", xml.emit.xNome + "\n" + xml.emit.xFant);
            // The address complement is included only when it has at least three characters. For
            // example, "A" is dropped and "SALA 2" is printed.
            arrel.DefinirParametros("logoNome2", (
                xml.emit.enderEmit.xLgr + ", " + xml.emit.enderEmit.nro +
                ((xml.emit.enderEmit.xCpl.Length < 3) ? "" : " - " + xml.emit.enderEmit.xCpl) + " - " +
                xml.emit.enderEmit.xBairro + "\n" + xml.emit.enderEmit.CEP + " " + xml.emit.enderEmit.xMun + " - "
                + xml.emit.enderEmit.UF + "\n" + xml.emit.enderEmit.fone));
            arrel.DefinirParametros("razSicDest", xml.dest.xNome);
            arrel.DefinirParametros("enderDest", xml.dest.enderDest.xLgr + ", " + xml.dest.enderDest.nro +
                ((xml.dest.enderDest.xCpl.Length < 3) ? "" : " - " + xml.dest.enderDest.xCpl));
            arrel.DefinirParametros("BairroDest", xml.dest.enderDest.xBairro);
            arrel.DefinirParametros("cidadeDest", xml.dest.enderDest.xMun);
            arrel.DefinirParametros("UFDest", xml.dest.enderDest.UF);
            arrel.DefinirParametros("fonDest", xml.dest.enderDest.fone);
            arrel.DefinirParametros("cepDest", xml.dest.enderDest.CEP);
            arrel.DefinirParametros("IEDest", xml.dest.IE);
            #endregion


            //Função de totais.            
            arrel.DefinirParametros("vBC", xml.Total.ICMSTot.vBC);
            arrel.DefinirParametros("vICMS", xml.Total.ICMSTot.vICMS);
            arrel.DefinirParametros("vBCST", xml.Total.ICMSTot.vBCST);
            arrel.DefinirParametros("vST", xml.Total.ICMSTot.vST);
            arrel.DefinirParametros("vProd", xml.Total.ICMSTot.vProd);
            arrel.DefinirParametros("vFrete", xml.Total.ICMSTot.vFrete);
            arrel.DefinirParametros("vSeg", xml.Total.ICMSTot.vSeg);
            arrel.DefinirParametros("vDesc", xml.Total.ICMSTot.vDesc);
            arrel.DefinirParametros("vOutro", xml.Total.ICMSTot.vOutro);
            arrel.DefinirParametros("vIPI", xml.Total.ICMSTot.vIPI);
            arrel.DefinirParametros("vIPIDevol", xml.Total.ICMSTot.vIPIDevol);
            arrel.DefinirParametros("vNF", xml.Total.ICMSTot.vNF);
            arrel.DefinirParametros("vTotTrib", xml.Total.ICMSTot.vTotTrib);
            //Fim Função de totais

            //Função Transportadora
            arrel.DefinirParametros("modFrete", xml.Transp.modFrete.ToString());
            arrel.DefinirParametros("nomeTransp", xml.Transp.Transporta.xNome);
            arrel.DefinirParametros("CNPJTransp", xml.Transp.Transporta.CNPJ);
            arrel.DefinirParametros("IETransp", xml.Transp.Transporta.IE);
            arrel.DefinirParametros("endTransp", xml.Transp.Transporta.xEnder);
            arrel.DefinirParametros("munTransp", xml.Transp.Transporta.xMun);
            arrel.DefinirParametros("UfTransp", xml.Transp.Transporta.UF);
            // Only the first volume entry is printed. With no volumes, these parameters are never
            // set and keep the template's defaults.
            if (xml.Transp.Vol.Count > 0)
            {
                arrel.DefinirParametros("qVolum", xml.Transp.Vol[0].qVol);
                arrel.DefinirParametros("especie", xml.Transp.Vol[0].esp);
                arrel.DefinirParametros("nVolum", xml.Transp.Vol[0].nVol);
                arrel.DefinirParametros("marca", xml.Transp.Vol[0].marca);
                arrel.DefinirParametros("PesoL", xml.Transp.Vol[0].pesoL);
                arrel.DefinirParametros("PesoB", xml.Transp.Vol[0].pesoB);
            }
            //Fim Função Transportadora

            //Função adicionais
            arrel.DefinirParametros("numPedido", xml.compra.xPed);
            arrel.DefinirParametros("infCpl", xml.infAdic.infCpl + infoComplement);

            // Retorno da SEFAZ
            arrel.DefinirParametros("chNFeEnvio", xml.protNFe.chNFe);
            arrel.DefinirParametros("cStatEnvio", xml.protNFe.cStat);
            arrel.DefinirParametros("dhRecbtoEnvio", xml.protNFe.dhRecbto);
            arrel.DefinirParametros("digValEnvio", xml.protNFe.digVal);
            arrel.DefinirParametros("nProtEnvio", xml.protNFe.nProt);
            arrel.DefinirParametros("tpAmbEnvio", xml.protNFe.tpAmb.ToString());
            arrel.DefinirParametros("verAplicEnvio", xml.protNFe.verAplic);
            arrel.DefinirParametros("xMotivoEnvio", xml.protNFe.xMotivo);

            // Duplicata
            string documento = xml.cobr.MontaDuplicata(xml.cobr, xml.cobr.Dup, xml.ide.serie, xml.ide.nNF);
            arrel.DefinirParametros("Duplicata", (documento.Length < 1) ? null : documento);

            // Danfe
            arrel.DefinirParametros("WidthCodigo", widthCodigo(xml));
            arrel.DefinirParametros("IprimeCodBarras", Config.Instancia.EmpresaSelecionada.ConfNfe.impCodBarra);
            arrel.DefinirParametros("SeparaCST", Config.Instancia.EmpresaSelecionada.ConfNfe.separaCSTbarra);
            // Installments print only when the company enables them and the installment text is
            // longer than five characters.
            arrel.DefinirParametros("ImprimirParcelas", Config.Instancia.EmpresaSelecionada.ImprimirParcelas && documento.Length > 5 ? true : false);

            // The watermark builds up line by line. A non-production environment or a missing
            // protocol gives "Sem valor fiscal"; a cancellation, from the flag or a CANCELADA row,
            // adds a line; an unauthorized copy adds another. Example: tpAmb 2 and cancelled gives
            // "Sem valor fiscal\nDocumento cancelado". If the note is only cancelled, the text
            // starts with a line break.
            string cancelado = "";
            if (xml.ide.tpAmb != 1 || xml.protNFe.nProt == null)
                cancelado = "Sem valor fiscal";
            if (Config.Cancelada || BuscaNotaCancelada(xml.ide.chave))
                cancelado += "\nDocumento cancelado";
            if (!Config.Instancia.EmpresaSelecionada.autorizado)
                cancelado += "\nCópia não autorizada";

            arrel.DefinirParametros("Autorizado", cancelado);

            // A file named "editar" in the current working directory also opens the designer, as
            // well as the configuration flag.
            if (Config.EditarRelat || File.Exists("editar")) // mustra a arrel para configurar antes de exportar
                arrel.Editar();

            // The PDF folder is chosen from the emission date, not the event date used by
            // GeraRelCCe.
            var camPDF = Diretorio.CaminhoDANFE(Config.Instancia.EmpresaSelecionada.ConfNfe.camDanfe, (int)Config.Instancia.EmpresaSelecionada.ConfNfe.salvarCaminho, xml.ide.dhEmi);
            var copyXml = "";
            var nomeXml = "";
            // copyXml holds the path of the copied XML and is later stored in IMPRESSO.CAMINHO.
            // The access-key branch drops the first three characters of infNFe.ID, the "NFe"
            // prefix in front of the 44-digit key.
            if(Config.Instancia.EmpresaSelecionada.ConfNfe.salvarNome == NomeArquivo.Chave_Acesso)
                copyXml = Arquivo.copyXML(Config.Instancia.EmpresaSelecionada.ConfNfe.camXML, Config.Instancia.EmpresaSelecionada.ConfNfe.salvarCaminho, xml.infNFe.ID.Substring(3, xml.infNFe.ID.Length - 3), xml.ide.dhEmi);
            else
                copyXml = Arquivo.copyXML(Config.Instancia.EmpresaSelecionada.ConfNfe.camXML, Config.Instancia.EmpresaSelecionada.ConfNfe.salvarCaminho, xml.ide.nNF.ToString().PadLeft(9,'0') + "-"+ xml.ide.serie.ToString(), xml.ide.dhEmi);

            // Example for the number-based name: nNF "123" and series "1" give
            // "000000123-1-danfe".
            if (Config.Instancia.EmpresaSelecionada.ConfNfe.salvarNome == NomeArquivo.Chave_Acesso)
                nomeXml = Chave + "-danfe";
            else
                nomeXml = Utilitario.removeCaracter(xml.ide.nNF.ToString()).PadLeft(9,'0') + "-" + xml.ide.serie.ToString() + "-danfe";

            if (!Config.visivel)
            {
                if (tipo == TipoImpressao.Expot)
                {
                    // When the name is already taken, the export goes to a "Copia-" prefixed name,
                    // so the earlier file is kept.
                    string pdfExportado = camPDF + @"\" + nomeXml;
                    if (File.Exists(pdfExportado))
                        pdfExportado = camPDF + @"\" + @"Copia-" + nomeXml;
                    arrel.Export(pdfExportado);

                    // The e-mail copy is the file just exported, queued under the unprefixed name.
                    if (Config.Instancia.EmpresaSelecionada.ConfNfe.enviarEmail)
                        CopiaDanfe.CopyDanfe(pdfExportado, nomeXml, copyXml, xml.dest.email,
                        Util.Utilitario.removeCaracter(xml.ide.nNF.ToString().PadLeft(9,'0')),
                        xml.dest.xNome,
                        xml.ide.dhEmi.ToString("dd/MM/yyyy"),
                        Util.Utilitario.removeCaracter(Config.Instancia.EmpresaSelecionada.cnpj),
                        xml.ide.mod.ToString(),
                        xml.ide.serie.ToString(), false);
                }
                else if (tipo == TipoImpressao.Print)
                {
                    // The printer modes work as in GeraRelCCe, except that Padrao here also turns
                    // the print dialog off.
                    bool confirmado = true;
                    if (Config.Instancia.EmpresaSelecionada.ConfNfe.confImp == Impressora.Padrao)
                    {
                        arrel.PrintSettings.Copies = Config.Instancia.EmpresaSelecionada.ConfNfe.numCopias;
                        arrel.PrintSettings.PrinterName = new System.Drawing.Printing.PrinterSettings().PrinterName;
                        arrel.PrintSettings.ShowDialog = false;
                    }
                    else if (Config.Instancia.EmpresaSelecionada.ConfNfe.confImp == Impressora.Selecionar)
                    {
                        frmImpressao printer = new frmImpressao();
                        confirmado = printer.ShowDialog() == DialogResult.OK;
                        arrel.PrintSettings.Copies = printer.FPrinterSettings.Copies;
                        arrel.PrintSettings.Collate = printer.FPrinterSettings.Collate;
                        arrel.PrintSettings.PrintToFile = printer.FPrinterSettings.PrintToFile;
                        arrel.PrintSettings.PrinterName = printer.FPrinterSettings.PrinterName;
                        arrel.PrintSettings.Duplex = printer.FPrinterSettings.Duplex;
                        printer.Dispose();
                    }
                    else if (Config.Instancia.EmpresaSelecionada.ConfNfe.confImp == Impressora.Especifica)
                    {
                        arrel.PrintSettings.Copies = Config.Instancia.EmpresaSelecionada.ConfNfe.numCopias;
                        arrel.PrintSettings.PrinterName = Config.Instancia.EmpresaSelecionada.ConfNfe.impressora;
                        arrel.PrintSettings.Copies = Config.Instancia.EmpresaSelecionada.ConfNfe.numCopias;
                        arrel.PrintSettings.Collate = true;
                        arrel.PrintSettings.PrintToFile = false;
                        arrel.PrintSettings.PrinterName = Config.Instancia.EmpresaSelecionada.ConfNfe.impressora;
                        arrel.PrintSettings.Duplex = System.Drawing.Printing.Duplex.Default;
                        arrel.PrintSettings.ShowDialog = false;
                    }
                    arrel.FileName = nomeXml;
                    if (confirmado)
                        arrel.Print(true);
                }
                else
                    arrel.Mostrar();
            }
            else
                arrel.Mostrar();

            arrel?.Dispose();

            // Grava na tabela razão social
            RAZSOCIAL rs = new RAZSOCIAL();
            IMPRESSO ip = new IMPRESSO();
            rs.cnpj = Util.Utilitario.removeCaracter(xml.emit.CNPJ);
            rs.insc = Util.Utilitario.removeCaracter(xml.emit.IE);
            rs.end1 = xml.emit.xNome;
            rs.end2 = xml.emit.enderEmit.xLgr + ", " + xml.emit.enderEmit.nro + " - " + xml.emit.enderEmit.xCpl + " - " + xml.emit.enderEmit.xBairro + "\n" + Util.Utilitario.FormataString("#####-###", xml.emit.enderEmit.CEP.ToString()) + " " + xml.emit.enderEmit.xMun + " - " + xml.emit.enderEmit.UF + "\n" + Util.Utilitario.FormataString("(##)####-####", Util.Utilitario.removeCaracter(xml.emit.enderEmit.fone));

            if (!YYD_.ExisteDados<RAZSOCIAL>("CNPJ='" + Escapar(rs.cnpj) + "'"))
                YYD_.Insert(rs);

            // The IMPRESSO row is added once per CNPJ and nine-digit number, dated with today's
            // date as yyyy-MM-dd. Reprinting the same note keeps the first row and its CAMINHO.
            ip.CNPJ = rs.cnpj;
            ip.ChvNota = xml.ide.chave;
            ip.NUMERO = xml.ide.nNF.PadLeft(9, '0');
            ip.CAMINHO = copyXml;
            ip.DATAINC = DateTime.Now.ToString("yyyy-MM-dd");

            if (!YYD_.ExisteDados<IMPRESSO>("CNPJ='" + Escapar(ip.CNPJ) + "' and numero='" + Escapar(ip.NUMERO) + "'"))
               YYD_.Insert(ip);
        }

        /// <summary>
        /// Returns the pixel width of the widest product code drawn in Arial 7 pt, or 0 when there
        /// are no products.
        /// </summary>
        private static int widthCodigo(NFE_ xml)
        {
            int maior = 0;
            using Font sizeConvert = new Font("Arial", 7, FontStyle.Regular);

            if (xml.prod.Count < 1)
                return 0;
            
            for (int i = 0; i < xml.prod.Count; i++)
                if (TextRenderer.MeasureText(xml.prod[i].cProd, sizeConvert).Width > maior)
                    maior = TextRenderer.MeasureText(xml.prod[i].cProd, sizeConvert).Width;

            return maior;
        }

        /// <summary>
        /// Returns true when a CANCELADA row exists for this access key, meaning GeraRelCCe has
        /// already printed and stored a cancellation for the note.
        /// </summary>
        private static bool BuscaNotaCancelada(string chave)
        {
            DataController destino = NinjectLoc.Kernel.Get<DataController>();
            destino.setStringConexao(Config.Instancia.BaseDados);
            return destino.ExisteDados<CANCELADA>("CHNFE=='" + Escapar(chave) + "'");
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted literal in the filter strings
        /// above; for example, O'Neil becomes O''Neil. A null value is returned as null.
        /// </summary>
        private static string Escapar(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
    }
}
