using MiraVia;
namespace DaldaLia.Model
{
    /// <summary>
    /// Record of a printed note, keyed by the auto increment CODIGO.
    /// </summary>
    public class IMPRESSO
    {
        /// <summary>
        /// Returns the class name, used as the table name.
        /// </summary>
        public string Name { get { return GetType().Name; } }

        /// <summary>
        /// codigo sequencial primaria auto increment na base de dados
        /// </summary>
        public int CODIGO { get; set; }

        /// <summary>
        /// endereco do cnpj do usuario
        /// tamanho de 17 caracteres
        /// </summary>
        [Tipo(TipoCampo.Varchar, 17)]
        public string CNPJ { get; set; }

        /// <summary>
        /// numero da nota impressa
        /// </summary>
        [Tipo(TipoCampo.Varchar, 9)]
        public string NUMERO { get; set; }

        /// <summary>
        /// tamanho 45 codigo da chave da nota
        /// </summary>
        [Tipo(TipoCampo.Varchar, 45)]
        public string ChvNota { get; set; }

        /// <summary>
        /// tamanho 255 codigo do caminho
        /// </summary>
        [Tipo(TipoCampo.Varchar, 255)]
        public string CAMINHO { get; set; }

        /// <summary>
        /// tamanho 10 data da impressão
        /// </summary>
        [Tipo(TipoCampo.Varchar, 10)]
        public string DATAINC { get; set; }
    }
}
