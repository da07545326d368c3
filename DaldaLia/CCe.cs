using System;
using System.Xml;
using DaldaLia.Configs;
using Util;

namespace DaldaLia
{
    /// <summary>
    /// Evento de uma NF-e (procEventoNFe): a carta de correção carries xCorrecao, a
    /// cancellation xJust. Built like Inutilizacao from the two infEvento blocks: the event and
    /// the response, whose values go to the members ending in "_".
    /// </summary>
    public class CCe
    {
        public string cOrgao { get; set; }
        public string tpAmb { get; set; }
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public string chNFe { get; set; }
        public string dhEvento { get; set; }
        public string tpEvento { get; set; }
        public string nSeqEvento { get; set; }
        public string verEvento { get; set; }
        public string descEvento { get; set; }
        public string xCorrecao { get; set; }
        public string xCondUso { get; set; }
        public string xJust { get; set; }
        public string nProt { get; set; }
        public string numNFe { get; set; }
        public string serie { get; set; }
        public string tpAmb_ { get; set; }
        public string verAplic { get; set; }
        public string cOrgao_ { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string chNFe_ { get; set; }
        public string tpEvento_ { get; set; }
        public string nSeqEvento_ { get; set; }
        public string CNPJDest { get; set; }
        public string emailDest { get; set; }
        public string dhRegEvento { get; set; }
        public string nProt_ { get; set; }
        public string camLogo { get; set; }
        public string LogoPrincipal { get; set; }
        public string logoSegundario { get; set; }

        /// <param name="doc">Documento xml do evento</param>
        public CCe(XmlDocument doc)
        {
            XmlNodeList blocos = doc.GetElementsByTagName("infEvento");
            if (blocos.Count < 1)
            {
                return;
            }
            // The Id is "ID" + event type (6) + access key (44) + sequence (2): the invoice
            // number sits at 33 and the series at 30, as in the key itself.
            string id = ((XmlElement)blocos[0]).GetAttribute("Id");
            if (id.Length > 50)
            {
                numNFe = id.Substring(33, 9);
                serie = id.Substring(30, 3);
            }
            foreach (XmlNode no in blocos[0].SelectNodes(".//*[not(*)]"))
            {
                switch (no.LocalName)
                {
                    case "cOrgao": cOrgao = no.InnerText; break;
                    case "tpAmb": tpAmb = no.InnerText; break;
                    case "CNPJ": case "CPF": CNPJ = no.InnerText; break;
                    case "chNFe": chNFe = no.InnerText; break;
                    case "dhEvento": dhEvento = DateTime.Parse(no.InnerText).ToString("dd/MM/yyyy HH:mm:ss"); break;
                    case "tpEvento": tpEvento = no.InnerText; break;
                    case "nSeqEvento": nSeqEvento = no.InnerText; break;
                    case "verEvento": verEvento = no.InnerText; break;
                    case "descEvento": descEvento = no.InnerText; break;
                    case "xCorrecao": xCorrecao = no.InnerText; break;
                    case "xCondUso": xCondUso = no.InnerText; break;
                    case "xJust": xJust = no.InnerText; break;
                    case "nProt": nProt = no.InnerText; break;
                }
            }
            if (blocos.Count > 1)
            {
                foreach (XmlNode no in blocos[1].ChildNodes)
                {
                    switch (no.LocalName)
                    {
                        case "tpAmb": tpAmb_ = no.InnerText; break;
                        case "verAplic": verAplic = no.InnerText; break;
                        case "cOrgao": cOrgao_ = no.InnerText; break;
                        case "cStat": cStat = no.InnerText; break;
                        case "xMotivo": xMotivo = no.InnerText; break;
                        case "chNFe": chNFe_ = no.InnerText; break;
                        case "tpEvento": tpEvento_ = no.InnerText; break;
                        case "nSeqEvento": nSeqEvento_ = no.InnerText; break;
                        case "CNPJDest": case "CPFDest": CNPJDest = no.InnerText; break;
                        case "emailDest": emailDest = no.InnerText; break;
                        case "dhRegEvento": dhRegEvento = DateTime.Parse(no.InnerText).ToString("dd/MM/yyyy HH:mm:ss"); break;
                        case "nProt": nProt_ = no.InnerText; break;
                    }
                }
            }
            foreach (Empresa empresa in Config.Instancia.ListEmp)
            {
                if (Utilitario.removeCaracter(empresa.cnpj) == Utilitario.removeCaracter(CNPJ))
                {
                    camLogo = empresa.ConfNfe.camLogo;
                }
            }
        }
    }
}
