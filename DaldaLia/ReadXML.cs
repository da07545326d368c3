using System.Globalization;
using System.Xml;
using static DaldaLia.pag;

namespace DaldaLia
{
    /// <summary>
    /// Tag names of the national NF-e layout that ReadXML reads.
    /// </summary>
    public enum TpResources
    {
        infNFe, ide, emit, enderEmit, dest, enderDest, det, prod, imposto, ICMSTot, transp,
        transporta, vol, cobr, fat, dup, pag, detPag, infAdic, compra, exporta, infProt, infNFeSupl,
        cUF, natOp, indPag, mod, serie, nNF, dhEmi, dhSaiEnt, tpNF, idDest, cMunFG, tpImp, cDV, tpAmb,
        finNFe, indFinal,
        CNPJ, CPF, xNome, xFant, IE, CRT, xLgr, nro, xCpl, xBairro, xMun, UF, CEP, fone, email,
        cProd, xProd, NCM, orig, CST, CSOSN, CFOP, uCom, qCom, vUnCom, vProd, vBC, vICMS, pICMS, vIPI, pIPI,
        vTotTrib, vBCST, vST, vFrete, vSeg, vDesc, vII, vIPIDevol, vPIS, vCOFINS, vOutro, vNF,
        modFrete, xEnder, qVol, esp, marca, nVol, pesoL, pesoB,
        nFat, vOrig, vLiq, nDup, dVenc, vDup, tPag, vPag, xPag, tBand, cAut, tpIntegra, vTroco,
        infAdFisco, infCpl, xNEmp, xPed, xCont, UFSaidaPais, xLocExporta, xLocDespacho,
        verAplic, chNFe, dhRecbto, nProt, digVal, cStat, xMotivo, qrCode, urlChave
    }

    /// <summary>
    /// Reads an NF-e or NFC-e (nfeProc or NFe), an event (procEventoNFe) or an inutilização
    /// (procInutNFe) into nfe and sets its Tipo. A group missing from the file reads as empty,
    /// so its values keep their defaults.
    /// </summary>
    public class ReadXML : Processa
    {
        public NFE_ nfe { get; private set; } = new NFE_();

        private XmlDocument doc;

        public void ReadFromXml(string caminho)
        {
            doc = new XmlDocument();
            doc.Load(caminho);
            string raiz = doc.DocumentElement.LocalName;
            if (raiz == "procEventoNFe")
            {
                nfe.Tipo = NFTipo.CCe;
                nfe.cce = new CCe(doc);
                return;
            }
            if (raiz == "procInutNFe")
            {
                nfe.Tipo = NFTipo.INU;
                nfe.inutilizacao = new Inutilizacao(doc);
                return;
            }
            if (raiz != "nfeProc" && raiz != "NFe")
            {
                return;
            }

            XmlElement infNFe = Grupo(doc.DocumentElement, TpResources.infNFe);
            nfe.infNFe.ID = infNFe.GetAttribute("Id");
            decimal.TryParse(infNFe.GetAttribute("versao"), NumberStyles.Number, CultureInfo.InvariantCulture, out nfe.infNFe.Versao);
            LeIde(Grupo(infNFe, TpResources.ide));
            nfe.Tipo = nfe.ide.mod == 65 ? NFTipo.NFCe : NFTipo.NFe;

            XmlElement emit = Grupo(infNFe, TpResources.emit);
            nfe.emit.CNPJ = readValue(emit, TpResources.CNPJ);
            nfe.emit.CPF = readValue(emit, TpResources.CPF);
            nfe.emit.xNome = readValue(emit, TpResources.xNome);
            nfe.emit.xFant = readValue(emit, TpResources.xFant);
            nfe.emit.IE = readValue(emit, TpResources.IE);
            nfe.emit.CRT = readInt32(emit, TpResources.CRT);
            LeEndereco(Grupo(emit, TpResources.enderEmit), nfe.emit.enderEmit);

            XmlElement dest = Grupo(infNFe, TpResources.dest);
            nfe.dest.CNPJ = readValue(dest, TpResources.CNPJ);
            nfe.dest.CPF = readValue(dest, TpResources.CPF);
            nfe.dest.xNome = readValue(dest, TpResources.xNome);
            nfe.dest.IE = readValue(dest, TpResources.IE);
            nfe.dest.email = readValue(dest, TpResources.email);
            LeEndereco(Grupo(dest, TpResources.enderDest), nfe.dest.enderDest);


            foreach (XmlElement det in infNFe.GetElementsByTagName(TpResources.det.ToString()))
            {
                LeProduto(det);
            }

            LeTotais(Grupo(infNFe, TpResources.ICMSTot));
            LeTransporte(Grupo(infNFe, TpResources.transp));
            LeCobranca(Grupo(infNFe, TpResources.cobr));
            LePagamento(Grupo(infNFe, TpResources.pag));

            XmlElement infAdic = Grupo(infNFe, TpResources.infAdic);
            nfe.infAdic.infAdFisco = readValue(infAdic, TpResources.infAdFisco);
            nfe.infAdic.infCpl = readValue(infAdic, TpResources.infCpl);
            XmlElement compra = Grupo(infNFe, TpResources.compra);
            nfe.compra.xNEmp = readValue(compra, TpResources.xNEmp);
            nfe.compra.xPed = readValue(compra, TpResources.xPed);
            nfe.compra.xCont = readValue(compra, TpResources.xCont);
            XmlElement exporta = Grupo(infNFe, TpResources.exporta);
            nfe.exporta.UFSaidaPais = readValue(exporta, TpResources.UFSaidaPais);
            nfe.exporta.xLocExporta = readValue(exporta, TpResources.xLocExporta);
            nfe.exporta.xLocDespacho = readValue(exporta, TpResources.xLocDespacho);

            XmlElement supl = Grupo(doc.DocumentElement, TpResources.infNFeSupl);
            nfe.qrCode.qrCode_ = readValue(supl, TpResources.qrCode);
            nfe.qrCode.urlChave_ = readValue(supl, TpResources.urlChave);

            LeProtocolo();
        }

        /// <summary>
        /// First descendant with that tag, or an empty element when the file has none.
        /// </summary>
        private XmlElement Grupo(XmlElement pai, TpResources tag)
        {
            return (XmlElement)pai.GetElementsByTagName(tag.ToString())[0] ?? doc.CreateElement("vazio");
        }

        private void LeIde(XmlElement ide)
        {
            nfe.ide.cUF = readInt32(ide, TpResources.cUF);
            nfe.ide.natOp = readValue(ide, TpResources.natOp);
            nfe.ide.indPag = readInt32(ide, TpResources.indPag);
            nfe.ide.mod = readInt32(ide, TpResources.mod);
            nfe.ide.serie = readInt32(ide, TpResources.serie);
            nfe.ide.nNF = readValue(ide, TpResources.nNF);
            nfe.ide.dhEmi = readDate(ide, TpResources.dhEmi);
            nfe.ide.dhSaiEnt = readDate(ide, TpResources.dhSaiEnt);
            nfe.ide.tpNF = readInt32(ide, TpResources.tpNF);
            nfe.ide.idDest = readInt32(ide, TpResources.idDest);
            nfe.ide.cMunFG = readInt32(ide, TpResources.cMunFG);
            nfe.ide.tpImp = readInt32(ide, TpResources.tpImp);
            nfe.ide.cDV = readInt32(ide, TpResources.cDV);
            nfe.ide.tpAmb = readInt32(ide, TpResources.tpAmb);
            nfe.ide.finNFe = readInt32(ide, TpResources.finNFe);
            nfe.ide.indFinal = readInt32(ide, TpResources.indFinal);
            nfe.ide.chave = nfe.infNFe.ID.StartsWith("NFe") ? nfe.infNFe.ID.Substring(3) : nfe.infNFe.ID;
        }

        private void LeEndereco(XmlElement ender, Endereco endereco)
        {
            endereco.xLgr = readValue(ender, TpResources.xLgr);
            endereco.nro = readValue(ender, TpResources.nro);
            endereco.xCpl = readValue(ender, TpResources.xCpl);
            endereco.xBairro = readValue(ender, TpResources.xBairro);
            endereco.xMun = readValue(ender, TpResources.xMun);
            endereco.UF = readValue(ender, TpResources.UF);
            endereco.CEP = readValue(ender, TpResources.CEP);
            endereco.fone = readValue(ender, TpResources.fone);
        }

        private void LeProduto(XmlElement det)
        {
            XmlElement prod = Grupo(det, TpResources.prod);
            XmlElement imposto = Grupo(det, TpResources.imposto);
            string cst = readValue(imposto, TpResources.CST);
            nfe.prod.Add(new ProdutoServico
            {
                cProd = readValue(prod, TpResources.cProd),
                xProd = readValue(prod, TpResources.xProd),
                NCM = readValue(prod, TpResources.NCM),
                CFOP = readInt32(prod, TpResources.CFOP),
                uCom = readValue(prod, TpResources.uCom),
                qCom = readDouble(prod, TpResources.qCom),
                vUnCom = readDouble(prod, TpResources.vUnCom),
                vProd = readDouble(prod, TpResources.vProd),
                CST = readValue(imposto, TpResources.orig) + (cst == "" ? readValue(imposto, TpResources.CSOSN) : cst),
                vBC = readDouble(imposto, TpResources.vBC),
                vICMS = readDouble(imposto, TpResources.vICMS),
                pICMS = readDouble(imposto, TpResources.pICMS),
                vIPI = readDouble(imposto, TpResources.vIPI),
                pIPI = readDouble(imposto, TpResources.pIPI),
                vTotTrib = readDouble(imposto, TpResources.vTotTrib)
            });
        }

        private void LeTotais(XmlElement tot)
        {
            nfe.Total.ICMSTot.vBC = readDouble(tot, TpResources.vBC);
            nfe.Total.ICMSTot.vICMS = readDouble(tot, TpResources.vICMS);
            nfe.Total.ICMSTot.vBCST = readDouble(tot, TpResources.vBCST);
            nfe.Total.ICMSTot.vST = readDouble(tot, TpResources.vST);
            nfe.Total.ICMSTot.vProd = readDouble(tot, TpResources.vProd);
            nfe.Total.ICMSTot.vFrete = readDouble(tot, TpResources.vFrete);
            nfe.Total.ICMSTot.vSeg = readDouble(tot, TpResources.vSeg);
            nfe.Total.ICMSTot.vDesc = readDouble(tot, TpResources.vDesc);
            nfe.Total.ICMSTot.vII = readDouble(tot, TpResources.vII);
            nfe.Total.ICMSTot.vIPI = readDouble(tot, TpResources.vIPI);
            nfe.Total.ICMSTot.vIPIDevol = readDouble(tot, TpResources.vIPIDevol);
            nfe.Total.ICMSTot.vPIS = readDouble(tot, TpResources.vPIS);
            nfe.Total.ICMSTot.vCOFINS = readDouble(tot, TpResources.vCOFINS);
            nfe.Total.ICMSTot.vOutro = readDouble(tot, TpResources.vOutro);
            nfe.Total.ICMSTot.vNF = readDouble(tot, TpResources.vNF);
            nfe.Total.ICMSTot.vTotTrib = readDouble(tot, TpResources.vTotTrib);
        }

        private void LeTransporte(XmlElement transp)
        {
            nfe.Transp.modFrete = (ModFrete)readInt32(transp, TpResources.modFrete);
            XmlElement transporta = Grupo(transp, TpResources.transporta);
            nfe.Transp.Transporta.CNPJ = readValue(transporta, TpResources.CNPJ);
            nfe.Transp.Transporta.xNome = readValue(transporta, TpResources.xNome);
            nfe.Transp.Transporta.IE = readValue(transporta, TpResources.IE);
            nfe.Transp.Transporta.xEnder = readValue(transporta, TpResources.xEnder);
            nfe.Transp.Transporta.xMun = readValue(transporta, TpResources.xMun);
            nfe.Transp.Transporta.UF = readValue(transporta, TpResources.UF);
            foreach (XmlElement vol in transp.GetElementsByTagName(TpResources.vol.ToString()))
            {
                nfe.Transp.Vol.Add(new Vol
                {
                    qVol = readInt32(vol, TpResources.qVol),
                    esp = readValue(vol, TpResources.esp),
                    marca = readValue(vol, TpResources.marca),
                    nVol = readValue(vol, TpResources.nVol),
                    pesoL = readDouble(vol, TpResources.pesoL),
                    pesoB = readDouble(vol, TpResources.pesoB)
                });
            }
        }

        private void LeCobranca(XmlElement cobr)
        {
            XmlElement fat = Grupo(cobr, TpResources.fat);
            nfe.cobr.Fat.nFat = readValue(fat, TpResources.nFat);
            nfe.cobr.Fat.vOrig = readDouble(fat, TpResources.vOrig);
            nfe.cobr.Fat.vDesc = readDouble(fat, TpResources.vDesc);
            nfe.cobr.Fat.vLiq = readDouble(fat, TpResources.vLiq);
            foreach (XmlElement dup in cobr.GetElementsByTagName(TpResources.dup.ToString()))
            {
                nfe.cobr.Dup.Add(new Dup
                {
                    nDup = readValue(dup, TpResources.nDup),
                    dVenc = readDate(dup, TpResources.dVenc),
                    vDup = readDouble(dup, TpResources.vDup)
                });
            }
        }

        private void LePagamento(XmlElement pag)
        {
            foreach (XmlElement det in pag.GetElementsByTagName(TpResources.detPag.ToString()))
            {
                TpFormaPagamento tPag = (TpFormaPagamento)readInt32(det, TpResources.tPag);
                nfe.pag.detPags.Add(new detPag
                {
                    tPag = tPag,
                    desctPag = descFormaPagamento.GetFormaPagamento(tPag),
                    vPag = readDouble(det, TpResources.vPag),
                    xPag = readValue(det, TpResources.xPag),
                    CNPJ = readValue(det, TpResources.CNPJ),
                    tBand = (TpBandeiraCartao)readInt32(det, TpResources.tBand),
                    cAut = readValue(det, TpResources.cAut),
                    tpIntegra = readInt32(det, TpResources.tpIntegra)
                });
            }
            nfe.pag.vTroco = readDouble(pag, TpResources.vTroco);
        }

        /// <summary>
        /// protNFe/infProt exists only on an authorized document; without it nProt stays null.
        /// </summary>
        private void LeProtocolo()
        {
            XmlElement prot = (XmlElement)doc.GetElementsByTagName(TpResources.infProt.ToString())[0];
            if (prot == null)
            {
                return;
            }
            nfe.protNFe.tpAmb = readInt32(prot, TpResources.tpAmb);
            nfe.protNFe.verAplic = readValue(prot, TpResources.verAplic);
            nfe.protNFe.chNFe = readValue(prot, TpResources.chNFe);
            nfe.protNFe.dhRecbto = readDate(prot, TpResources.dhRecbto);
            nfe.protNFe.nProt = readValue(prot, TpResources.nProt);
            nfe.protNFe.digVal = readValue(prot, TpResources.digVal);
            nfe.protNFe.cStat = readInt32(prot, TpResources.cStat);
            nfe.protNFe.xMotivo = readValue(prot, TpResources.xMotivo);
        }
    }
}
