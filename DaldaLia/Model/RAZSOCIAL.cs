using MiraVia;
namespace DaldaLia.Model
{
    /// <summary>
    /// Company address lines kept per cnpj, looked up by the printing code.
    /// </summary>
    public class RAZSOCIAL
    {
        /// <summary>
        /// Returns the class name, used as the table name.
        /// </summary>
        public string Name { get { return GetType().Name; } }

        /// <summary>
        /// tamanho campo 17
        /// cnpj do empreendimento
        /// a cada cnpj do empreendimento ele vai trazer as informacoes de endereco
        /// </summary>
        [Tipo(TipoCampo.Varchar, 17)]
        public string cnpj { get; set; }

        /// <summary>
        /// tamanho campo 12
        /// inscricao estadual do empreendimento, caso tenha
        /// </summary>
        [Tipo(TipoCampo.Varchar, 12)]
        public string insc { get; set; }

        /// <summary>
        /// tamanho campo 100
        /// informacao formatada para imprimir o endereco
        /// </summary>
        [Tipo(TipoCampo.Varchar, 100)]
        public string end1 { get; set; }

        /// <summary>
        /// tamanho campo 255
        /// informacao formatada para imprimir o endereco
        /// </summary>
        [Tipo(TipoCampo.Varchar, 255)]
        public string end2 { get; set; }
    }
}
