/*
 * Opens and closes System.Data.SQLite connections to a database file given by its path.
 * AbreConexao calls Conecta when it is passed null; Conecta creates the file if it is missing and
 * builds the connection string, and AbreConexao then opens the connection. A connection that is
 * passed in is opened only if its state is Closed. Errors are caught, their text is stored in
 * Mensagem, and failure is reported by returning null or false.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace MiraVia.Sqlite
{


    public class Conexao
    {
        public string Mensagem { get; set; }
       

        /// <summary>
        /// Write-only from outside the class. The path serves both for the file existence check and
        /// as the Data Source.
        /// </summary>
        public string BaseDados { private get; set; }

        public Conexao(string dados)
        {
            this.BaseDados = dados;
        }

        private SQLiteConnection Conecta()
        {
            var conn = new SQLiteConnection();
            try
            {
                // Opening a StreamWriter on the path creates an empty file. If the file still does
                // not exist after that, the method returns null.
                if (!File.Exists(BaseDados))
                {
                    new StreamWriter(BaseDados).Close();
                    if (!File.Exists(BaseDados))
                    {
                        return null;
                    }
                }

                

                // Settings: GUIDs are stored as text (BinaryGUID=False), foreign key enforcement
                // is on, the cache is shared, and the journal uses write-ahead logging.
                conn.ConnectionString = "Data Source=" + BaseDados + "; Version=3; BinaryGUID=False; Foreign Keys=True; cache=shared; journal_mode=WAL;";

                return conn;
            }
            catch (Exception ex)
            {
                Mensagem = ex.Message;
                return null;
            }
        }

        public SQLiteConnection AbreConexao(SQLiteConnection pConn)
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
                    if (pConn.State == ConnectionState.Closed)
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

        public bool FechaConexao(SQLiteConnection conn)
        {
            try
            {
                if (conn.State == ConnectionState.Open)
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
    }
}
