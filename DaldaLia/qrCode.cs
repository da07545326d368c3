using System;
using System.ComponentModel;
using System.Reflection;

namespace DaldaLia
{
    #region cls qrCode
    public class qrCode
    {
        /// <summary>
        /// Chave de Acesso da NF-e
        /// </summary>
        public string chNFe { get; set; }

        /// <summary>
        /// Número da versão do QR-Code
        /// </summary>
        public string nVersao { get; set; }

        /// <summary>
        /// Endereço de consulta via "QR-Code"
        /// </summary>
        public string link { get; set; }

        /// <summary>
        ///     Identificação do Ambiente
        ///     1 - Produção
        ///     2 - Homologação
        /// </summary>
        public string tpAmb { get; set; }

        /// <summary>
        /// Dados do Destinatário/Remetente – CNPJ, CPF ou "idEstrangeiro" (v. 4.00)
        /// </summary>
        public string cDest { get; set; }

        /// <summary>
        /// Data de emissão no formato AAAA-MM-DD
        /// </summary>
        public DateTime dhEmi { get; set; }

        /// <summary>
        /// Valor total da NF-e
        /// </summary>
        public decimal vNF { get; set; }

        /// <summary>
        /// Valor total do ICMS
        /// </summary>
        public decimal vICMS { get; set; }

        /// <summary>
        /// Digest Value da NF-e. Este propriedade deve ser informada no formato hexadecimal
        /// </summary>
        public string digVal { get; set; }

        /// <summary>
        ///     Identificador do CSC – Código de Segurança do Contribuinte no Banco de Dados da SEFAZ
        /// </summary>
        public string cIdToken { get; set; }

        /// <summary>
        ///     Código Hash dos parâmetros que devem compor o QRCode
        /// </summary>
        public string cHashQRCode { get; set; }

        /// <summary>
        /// These two values have no documentation and are not set by any logic in this class.
        /// </summary>
        public string qrCode_ { get; set; }
        public string urlChave_ { get; set; }

        public static string GetEnumDescription(Enum value)
        {
            // If the enum value has no matching named field, as with combined flags, GetField
            // returns null and this line throws.
            var attribute = ((DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false));
            // Falls back to the member name when no Description attribute is present.
            return attribute != null && attribute.Length > 0 ? attribute[0].Description : value.ToString();
        }
    }
    #endregion
}
