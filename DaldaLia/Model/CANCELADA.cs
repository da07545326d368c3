using MiraVia;
namespace DaldaLia.Model
{

    /// <summary>
    /// Record of a cancellation event; Cnpj, NUMNFE and chNfe together identify the row.
    /// </summary>
    public class CANCELADA
    {
        /// <summary>
        /// Returns the class name, used as the table name.
        /// </summary>
        public string Name { get { return GetType().Name; } }

        /// <summary>
        /// nao na base de dados, muda o nome do campo
        /// </summary>
        public int CodCacelada { private get; set; }

        /// <summary>
        /// cnpj do emitente ou cpf do emitente
        /// na base de dados 
        /// primaria campo cnpj 
        /// </summary>
        [Tipo(TipoCampo.Varchar, 18)]
        public string Cnpj { get; set; }

        /// <summary>
        /// numero da nota
        /// primaria campo numero
        /// </summary>
        [Tipo(TipoCampo.Varchar, 9)]
        public string NUMNFE { get; set; }

        /// <summary>
        /// codigo de receptividade de evento
        /// 135 = Evento registrado e vinculado a NF-e
        /// 136 = Evento registrado, mas não vinculado a NF-e
        /// </summary>
        [Tipo(TipoCampo.Integer, 3)]
        public int cStat { get; set; }

        /// <summary>
        /// chave de acesso (44 digitos)
        /// primaria campo chave
        /// </summary>
        [Tipo(TipoCampo.Varchar, 46)]
        public string chNfe { get; set; }

        /// <summary>
        /// tamanho campo 30
        /// descricao do evento
        /// </summary>
        [Tipo(TipoCampo.Varchar, 30)]
        public string descEvento { get; set; }

        /// <summary>
        /// tamanho campo 30
        /// data do evento
        /// </summary>
        [Tipo(TipoCampo.Varchar, 30)]
        public string dhRegEvento { get; set; }
    }
}
