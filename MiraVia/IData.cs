using System.Collections.Generic;

namespace MiraVia
{
    /// <summary>
    /// Contract shared by the SQLite and MySQL back ends; table and column names come from the type
    /// argument T, so callers pass only conditions and field names.
    /// </summary>
    public interface IData
    {
        /// <summary>
        /// Message left by the last operation, read after a call returns false or a failure count.
        /// </summary>
        string MensagemRetorno();

        #region Connection >>
        /// <summary>
        /// Must be called before any other member, since every call opens its connection from this
        /// string.
        /// </summary>
        void setStringConexao(string pConexao);
        #endregion

        #region my methods >>>>
        /// <summary>
        /// Insert New Table Row - Auto Transaction 
        /// </summary>
        int Insert<T>(T toInsert);

        /// <summary>
        /// Get Dataset - Overloaded Methods... 
        /// </summary>
        List<T> ReturnList<T>(Ordena ordem, int limit, string pCampo) where T : new();

        /// <summary>
        /// Get Dataset - Overloaded Methods ... 
        /// </summary>
        List<T> ReturnList<T>(string Condicao) where T : new();

        /// <summary>
        /// Get Dataset Table - Overloaded Methods...
        /// </summary>
        List<T> ReturnList<T>() where T : new();

        /// <summary>
        /// Update Table Row - Auto Transaction
        /// </summary>
        int Update<T>(T toInsert, string condicao);

        /// <summary>
        /// Update Table Row - Auto Transaction
        /// </summary>
        int Update<T>(T toInsert);

        /// <summary>
        /// Retorna Um Objeto Qualquer da classe deduzida
        /// </summary>
        T ReturnUniq<T>(string condicao) where T : new();

        /// <summary>
        /// Verifica se existe ao menos um registro em tabela qualquer
        /// </summary>
        bool ExisteDados<T>(string condicao);

        /// <summary>
        ///  Verifica se existe determinada tabela na base de dados.
        /// </summary>
        bool ExisteTabela(string pTabela);

        /// <summary>
        /// Retorna o valor maximo de determinada tabela e campo
        /// </summary>
        int MaxInt<T>(string Campo);

        /// <summary>
        /// Cria uma tabela no formato requisitado. Retorna false caso ja exista
        /// </summary>
        bool CriarTabela<T>();

        /// <summary>
        /// Executa um script SQL qualquer. Se for request retorna a mensagem do erro
        /// </summary>
        bool ExecutExcript(string pScrypt);
        #endregion       

        #region Transações

        /// <summary>
        /// Insert sem commit de transação
        /// </summary>
        int InsertTransaction<T>(T toInsert);

        /// <summary>
        /// Update sem commit de transação
        /// </summary>
        int UpdateTransaction<T>(T toInsert);      

        /// <summary>
        /// Update sem commit de transação
        /// </summary>
        int UpdateTransaction<T>(T toInsert, string condicao);


        /// <summary>
        /// Retorna Um Objeto Qualquer da classe deduzida em transação nao confirmada ainda
        /// </summary>
        T ReturnUniqtransaction<T>(string condicao) where T : new();


        /// <summary>
        /// Retorna o valor maximo de determinada tabela e campo em conexao transacional
        /// </summary>
        int MaxIntTransaction<T>(string Campo);

        /// <summary>
        /// confirma a transação
        /// </summary>
        bool Commit(out string mensagem);       

        #endregion
    }
}
