/*
 * Wraps a MySQL connection string and hands out opened MySqlConnection objects, then closes them
 * on request. AbreConexao builds a connection through Conecta when it is given null, or reopens a
 * closed connection it is passed; FechaConexao closes it. Failures are not thrown: each public
 * method catches the exception, stores its text in Mensagem and returns null or false. Callers
 * must therefore check the result and then read Mensagem.
 */
using System;
using MySql.Data.MySqlClient;

namespace MiraVia.MySql
{
    public class Conexao
    {
        #region Variáveis

        private string stringConexao = "";

        public string Mensagem { get; set; }

        public string StringConexao { get => stringConexao; set => stringConexao = value; }

        #endregion

        public Conexao(string stringConexao)
        {
            this.StringConexao = stringConexao;
        }
        #region Acesso a Daddos
        private MySqlConnection Conecta()
        {
            // A string shorter than 10 characters only records a message. Execution continues and
            // the connection is still built from that string.
            if (StringConexao.Length < 10)
            {
                Mensagem = "String de conexão vazia";
            }
            var conn = new MySqlConnection();
            try
            {

                conn.ConnectionString = StringConexao;
                return conn;
            }
            catch (Exception ex)
            {
                Mensagem = ex.Message;
                return null;
            }
        }

        public MySqlConnection AbreConexao(MySqlConnection pConn)
        {
            try
            {
                if (pConn == null)
                {
                    pConn = Conecta();
                    if (pConn == null)
                    {
                        return null;
                    }
                    pConn.Open();
                }
                else
                {
                    // A connection in any state other than Closed is returned unchanged.
                    if (pConn.State == System.Data.ConnectionState.Closed)
                    {
                        pConn.Open();
                    }
                }

                return pConn;
            }
            catch (Exception ex)
            {
                Mensagem = ex.Message;
                return null;
            }

        }

        public bool FechaConexao(MySqlConnection conn)
        {
            try
            {
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                Mensagem = ex.Message;
                return false;
            }

        }




        #endregion
    }
}
