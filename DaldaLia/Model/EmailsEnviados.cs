using MiraVia;
using System;

namespace DaldaLia.Model
{

    /// <summary>
    /// One row per sent email; attributes give the text column sizes used by the storage layer.
    /// </summary>
    public class EmailsEnviados
    {
        /// <summary>
        /// Returns the class name, which the storage layer can use as the table name.
        /// </summary>
        public string Name { get { return GetType().Name; } }

        /// <summary>
        /// codigo sequencial primaria auto increment na base de dados
        /// </summary>
        public int codigo { get; set; }

        /// <summary>
        /// tamanho campo 9 numero da nota inmpressa
        /// </summary>
        [Tipo(TipoCampo.Varchar, 9)]
        public string numero { get; set; }

        /// <summary>
        /// tamanho campo 18 assunto do email enviado
        /// usado para atualizar o status do email para lido
        /// </summary>
        [Tipo(TipoCampo.Varchar, 18)]
        public string IdEmail { get; set; }

        /// <summary>
        /// tamanho campo 80 destinatario a nota foi transmitida
        /// </summary>
        [Tipo(TipoCampo.Varchar, 80)]
        public string nome { get; set; }

        /// <summary>
        /// tamanho campo 30 email do destinatario
        /// </summary>
        [Tipo(TipoCampo.Varchar, 30)]
        public string email { get; set; }

        /// <summary>
        /// tamanho campo 7 data do envio do email
        /// </summary>
        [Tipo(TipoCampo.Date)]
        public DateTime data { get; set; }

        /// <summary>
        /// tamanho campo 255 caminho do arquivo
        /// pode ser oculto na interface de usuario
        /// </summary>
        [Tipo(TipoCampo.Varchar, 255)]
        public string camXml { get; set; }

        /// <summary>
        /// tamanho campo 255 camimnho da imprensao
        /// </summary>
        [Tipo(TipoCampo.Varchar, 255)]
        public string camPdf { get; set; }

        /// <summary>
        /// tamanho campo 7 data do reenvio do email
        /// campo sem proposito de uso
        /// </summary>
        [Tipo(TipoCampo.Date)]
        public DateTime dataReenvio { get; set; }

        /// <summary>
        /// tamanho 2 modelo da nota
        /// 55 para nota eletronica
        /// 65 para nota consumidor
        /// </summary>
        [Tipo(TipoCampo.Varchar, 2)]
        public string Modelo { get; set; }

        /// <summary>
        /// tamanho 2 serie da nota
        /// padrao de 0 a 99
        /// </summary>
        [Tipo(TipoCampo.Varchar, 2)]
        public string Serie { get; set; }
    }
}
