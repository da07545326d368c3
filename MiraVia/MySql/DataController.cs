/*
 * Adapts an instance of Data to the IData interface for MySQL. setStringConexao must run first,
 * because it creates the Data object from the connection string. Every method except Commit first
 * calls valida, which throws until that object exists. Each method then forwards its arguments
 * unchanged and returns the Data object's result as is. Status text is read back through
 * MensagemRetorno rather than through a property on this class.
 */
using System;
using System.Collections.Generic;

namespace MiraVia.MySql
{
    public class DataController : IData
    {
        /// <summary>
        /// Null until setStringConexao runs, and replaced by a new Data object on each call to that
        /// method.
        /// </summary>
        Data data;
        /// <summary>
        /// Guard run before forwarding. When no Data object exists it throws ArgumentException with
        /// "Aviso" as the parameter name, instead of letting a NullReferenceException surface from
        /// the forwarded call.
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
            return data.CriarTabela<T>();
        }

        public bool ExecutExcript(string pScrypt)
        {
            valida();
            return data.ExecutExcript(pScrypt);
        }

        public bool ExisteDados<T>(string condicao)
        {
            valida();
            return data.ExisteDados<T>(condicao);
        }

        public bool ExisteTabela(string pTabela)
        {
            valida();
            return data.ExisteTabela(pTabela);
        }

        public int Insert<T>(T toInsert)
        {
            valida();
            return data.Insert<T>(toInsert);
        }

        public int InsertTransaction<T>(T toInsert)
        {
            valida();
            return data.InsertTransaction<T>(toInsert);
        }

        public int MaxInt<T>(string Campo)
        {
            valida();
            return data.MaxInt<T>(Campo);
        }

        public int MaxIntTransaction<T>(string Campo)
        {
            valida();
            return data.MaxIntTransaction<T>(Campo);
        }

        /// <summary>
        /// Reads Data.MsgRetorno directly each time; this class caches no message of its own.
        /// </summary>
        public string MensagemRetorno()
        {
            valida();
            return data.MsgRetorno;
        }

        public List<T> ReturnList<T>(Ordena ordem, int limit, string pCampo)  where T : new()
        {
            valida();
            return data.ReturnList<T>(ordem, limit, pCampo);
        }

        public List<T> ReturnList<T>(string Condicao)  where T : new()
        {
            valida();
            return data.ReturnList<T>(Condicao);
        }

        public List<T> ReturnList<T>()  where T : new()
        {
            valida();
            return data.ReturnList<T>();
        }

        public T ReturnUniq<T>(string condicao) where T : new()
        {
            valida();
            return data.ReturnUniq<T>(condicao);
        }

        public T ReturnUniqtransaction<T>(string condicao) where T : new()
        {
            valida();
            return data.ReturnUniqtransaction<T>(condicao);
        }

        /// <summary>
        /// Every call builds a fresh Data object from pConexao, which replaces any object created
        /// by an earlier call.
        /// </summary>
        public void setStringConexao(string pConexao)
        {
            this.data = new Data(pConexao);
            valida();
        }

        public int Update<T>(T toInsert, string condicao)
        {
            valida();
            return data.Update<T>(toInsert, condicao);
        }

        public int Update<T>(T toInsert)
        {
            valida();
            return data.Update<T>(toInsert);
        }

        public int UpdateTransaction<T>(T toInsert)
        {
            valida();
            return data.UpdateTransaction<T>(toInsert);
        }

        public int UpdateTransaction<T>(T toInsert, string condicao)
        {
            valida();
            return data.UpdateTransaction<T>(toInsert, condicao);
        }

        /// <summary>
        /// Passes the out parameter straight through, so mensagem holds whatever the Data object's
        /// Commit writes into it.
        /// </summary>
        public bool Commit(out string mensagem)
        {
            return data.Commit(out mensagem);
        }
    }
}
