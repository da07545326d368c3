/*
 * Adapts the SQLite data object to the IData interface. setStringConexao must be called first to
 * create that object. Every method except Commit calls valida, which throws ArgumentException
 * while the object is null. The methods forward their arguments, then copy the object's MsgRetorno
 * into the public Mensagem property before returning the result, so after a forwarded call
 * Mensagem reflects that call. Two overloads add fixed arguments: the conditional ReturnList
 * passes 0 and ReturnUniq passes true.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace MiraVia.Sqlite
{
    public class DataController : IData
    {
        /// <summary>
        /// Null until setStringConexao is called; each call to that method replaces it.
        /// </summary>
        VelteTec.Sqlite.MiraVia data;
        /// <summary>
        /// Starts empty. After every forwarded call except Commit it is overwritten with the data
        /// object's MsgRetorno, whatever the result of that call.
        /// </summary>
        public string Mensagem { get; set; } = "";


        /// <summary>
        /// Throws before any forwarding when setStringConexao has not been called, using "Aviso" as
        /// the parameter name.
        /// </summary>
        private void valida()
        {
            if (data == null)
            {
                throw new ArgumentException("Base de dados não foi inicializada corretamente", "Aviso");
            }
        }

       

        public bool CriarTabela<T>()
        {
            valida();
            var retorno = data.CriarTabela<T>();
            Mensagem = data.MsgRetorno;
            return retorno;
        }

        public bool ExecutExcript(string pScrypt)
        {
            valida();
            var retorno = data.ExecutExcript(pScrypt);
            Mensagem = data.MsgRetorno;
            return retorno;
        }

        public bool ExisteDados<T>(string condicao)
        {
            valida();
            var retorno = data.ExisteDados<T>(condicao);
            Mensagem = data.MsgRetorno;
            return retorno;
        }

        public bool ExisteTabela(string pTabela)
        {
            valida();
            var retorno = data.ExisteTabela(pTabela);
            Mensagem = data.MsgRetorno;
            return retorno;
        }

        public int Insert<T>(T toInsert)
        {
            valida();
            var retorno = data.Insert<T>(toInsert);
            Mensagem = data.MsgRetorno;
            return retorno;
        }

        public int InsertTransaction<T>(T toInsert)
        {
            valida();
            var retorno = data.InsertTransaction<T>(toInsert);
            Mensagem = data.MsgRetorno;
            return retorno;
        }

        public int MaxInt<T>(string Campo)
        {
            valida();
            var retorno = data.MaxInt<T>(Campo);
            Mensagem = data.MsgRetorno;
            return retorno;
        }

        public int MaxIntTransaction<T>(string Campo)
        {
            valida();
            var retorno = data.MaxIntTransaction<T>(Campo);
            Mensagem = data.MsgRetorno;
            return retorno;
        }

        /// <summary>
        /// Returns the data object's current MsgRetorno and also stores it in Mensagem.
        /// </summary>
        public string MensagemRetorno()
        {
            valida();
            var msg = data.MsgRetorno;
            Mensagem = data.MsgRetorno;
            return msg;
        }

        public List<T> ReturnList<T>
            (Ordena ordem, int limit, string pCampo)  where T : new()
        {
            valida();
            var retorno = data.ReturnList<T>(ordem, limit, pCampo);

            Mensagem = data.MsgRetorno;
            return retorno;
        }



        /// <summary>
        /// Forwards the condition with an added second argument of 0 to the data object's
        /// two-parameter ReturnList.
        /// </summary>
        public List<T> ReturnList<T>(string Condicao)  where T : new()
        {
            valida();
            var retorno = data.ReturnList<T>(Condicao, 0);

            Mensagem = data.MsgRetorno;
            return retorno;
        }

        public List<T> ReturnList<T>()  where T : new()
        {
            valida();
            var retorno = data.ReturnList<T>();
            Mensagem = data.MsgRetorno;
            return retorno;
        }

        /// <summary>
        /// Forwards the condition with a fixed second argument of true to the data object's
        /// two-parameter ReturnUniq.
        /// </summary>
        public T ReturnUniq<T>(string condicao) where T : new()
        {
            valida();
            var retorno = data.ReturnUniq<T>(condicao, true);
            Mensagem = data.MsgRetorno;
            return retorno;
        }

        public T ReturnUniqtransaction<T>(string condicao) where T : new()
        {
            valida();
            var retorno = data.ReturnUniqtransaction<T>(condicao);
            Mensagem = data.MsgRetorno;
            return retorno;
        }

        /// <summary>
        /// A new data object is built on every call, so a second call discards the first object
        /// together with its MsgRetorno.
        /// </summary>
        public void setStringConexao(string pConexao)
        {
            this.data = new VelteTec.Sqlite.MiraVia(pConexao);
            valida();
        }

        public int Update<T>(T toInsert, string condicao)
        {
            valida();
            var retorno = data.Update<T>(toInsert, condicao);
            Mensagem = data.MsgRetorno;
            return retorno;
        }

        public int Update<T>(T toInsert)
        {
            valida();
            var retorno = data.Update<T>(toInsert);
            Mensagem = data.MsgRetorno;
            return retorno;
        }

        public int UpdateTransaction<T>(T toInsert)
        {
            valida();
            var retorno = data.UpdateTransaction<T>(toInsert);
            Mensagem = data.MsgRetorno;
            return retorno;

        }

        public int UpdateTransaction<T>(T toInsert, string condicao)
        {
            valida();
            var retorno = data.UpdateTransaction<T>(toInsert, condicao);
            Mensagem = data.MsgRetorno;
            return retorno;

        }

        

        /// <summary>
        /// Does not update Mensagem. The commit message reaches the caller only through menagem.
        /// </summary>
        public bool Commit(out string menagem)
        {
            return data.Commit(out menagem);
          
        }
    }
}
