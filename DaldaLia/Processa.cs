/*
 * Opens an invoice XML file, parses it with ReadXML and loads the matching company into the shared
 * Config instance before returning the parsed NFE_. For CCe and INU documents, the CNPJ is also
 * looked up in the database so that company's end1 and end2 become the logos. Any other type tries
 * the emitter, then the recipient. The protected helpers read the first matching tag's trimmed
 * text and convert it.
 */
using VelteTec;
using VelteTec.Sqlite;
using System;
using System.IO;
using System.Xml;
using Util;

namespace DaldaLia
{
    public class Processa
    {
        /// <summary>
        /// Blank text gives DateTime.MinValue instead of an exception; other text is parsed by
        /// Convert.ToDateTime in the current culture.
        /// </summary>
        protected DateTime readDate(Object element, TpResources tag)
        {
            string valor = readValue(element, tag).Trim();
            if (valor == "") return DateTime.MinValue;
            return Convert.ToDateTime(valor);
        }
        protected double readDouble(Object element, TpResources tag)
        {
            char sep = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator[0];
            // Dots become the current culture's decimal separator, so "12.50" parses as 12.5 under
            // a comma culture; the leading "0" turns a missing tag into 0 and makes "012.50", same
            // value.
            return Convert.ToDouble("0" + readValue(element, tag).Replace(".", (sep).ToString()));
        }
        protected int readInt32(Object element, TpResources tag)
        {
            // The leading "0" makes a missing tag yield 0, while "15" becomes "015", still 15.
            return Convert.ToInt32("0" + readValue(element, tag));
        }
        protected string readValue(Object element, TpResources tag)
        {
            return readValue(element, tag.ToString());
        }
        protected string readValue(object element, string tag)
        {
            // Only the first descendant with this tag name is read, at any depth, so a repeated
            // tag elsewhere in the element is ignored. InnerText comes already decoded.
            if (((XmlElement)element).GetElementsByTagName(tag)[0] != null)
                return ((XmlElement)element).GetElementsByTagName(tag)[0].InnerText.Trim();
            return "";
        }

        /// <summary>
        /// Returns null after showing a message when the file is absent, so callers must check for
        /// null.
        /// </summary>
        public NFE_ inicia(string pCaminhoXML)
        {
            if (!System.IO.File.Exists(pCaminhoXML))
            {
                Msg.Show("Arquivo path:" + pCaminhoXML + " não existe ou não foi encontrado", "Arquivo não encontrado");
                return null;
            }
            ReadXML read = new ReadXML();
            read.ReadFromXml(pCaminhoXML);
            if (read.nfe.Tipo.Equals(NFTipo.CCe))
            {
                Model.RAZSOCIAL emp = new Model.RAZSOCIAL();
                // Quotes in the stripped CNPJ are doubled before it enters the filter; with no
                // matching row the logos stay as parsed.
                emp = new VelteTec.Sqlite.MiraVia(Configs.Config.Instancia.BaseDados).ReturnUniq<Model.RAZSOCIAL>("cnpj='" + (Utilitario.removeCaracter(read.nfe.cce.CNPJ) ?? "").Replace("'", "''") + "'", true);
                Configs.Config.Instancia.CarregaEmpresa(read.nfe.cce.CNPJ);
                if (emp != null)
                {
                    read.nfe.cce.LogoPrincipal = emp.end1;
                    read.nfe.cce.logoSegundario = emp.end2;
                }
            }
            else if (read.nfe.Tipo.Equals(NFTipo.INU))
            {
                Model.RAZSOCIAL emp = new Model.RAZSOCIAL();
                emp = new VelteTec.Sqlite.MiraVia(Configs.Config.Instancia.BaseDados).ReturnUniq<Model.RAZSOCIAL>("cnpj='" + (Utilitario.removeCaracter(read.nfe.inutilizacao.CNPJ) ?? "").Replace("'", "''") + "'", true);
                Configs.Config.Instancia.CarregaEmpresa(read.nfe.inutilizacao.CNPJ);
                if (emp != null)
                {
                    read.nfe.inutilizacao.LogoPrincipal = emp.end1;
                    read.nfe.inutilizacao.logoSegundario = emp.end2;
                }
            }
            else
            {
                // When the emitter's CNPJ selects no company, the recipient's CNPJ is tried
                // instead.
                Configs.Config.Instancia.CarregaEmpresa(Utilitario.removeCaracter(read.nfe.emit.CNPJ));
                if (Configs.Config.Instancia.EmpresaSelecionada == null)
                {
                    Configs.Config.Instancia.CarregaEmpresa(Utilitario.removeCaracter(read.nfe.dest.CNPJ));
                }
            }
            return read.nfe;
        }
    }
}
