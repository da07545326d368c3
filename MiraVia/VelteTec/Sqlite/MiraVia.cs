/*
 * A reflection-based data-access layer over one SQLite database. Each generic method takes its
 * table name from the class name of T. Its column names come from T's public properties, and
 * mostly only properties that carry custom attributes are mapped. Every public operation first
 * hands the current Conn to a new Conexao(BaseDados).AbreConexao and stores the result, bailing
 * out with null, false, default or -1 when that comes back null. Most failures are reported
 * through MsgRetorno instead of being thrown. When the constructor starts a transaction, the
 * *Transaction methods bind their commands to it and count failures in CountErro. Commit then
 * chooses between commit and rollback from that count, and Dispose closes and releases the
 * connection.
 */
using MiraVia;
using MiraVia.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Reflection;
using Util;

namespace VelteTec.Sqlite
{
    /// <summary>
    /// Keeps one SQLite connection per instance and, optionally, one transaction on it. All
    /// operations share and replace the same Conn field, so an instance should not be used from
    /// several threads at once.
    /// </summary>
    public class MiraVia
    {
        /// <summary>
        /// Most methods clear this at entry and fill it with an exception or status text on
        /// failure. Some transaction methods set it before their guard and clear it only when the
        /// guard passes, so a guarded return leaves the "not started" text behind.
        /// </summary>
        public string MsgRetorno { get; private set; } = "";

        /// <summary>
        /// The Conexao built in a constructor; Dispose uses it to close the connection.
        /// </summary>
        private Conexao Conexao_;

        /// <summary>
        /// Database identifier handed to every new Conexao created by the methods below.
        /// </summary>
        private string BaseDados { get; set; }

        /// <summary>
        /// Replaced on every call by whatever AbreConexao returns when given the current value.
        /// </summary>
        private SQLiteConnection Conn { get; set; }

        /// <summary>
        /// Null unless the two-argument constructor managed to begin a transaction; eTransacao is
        /// derived from it.
        /// </summary>
        private SQLiteTransaction Transaction { get; set; }

        /// <summary>
        /// Column lists and parameter lists are built in the same pass over this array, so they
        /// stay aligned with each other whatever order reflection returns.
        /// </summary>
        private PropertyInfo[] Propriedades(Type t)
        {
            return t.GetProperties();
        }

        /// <summary>
        /// Picks the x64 or x86 subfolder of the executable directory from Interop.Is64Bit. It
        /// copies SQLite.Interop.dll next to the executable only when the source exists and no copy
        /// is already there, so an existing file is never overwritten.
        /// </summary>
        private void CopiaRecursos()
        {
            // Paths are joined by plain concatenation, so caminhoEXE's result must end with a
            // separator for the file to be found inside that folder.
            string origem = Utilitario.caminhoEXE() + "x64\\SQLite.Interop.dll";

            if (!Interop.Is64Bit())
            {
                origem = Utilitario.caminhoEXE() + "x86\\SQLite.Interop.dll";
            }

            if (!File.Exists(origem))
            {
                return;
            }

            string destino = Utilitario.caminhoEXE() + "SQLite.Interop.dll";

            if (File.Exists(destino))
            {
                return;
            }

            File.Copy(origem, destino);
        }

        /// <summary>
        /// Any exception here is caught and stored in MsgRetorno rather than thrown. After a failed
        /// construction Transaction stays null, and the transaction methods then report that no
        /// transaction was started.
        /// </summary>
        public MiraVia(string pBaseDados, bool pTransaction)
        {
            try
            {
                CopiaRecursos();
                BaseDados = pBaseDados;
                Conexao_ = new Conexao(pBaseDados);
                Conn = Conexao_.AbreConexao(null);

                // A transaction is begun only on an open connection; otherwise the instance
                // silently runs without one.
                if (pTransaction && Conn.State == ConnectionState.Open)
                    Transaction = Conn.BeginTransaction();
            }
            catch (Exception e)
            {
                MsgRetorno = e.Message;
            }
        }

        /// <summary>
        /// Unlike the other constructor, exceptions propagate to the caller and no transaction is
        /// ever started.
        /// </summary>
        public MiraVia(string pBaseDados)
        {
            CopiaRecursos();
            BaseDados = pBaseDados;
            Conexao_ = new Conexao(pBaseDados);
            Conn = Conexao_.AbreConexao(null);
        }

        /// <summary>
        /// Maps words of an SQL fragment to T's properties. The text is split on spaces, and each
        /// token is compared case-insensitively with the property names. The first matching
        /// property is appended, once per occurrence, in the order the words appear. Example:
        /// "where Id = ?, Nome" gives tokens where, Id, =, "?,", Nome, and the result is [Id,
        /// Nome].
        /// </summary>
        private static List<PropertyInfo> SetParametro(Type t, string pSql)
        {
            string[] campos = pSql.Split(' ');
            PropertyInfo[] props = t.GetProperties();

            // Percorrer a string que contém os campos usados na cláusula where para mapeá-los
            List<PropertyInfo> propsParam = new List<PropertyInfo>();

            for (int j = 0; j < campos.Length; j++)
            {
                // Commas become spaces and are trimmed away, so "Nome," still matches a property
                // named Nome.
                string campo = campos[j].Replace(',', ' ').Trim().ToUpper();

                for (int i = 0; i < props.Length; i++)
                {
                    if (props[i].Name.Trim().ToUpper().Equals(campo))
                    {
                        propsParam.Add(props[i]);
                        // Only the first property with that name is taken for each token.
                        break;
                    }
                }
            }
            return propsParam;
        }

        /// <summary>
        /// Returns null when the table probe fails. Otherwise it builds an ordered query with an
        /// optional row limit. Example: Ordena.Desc, limit 10, pCampo "Id" on type Cliente gives
        /// "select * from Cliente Order by Id Desc Limit 10"; a limit below 1 omits the Limit
        /// clause.
        /// </summary>
        public List<T> ReturnList<T>(Ordena ordem, int limit, string pCampo) where T : new()
        {
            // ExisteTabela runs a COUNT(*) through ExecutExcript, which also resets MsgRetorno.
            if (!ExisteTabela(typeof(T).Name))
            {
                return null;
            }

            List<T> retorno = new List<T>();
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                return null;
            }

            SQLiteCommand comando = Conn.CreateCommand();
            comando.CommandText = $@"select * from {typeof(T).Name} Order by {pCampo}" + (ordem == Ordena.Asc ? " Asc" : " Desc") + (limit < 1 ? "" : " Limit " + limit.ToString());

            // No try block surrounds the read, so query or mapping errors propagate to the caller.
            SQLiteDataReader dr = comando.ExecuteReader();

            while (dr.Read())
            {
                T novoObj = new T();

                PropertyInfo[] props = novoObj.GetType().GetProperties();

                foreach (PropertyInfo t in props)
                {
                    // A property is treated as a column only if the cast succeeds and it has at
                    // least one custom attribute. Undecorated properties keep their default
                    // values.
                    ICollection<object> list = t.GetCustomAttributes() as ICollection<object>;

                    // The attribute test runs first, so the reader is only indexed by name for
                    // decorated properties. Database NULLs leave the property at its default.
                    if (list != null && list.Count > 0 && !dr[t.Name].Equals(DBNull.Value))
                    {
                        // Integer properties go through int.Parse of the text form because SQLite
                        // hands integer columns back as 64-bit values, which SetValue would not
                        // convert to int. Example: 42L becomes "42" and then 42.
                        if (t.PropertyType.ToString().Equals(typeof(int).ToString()))
                        {
                            t.SetValue(novoObj, int.Parse(dr[t.Name].ToString()));
                        }
                        else if (t.PropertyType.ToString().Equals("System.Boolen"))
                        {
                            t.SetValue(novoObj, (bool)dr[t.Name]);
                        }
                        else
                        {
                            // Other values are assigned exactly as the reader returns them, so the
                            // property type must match the reader's type or SetValue throws.
                            t.SetValue(novoObj, dr[t.Name]);
                        }
                    }
                }

                retorno.Add(novoObj);
            }

            return retorno;
        }

        /// <summary>
        /// Condicao must not be null because ToLower is called on it. Text containing "select" in
        /// any case, anywhere, is run as the whole query. Any other text becomes a where clause,
        /// and an empty string selects every row. Example: "Id &gt; 5" with limit 3 on Cliente
        /// gives "select * from Cliente where Id &gt; 5 limit 3".
        /// </summary>
        public List<T> ReturnList<T>(string Condicao, int limit = 0) where T : new()
        {
            List<T> retorno = new List<T>();
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                return null;
            }

            SQLiteCommand comando = Conn.CreateCommand();

            if (Condicao.ToLower().Contains("select"))
            {
                comando.CommandText = Condicao;
            }
            else
            {
                comando.CommandText = $@"select * from {typeof(T).Name}{(string.IsNullOrEmpty(Condicao) ? "" : " where " + Condicao)}{(limit < 1 ? "" : string.Format(" limit {0}", limit))}";
            }

            try
            {
                SQLiteDataReader dr = comando.ExecuteReader();

                while (dr.Read())
                {
                    T novoObj = new T();

                    // Errors while filling a single row are swallowed, and the partly filled
                    // object is still added to the list.
                    try
                    {
                        PropertyInfo[] props = novoObj.GetType().GetProperties();

                        foreach (PropertyInfo t in props)
                        {
                            ICollection<object> list = t.GetCustomAttributes() as ICollection<object>;

                            if (list != null && list.Count > 0 && !dr[t.Name].Equals(DBNull.Value))
                            {
                                if (t.PropertyType.ToString().Equals(typeof(int).ToString()))
                                {
                                    t.SetValue(novoObj, int.Parse(dr[t.Name].ToString()));
                                }
                                else
                                {
                                    t.SetValue(novoObj, dr[t.Name]);
                                }
                            }
                            else if (!dr[t.Name].Equals(DBNull.Value))
                            {
                                if (t.PropertyType.ToString().Equals(typeof(int).ToString()))
                                {
                                    t.SetValue(novoObj, int.Parse(dr[t.Name].ToString()));
                                }
                                else
                                {
                                    t.SetValue(novoObj, dr[t.Name]);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    retorno.Add(novoObj);
                }
            }
            catch (Exception)
            {
                // A failure to run the query or to advance the reader discards all rows read so
                // far and returns null.
                return null;
            }
            return retorno;
        }

        /// <summary>
        /// Reads every row of T's table with the same decorated-property mapping, and without any
        /// try, so errors propagate.
        /// </summary>
        public List<T> ReturnList<T>() where T : new()
        {
            List<T> retorno = new List<T>();
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                return null;
            }

            SQLiteCommand cmd = Conn.CreateCommand();
            cmd.CommandText = $@"select * from {typeof(T).Name}";

            SQLiteDataReader dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                T novoObj = new T();

                PropertyInfo[] props = novoObj.GetType().GetProperties();

                foreach (PropertyInfo t in props)
                {
                    ICollection<object> list = t.GetCustomAttributes() as ICollection<object>;

                    if (list != null && list.Count > 0 && !dr[t.Name].Equals(DBNull.Value))
                    {
                        if (t.PropertyType.ToString().Equals(typeof(int).ToString()))
                        {
                            t.SetValue(novoObj, int.Parse(dr[t.Name].ToString()));
                        }
                        else
                        {
                            t.SetValue(novoObj, dr[t.Name]);
                        }
                    }
                }
                retorno.Add(novoObj);
            }
            return retorno;
        }

        /// <summary>
        /// Returns true only when the query yields at least one row. The open reader is handed back
        /// through dr even when it is empty, and the caller owns it. On an SQLiteException dr stays
        /// null and the message is kept; other exceptions propagate.
        /// </summary>
        public bool ReturnDataReader(string sql, out SQLiteDataReader dr)
        {
            dr = null;
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                return false;
            }

            SQLiteCommand comando = Conn.CreateCommand();
            comando.CommandText = sql;

            try
            {
                dr = comando.ExecuteReader();
                return dr.HasRows;
            }
            catch (SQLiteException e)
            {
                MsgRetorno = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Inserts one row built from the decorated properties, using positional ? placeholders.
        /// Example: decorated Id and Nome on Cliente give "insert into Cliente(Id, Nome) values(?,
        /// ?)", with two parameters added in the same order. Returns the affected-row count, or -1
        /// with MsgRetorno set.
        /// </summary>
        public int Insert<T>(T toInsert)
        {
            MsgRetorno = "";
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                return -1;
            }

            // The connection returned by AbreConexao may be closed, so it is opened before use.
            if (Conn.State == ConnectionState.Closed)
                Conn.Open();



            string colunas = $@"insert into {typeof(T).Name}(";
            string values = "(";
            try
            {
                SQLiteCommand comando = Conn.CreateCommand();
                PropertyInfo[] props = Propriedades(typeof(T));

                if (props.Length > 0)
                {
                    for (int i = 0; i < props.Length; i++)
                    {
                        ICollection<object> list = props[i].GetCustomAttributes() as ICollection<object>;
                        if (list != null && list.Count > 0)
                        {
                            colunas += props[i].Name + ", ";
                            values += $"?, ";
                            // Placeholders are positional, so the order of Parameters.AddWithValue
                            // calls, not the upper-cased names, decides which value fills which ?.
                            comando.Parameters.AddWithValue(props[i].Name.ToUpper(), props[i].GetValue(toInsert, null));
                        }
                    }
                }
                // Each Substring drops the trailing ", " left by the loop. With no decorated
                // property the trimmed text is not valid SQL, and the method ends with -1 through
                // the catch.
                string sql = colunas.Substring(0, colunas.Length - 2) + ") values" + values.Substring(0, values.Length - 2) + ")";
                comando.CommandText = sql;

                return comando.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                MsgRetorno = e.Message;
                return -1;
            }
        }


        /// <summary>
        /// Writes every decorated property, key columns included, into the SET list. condicao is
        /// appended as raw SQL after "where". Example: decorated Id and Nome with condicao "Id = 3"
        /// give "update T set Id=?, Nome=? where Id = 3".
        /// </summary>
        public int Update<T>(T toInsert, string condicao)
        {
            MsgRetorno = "";
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                return -1;
            }

            if (Conn.State == ConnectionState.Closed)
                Conn.Open();

            string colunas = $@"update {typeof(T).Name} set ";

            try
            {
                SQLiteCommand comando = Conn.CreateCommand();
                PropertyInfo[] props = Propriedades(typeof(T));

                if (props.Length > 0)
                {
                    for (int i = 0; i < props.Length; i++)
                    {
                        ICollection<object> list = props[i].GetCustomAttributes() as ICollection<object>;
                        if (list != null && list.Count > 0)
                        {
                            colunas += props[i].Name + "=?, ";
                            comando.Parameters.AddWithValue(props[i].Name.ToUpper(), props[i].GetValue(toInsert, null));
                        }
                    }
                }

                string sql = colunas.Substring(0, colunas.Length - 2) + " where " + condicao;
                comando.CommandText = sql;

                return comando.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                MsgRetorno = e.Message;
                return -1;
            }
        }

        /// <summary>
        /// Updates the row identified by the PK property. Non-key, non-FK decorated properties form
        /// the SET list, and the PK supplies the where clause. Example: Id (PK), Nome and Email
        /// give "update Cliente set Nome=?, Email=? where Id = ?". Returns rows affected or -1.
        /// </summary>
        public int Update<T>(T toInsert)
        {
            MsgRetorno = "";
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                return -1;
            }

            string colunas = $@"update {typeof(T).Name} set ";
            string condicao = "";
            object valorChave = null;

            try
            {
                SQLiteCommand comando = Conn.CreateCommand();
                PropertyInfo[] props = Propriedades(typeof(T));

                if (props.Length > 0)
                {
                    for (int i = 0; i < props.Length; i++)
                    {
                        IEnumerable<Attribute> atributos = props[i].GetCustomAttributes();

                        ICollection<object> list = props[i].GetCustomAttributes() as ICollection<object>;
                        if (list != null && list.Count > 0)
                        {
                            foreach (Attribute v in atributos)
                            {
                                // Each attribute is cast to Tipo, so any other attribute on a
                                // property throws and the method returns -1 through the catch. A
                                // property with several qualifying Tipo attributes adds one SET
                                // entry per attribute.
                                if (((Tipo)v).Chave != Chave.PK && ((Tipo)v).Chave != Chave.Fk)
                                {
                                    colunas += props[i].Name + "=?, ";
                                    comando.Parameters.AddWithValue(props[i].Name.ToUpper(), props[i].GetValue(toInsert, null));
                                }
                            }
                        }

                        foreach (Attribute v in atributos)
                        {
                            // When several properties are marked PK, the last one found overwrites
                            // condicao and valorChave.
                            if (((Tipo)v).Chave == Chave.PK)
                            {
                                condicao = $" where {props[i].Name} = ?";
                                valorChave = props[i].GetValue(toInsert, null);
                            }
                        }
                    }
                }

                // With no PK property condicao is still empty, so the method returns -1 without
                // running anything.
                if (condicao.Length < 5)
                    return -1;

                // The key value is added last because its ? is the last placeholder in the
                // statement, after all the SET values.
                comando.Parameters.AddWithValue("CHAVE_WHERE", valorChave);

                string sql = colunas.Substring(0, colunas.Length - 2) + condicao;
                comando.CommandText = sql;

                return comando.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                MsgRetorno = e.Message;
                return -1;
            }
        }

        /// <summary>
        /// Runs "select * from T where condicao". Every row overwrites retorno, so the last row
        /// read wins. With no rows the result is default(T), which is null for classes. On error
        /// MsgRetorno is set and whatever was built so far is returned.
        /// </summary>
        public T ReturnUniq<T>(string condicao, bool fecharConexão = true) where T : new()
        {
            MsgRetorno = "";
            T retorno = default;
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                return retorno;
            }

            SQLiteCommand comando = Conn.CreateCommand();
            comando.CommandText = $@"select * from {typeof(T).Name} where {condicao}";

            try
            {
                SQLiteDataReader dr = comando.ExecuteReader();
                while (dr.Read())
                {
                    retorno = new T();

                    PropertyInfo[] props = retorno.GetType().GetProperties();

                    foreach (PropertyInfo t in props)
                    {
                        ICollection<object> list = t.GetCustomAttributes() as ICollection<object>;

                        if (list != null && list.Count > 0 && !dr[t.Name].Equals(DBNull.Value))
                        {
                            if (t.PropertyType.ToString().Equals(typeof(int).ToString()))
                            {
                                t.SetValue(retorno, int.Parse(dr[t.Name].ToString()));
                            }
                            else
                            {
                                t.SetValue(retorno, dr[t.Name]);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MsgRetorno = e.Message;
                return retorno;
            }

            return retorno;
        }

        /// <summary>
        /// ExecuteScalar yields the first column of the first row and null when there are no rows,
        /// so the result is true exactly when some row matches. Query errors are swallowed and read
        /// as false.
        /// </summary>
        public bool ExisteDados<T>(string condicao)
        {
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                MsgRetorno = "Erro ao abrir conexão com a base de dados.";
                return false;
            }

            SQLiteCommand comando = Conn.CreateCommand();
            comando.CommandText = $@"select * from {typeof(T).Name} where {condicao}";

            object obj;
            try
            {
                obj = comando.ExecuteScalar();
            }
            catch
            {
                obj = null;
            }

            return obj != null;
        }

        /// <summary>
        /// The table is considered to exist when a COUNT(*) on it runs without error; the count
        /// itself is discarded.
        /// </summary>
        public bool ExisteTabela(string pTabela)
        {
            return ExecutExcript("SELECT COUNT(*) as C FROM " + pTabela);
        }

        public bool ExisteTabela<T>()
        {
            return ExecutExcript("SELECT COUNT(*) as C FROM " + typeof(T).Name);
        }

        /// <summary>
        /// Returns the column maximum, 0 when it cannot be read as an integer, and -1 on connection
        /// or query failure. On an empty table max() is NULL, its text is empty, and TryParse
        /// fails, giving 0. Example: a maximum of 17 gives "17" and then 17.
        /// </summary>
        public int MaxInt<T>(string Campo)
        {
            int retorno = 0;
            MsgRetorno = "";
            try
            {
                Conn = new Conexao(BaseDados).AbreConexao(Conn);

                if (Conn == null)
                {
                    MsgRetorno = "Conexão não aberta.";
                    return -1;
                }

                using (var comando = Conn.CreateCommand())
                {
                    comando.CommandText = $@"Select max({Campo}) from {typeof(T).Name}";

                    object obj = comando.ExecuteScalar();

                    try
                    {
                        if (int.TryParse(obj.ToString(), out _))
                            return int.Parse(obj.ToString());
                    }
                    catch
                    {
                        retorno = 0;
                    }
                }
            }
            catch (Exception e)
            {
                MsgRetorno = e.Message;
                retorno = -1;
            }
            return retorno;
        }

        /// <summary>
        /// Builds and runs CREATE TABLE IF NOT EXISTS from the Tipo attributes on T's properties.
        /// Returns true only when the auto_increment registration and the CREATE statement both
        /// succeed. A referenced FK table that does not exist, or a type with no public properties,
        /// returns false before anything is created.
        /// </summary>
        public bool CriarTabela<T>()
        {
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                return false;
            }

            string trigger;
            string ForeKey;
            bool autoIncrementoRegistrado;
            string campos;
            string Script = @"CREATE TABLE IF NOT EXISTS [" + typeof(T).Name + "](\n";
            List<string> colunas = new List<string>();

            trigger = "";
            ForeKey = "";

            autoIncrementoRegistrado = false;
            campos = "";

            PropertyInfo[] props = Propriedades(typeof(T));

            if (props.Length > 0)
            {
                for (int i = 0; i < props.Length; i++)
                {
                    IEnumerable<Attribute> atributos = props[i].GetCustomAttributes();

                    foreach (Attribute v in atributos)
                    {
                        // An auto-increment Integer column gets a trigger text named TR_ plus the
                        // table name. If several columns qualify, only the last one's trigger is
                        // kept.
                        if (((Tipo)v).Auto == AutoIncremente.sim && ((Tipo)v).Campo == TipoCampo.Integer)
                        {
                            TriggerAutoIncremet trig = new TriggerAutoIncremet();
                            trigger = trig.TriggerAutoIncremet_("TR_" + typeof(T).Name, typeof(T).Name, props[i].Name);
                        }

                        if (((Tipo)v).Chave == Chave.PK)
                        {
                            // Key names collect into the PRIMARY KEY list. Later names are not
                            // upper-cased here, but the list is upper-cased when it is appended to
                            // the script.
                            campos += campos.Length < 1 ? props[i].Name.ToUpper() : "," + props[i].Name;
                            // Column text is "[NAME] type(size)", and Date columns omit the size.
                            // The size is formatted with the invariant culture and its '.'
                            // replaced by ',', so a size that formats as 10.2 is written (10,2).
                            colunas.Add("[" + props[i].Name.ToUpper() + "] " + ((Tipo)v).Campo.ToString().ToLower() + (((Tipo)v).Campo == TipoCampo.Date ? "" : "(" + ((Tipo)v).Tamanho.ToString(CultureInfo.InvariantCulture).Replace('.', ',') + ")") + " NOT NULL");
                        }

                        if (((Tipo)v).Chave == Chave.Fk)
                        {
                            if (string.IsNullOrEmpty(((Tipo)v).TableReference))
                            {
                                MsgRetorno = "Tabela com chave estrangeira, mas não foi informado o nome da tabela referenciada. Verifique os parâmetros.";
                            }

                            // The referenced table must already exist, so tables have to be
                            // created in dependency order. Otherwise CriarTabela fails with
                            // MsgRetorno naming the missing table.
                            if (!ExisteTabela(((Tipo)v).TableReference))
                            {
                                MsgRetorno = "Tabela: " + ((Tipo)v).TableReference + " não existe";
                                return false;
                            }

                            // The separator is added only once ForeKey already holds more than 20
                            // characters, which is true after the first clause. Every clause after
                            // the first is therefore joined with ",\n".
                            ForeKey += (ForeKey.Trim().Length > 20 ? ",\n" : "") + "FOREIGN KEY ([" + props[i].Name.ToUpper() + "]) REFERENCES [" + ((Tipo)v).TableReference + "] ([" + ((Tipo)v).CampoReferencia.ToUpper() + "]) ON DELETE RESTRICT ON UPDATE CASCADE";
                            colunas.Add("[" + props[i].Name.ToUpper() + "] " + ((Tipo)v).Campo.ToString().ToLower() + (((Tipo)v).Campo == TipoCampo.Date ? "" : "(" + ((Tipo)v).Tamanho.ToString(CultureInfo.InvariantCulture).Replace('.', ',') + ") NOT NULL"));
                        }

                        if (((Tipo)v).Chave == Chave.Unique)
                        {
                            colunas.Add("[" + props[i].Name.ToUpper() + "] " + ((Tipo)v).Campo.ToString().ToLower() + (((Tipo)v).Campo == TipoCampo.Date ? "" : "(" + ((Tipo)v).Tamanho.ToString(CultureInfo.InvariantCulture).Replace('.', ',') + ") NOT NULL UNIQUE"));
                        }

                        if (((Tipo)v).Chave == Chave.None)
                        {
                            colunas.Add("[" + props[i].Name.ToUpper() + "] " + ((Tipo)v).Campo.ToString().ToLower() + (((Tipo)v).Campo == TipoCampo.Date ? "" : "(" + ((Tipo)v).Tamanho.ToString(CultureInfo.InvariantCulture).Replace('.', ',') + ")"));
                        }
                    }
                }

                if (colunas.Count > 0)
                {
                    for (int k = 0; k < colunas.Count; k++)
                    {
                        // Columns are joined with ", \n", with no separator after the last one.
                        Script += colunas.Count - 1 != k ? colunas[k] + ", \n" : colunas[k];
                    }
                }

                // A table-name row is registered in auto_increment before the CREATE statement
                // runs. Each call inserts a new row, so creating the same T twice records that
                // name twice.
                autoIncrementoRegistrado = InsertTrigger(typeof(T).Name);

                if (campos.Length > 1)
                {
                    // The PRIMARY KEY clause is added only when at least one PK column was seen.
                    Script += ", \nPRIMARY KEY (" + campos.ToUpper() + ")";
                }

                if (ForeKey.Trim().Length > 20)
                {
                    Script += ", \n" + ForeKey;
                }

                Script += "\n);\n";
            }

            if (autoIncrementoRegistrado)
            {
                if (ExecutExcript(Script))
                {
                    // The trigger runs only after the table exists; its own result does not affect
                    // the returned true.
                    ExecutExcript(trigger);
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Creates the auto_increment bookkeeping table when a COUNT probe on it fails. It then
        /// inserts a row with value 0 for the given table name.
        /// </summary>
        private bool InsertTrigger(string tabela)
        {
            try
            {
                if (!ExecutExcript("select count(*) from auto_increment"))
                {
                    ExecutExcript("CREATE TABLE IF NOT EXISTS auto_increment (value INT, table_name TEXT);");
                }

                ExecutExcript($"insert into auto_increment(value, table_name) values (0,'{tabela}');");

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs any statement as a non-query and discards rows and counts. It returns true when no
        /// exception occurs and false with MsgRetorno set otherwise, which makes it usable as an
        /// existence probe.
        /// </summary>
        public bool ExecutExcript(string pScrypt)
        {
            MsgRetorno = "";
            try
            {
                Conexao cn = new Conexao(BaseDados);
                Conn = cn.AbreConexao(Conn);

                if (Conn == null)
                {
                    MsgRetorno = "Conexão não aberta.\n" + cn.Mensagem;
                    return false;
                }

                using (SQLiteCommand comando = Conn.CreateCommand())
                {
                    comando.CommandText = pScrypt;
                    comando.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception e)
            {
                MsgRetorno = e.Message;
                return false;
            }
        }

        #region Transaction

        /// <summary>
        /// Incremented by failed InsertTransaction and UpdateTransaction calls. Commit rolls back
        /// when it is above zero, and nothing here resets it.
        /// </summary>
        private int CountErro = 0;

        private bool eTransacao => Transaction != null;

        /// <summary>
        /// Returns 0 when no transaction exists, -1 on connection or SQL failure, and otherwise the
        /// affected-row count. Failures increment CountErro so that Commit will roll back. SQL is
        /// built the same way as in Insert.
        /// </summary>
        public int InsertTransaction<T>(T toInsert)
        {
            MsgRetorno = "";

            if (!eTransacao)
            {
                MsgRetorno = "Transação não iniciada!";
                return 0;
            }

            Conexao cn = new Conexao(BaseDados);
            Conn = cn.AbreConexao(Conn);

            if (Conn == null)
            {
                return -1;
            }

            string colunas = $@"insert into {typeof(T).Name}(";
            string values = "(";

            try
            {
                SQLiteCommand comando = Conn.CreateCommand();
                comando.Transaction = Transaction;

                PropertyInfo[] props = Propriedades(typeof(T));

                if (props.Length > 0)
                {
                    for (int i = 0; i < props.Length; i++)
                    {
                        ICollection<object> list = props[i].GetCustomAttributes() as ICollection<object>;
                        if (list != null && list.Count > 0)
                        {
                            colunas += props[i].Name + ", ";
                            values += $"?, ";
                            comando.Parameters.AddWithValue(props[i].Name.ToUpper(), props[i].GetValue(toInsert, null));
                        }
                    }
                }
                string sql = colunas.Substring(0, colunas.Length - 2) + ") values" + values.Substring(0, values.Length - 2) + ")";
                comando.CommandText = sql;

                return comando.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                MsgRetorno = e.Message + "\n" + cn.Mensagem;
                CountErro++;
                return -1;
            }
        }

        /// <summary>
        /// Same SQL construction as Update&lt;T&gt;(T), bound to the transaction, and returns 0
        /// when no transaction exists. A missing PK returns -1 without incrementing CountErro, so
        /// Commit can still commit.
        /// </summary>
        public int UpdateTransaction<T>(T toInsert)
        {

            if (!eTransacao)
            {
                MsgRetorno = "Transação não iniciada!";
                return 0;
            }

            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                return -1;
            }

            string colunas = $@"update {typeof(T).Name} set ";
            string condicao = "";
            object valorChave = null;

            try
            {
                SQLiteCommand comando = Conn.CreateCommand();
                comando.Transaction = Transaction;
                PropertyInfo[] props = Propriedades(typeof(T));

                if (props.Length > 0)
                {
                    for (int i = 0; i < props.Length; i++)
                    {
                        IEnumerable<Attribute> atributos = props[i].GetCustomAttributes();

                        ICollection<object> list = props[i].GetCustomAttributes() as ICollection<object>;
                        if (list != null && list.Count > 0)
                        {
                            foreach (Attribute v in atributos)
                            {
                                if (((Tipo)v).Chave != Chave.PK && ((Tipo)v).Chave != Chave.Fk)
                                {
                                    colunas += props[i].Name + "=?, ";
                                    comando.Parameters.AddWithValue(props[i].Name.ToUpper(), props[i].GetValue(toInsert, null));
                                }
                            }
                        }

                        foreach (Attribute v in atributos)
                        {
                            if (((Tipo)v).Chave == Chave.PK)
                            {
                                condicao = $" where {props[i].Name} = ?";
                                valorChave = props[i].GetValue(toInsert, null);
                            }
                        }
                    }
                }

                // Fewer than five characters means the PK loop never set the where clause.
                if (condicao.Length < 5)
                    return -1;

                comando.Parameters.AddWithValue("CHAVE_WHERE", valorChave);

                string sql = colunas.Substring(0, colunas.Length - 2) + condicao;
                comando.CommandText = sql;

                return comando.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                MsgRetorno = e.Message;
                CountErro++;
                return -1;
            }
        }

        /// <summary>
        /// Unlike the one-argument overload, this returns -1 rather than 0 when no transaction
        /// exists. SQL errors increment CountErro.
        /// </summary>
        public int UpdateTransaction<T>(T toInsert, string condicao)
        {

            MsgRetorno = "Transação não iniciada!";
            if (!eTransacao)
            {
                return -1;
            }

            MsgRetorno = "";
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                return -1;
            }

            string colunas = $@"update {typeof(T).Name} set ";

            try
            {
                SQLiteCommand comando = Conn.CreateCommand();
                comando.Transaction = Transaction;
                PropertyInfo[] props = Propriedades(typeof(T));

                if (props.Length > 0)
                {
                    for (int i = 0; i < props.Length; i++)
                    {
                        ICollection<object> list = props[i].GetCustomAttributes() as ICollection<object>;
                        if (list != null && list.Count > 0)
                        {
                            colunas += props[i].Name + "=?, ";
                            comando.Parameters.AddWithValue(props[i].Name.ToUpper(), props[i].GetValue(toInsert, null));
                        }
                    }
                }

                string sql = colunas.Substring(0, colunas.Length - 2) + " where " + condicao;
                comando.CommandText = sql;

                return comando.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                MsgRetorno = e.Message;
                CountErro++;
                return -1;
            }
        }

        /// <summary>
        /// Returns default(T) when no transaction exists or the connection fails, and the last
        /// matching row otherwise. Query errors propagate and are not counted in CountErro.
        /// </summary>
        public T ReturnUniqtransaction<T>(string condicao) where T : new()
        {
            MsgRetorno = "";
            T retorno = default;

            MsgRetorno = "Transação não iniciada!";
            if (!eTransacao)
            {
                return retorno;
            }

            MsgRetorno = "";
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                return retorno;
            }

            SQLiteCommand comando = Conn.CreateCommand();
            comando.Transaction = Transaction;
            comando.CommandText = $@"select * from {typeof(T).Name} where {condicao}";

            SQLiteDataReader dr = comando.ExecuteReader();
            while (dr.Read())
            {
                retorno = new T();

                PropertyInfo[] props = retorno.GetType().GetProperties();

                foreach (PropertyInfo t in props)
                {
                    ICollection<object> list = t.GetCustomAttributes() as ICollection<object>;

                    if (list != null && list.Count > 0 && !dr[t.Name].Equals(DBNull.Value))
                    {
                        if (t.PropertyType.ToString().Equals(typeof(int).ToString()))
                        {
                            t.SetValue(retorno, int.Parse(dr[t.Name].ToString()));
                        }
                        else
                        {
                            t.SetValue(retorno, dr[t.Name]);
                        }
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Returns true only when at least one row was deleted. SQL errors propagate and are not
        /// counted in CountErro.
        /// </summary>
        public bool Deletatransaction<T>(string condicao) where T : new()
        {
            MsgRetorno = "";

            MsgRetorno = "Transação não iniciada!\n(";
            if (!eTransacao)
            {
                return false;
            }

            MsgRetorno = "";

            Conexao cn = new Conexao(BaseDados);
            Conn = cn.AbreConexao(Conn);

            if (Conn == null)
            {
                MsgRetorno = "Houve um erro: \n" + cn.Mensagem;
                return false;
            }

            SQLiteCommand comando = Conn.CreateCommand();
            comando.Transaction = Transaction;
            comando.CommandText = $@"delete from {typeof(T).Name} where {condicao}";

            return comando.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// There is no transaction guard here, so when Transaction is null the query simply runs
        /// without one. The result follows the same first-row rule as ExisteDados.
        /// </summary>
        public bool ExisteDadostransaction<T>(string condicao)
        {

            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                MsgRetorno = "Erro ao abrir conexão com a base de dados.";
                return false;
            }

            SQLiteCommand comando = Conn.CreateCommand();
            comando.Transaction = Transaction;
            comando.CommandText = $@"select * from {typeof(T).Name} where {condicao}";

            object obj;
            try
            {
                obj = comando.ExecuteScalar();
            }
            catch
            {
                obj = null;
            }

            return obj != null;
        }

        /// <summary>
        /// Condicao must be non-null. Text of more than three characters becomes a where clause,
        /// and anything shorter, such as "", reads the whole table. A failure during reading
        /// returns null instead of a partial list.
        /// </summary>
        public List<T> ReturnListtransactio<T>(string Condicao) where T : new()
        {
            List<T> retorno = new List<T>();
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                return null;
            }

            SQLiteCommand comando = Conn.CreateCommand();
            comando.CommandText = $@"select * from {typeof(T).Name}" + (Condicao.Length > 3 ? " where " + Condicao : "");

            try
            {
                comando.Transaction = Transaction;
                SQLiteDataReader dr = comando.ExecuteReader();

                while (dr.Read())
                {
                    T novoObj = new T();

                    PropertyInfo[] props = novoObj.GetType().GetProperties();

                    foreach (PropertyInfo t in props)
                    {
                        ICollection<object> list = t.GetCustomAttributes() as ICollection<object>;

                        if (list != null && list.Count > 0 && !dr[t.Name].Equals(DBNull.Value))
                        {
                            if (t.PropertyType.ToString().Equals(typeof(int).ToString()))
                            {
                                t.SetValue(novoObj, int.Parse(dr[t.Name].ToString()));
                            }
                            else
                            {
                                t.SetValue(novoObj, dr[t.Name]);
                            }
                        }
                    }
                    retorno.Add(novoObj);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return retorno;
        }

        /// <summary>
        /// Rolls back if any transactional write failed and commits otherwise, then disposes the
        /// transaction. Returns true only after a commit. If commit, rollback or dispose throws,
        /// the message is captured and a second rollback is attempted, with its own errors ignored.
        /// </summary>
        public bool Commit(out string mensagem)
        {
            try
            {
                if (CountErro > 0)
                {
                    Transaction.Rollback();
                }
                else
                {
                    Transaction.Commit();
                }

                // The Transaction field keeps its reference after disposal, so eTransacao still
                // reports true afterwards.
                Transaction.Dispose();

                mensagem = CountErro > 0 ? "Transação desfeita: houve erro em uma das operações." : "Transação realizada com sucesso!";
                return CountErro == 0;
            }
            catch (Exception e)
            {
                mensagem = "Erro:" + e.Message;
            }

            try
            {
                Transaction?.Rollback();
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Rolls back and disposes the transaction whatever CountErro holds. Returns false with the
        /// error text if either step throws.
        /// </summary>
        public bool Rollback(out string mensagem)
        {
            try
            {
                Transaction.Rollback();
                Transaction.Dispose();

                mensagem = "Transação realizada com sucesso!";
                return true;
            }
            catch (Exception e)
            {
                mensagem = "Erro:" + e.Message;
            }

            return false;
        }

        /// <summary>
        /// Computes the maximum the same way as MaxInt, with the same 0 and -1 results.
        /// </summary>
        public int MaxIntTransaction<T>(string Campo)
        {
            int retorno = 0;
            MsgRetorno = "";
            try
            {
                Conn = new Conexao(BaseDados).AbreConexao(Conn);

                if (Conn == null)
                {
                    MsgRetorno = "Conexão não aberta.";
                    return -1;
                }

                using (var comando = Conn.CreateCommand())
                {
                    comando.CommandText = $@"Select max({Campo}) from {typeof(T).Name}";

                    object obj = comando.ExecuteScalar();

                    try
                    {
                        if (int.TryParse(obj.ToString(), out _))
                            return int.Parse(obj.ToString());
                    }
                    catch
                    {
                        retorno = 0;
                    }
                }
            }
            catch (Exception e)
            {
                MsgRetorno = e.Message;
                retorno = -1;
            }
            return retorno;
        }

        #endregion Transaction

        /// <summary>
        /// Returns the first column of the last row read, together with that column's .NET type
        /// name. With no rows it still returns true, and the defaults of 0.0 and "System.String"
        /// remain. Query errors propagate.
        /// </summary>
        public bool RetornaValorUnico(out Object pObjeto, out string tipoCampo, string sql)
        {
            pObjeto = 0.0;
            tipoCampo = typeof(string).ToString();
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                MsgRetorno = "Conexão não aberta.";
                return false;
            }

            SQLiteCommand comando = Conn.CreateCommand();
            comando.CommandText = sql;

            SQLiteDataReader dr = comando.ExecuteReader();
            while (dr.Read())
            {
                tipoCampo = dr.GetFieldType(0).ToString();
                pObjeto = dr.GetValue(0);
            }

            return true;
        }

        /// <summary>
        /// sql is appended as raw text after "where". Returns true only when at least one row was
        /// deleted, and false on zero rows or any error.
        /// </summary>
        public bool Delete<T>(string sql) where T : new()
        {
            MsgRetorno = "";
            try
            {
                Conn = new Conexao(BaseDados).AbreConexao(Conn);

                if (Conn == null)
                {
                    MsgRetorno = "Conexão não aberta.";
                    return false;
                }

                using (var comando = Conn.CreateCommand())
                {
                    comando.CommandText = $@"delete from {typeof(T).Name} where {sql}";
                    return comando.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception e)
            {
                MsgRetorno = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Copies the whole main database into a new file in diretorio, named dados plus a
        /// timestamp. hh is the 12-hour clock, so a backup at 14:05:09 ends in _020509.db. Errors
        /// opening or copying propagate.
        /// </summary>
        public bool Backup(string diretorio)
        {
            Conn = new Conexao(BaseDados).AbreConexao(Conn);

            if (Conn == null)
            {
                MsgRetorno = "Conexão não aberta.";
                return false;
            }

            using (SQLiteConnection dConn = new SQLiteConnection($@"Data Source={diretorio}\dados{DateTime.Now:yyyyMMdd_hhmmss}.db; Version=3;"))
            {
                dConn.Open();
                // A page count of -1 copies all pages in a single step, and the null callback
                // means no progress reporting.
                Conn.BackupDatabase(dConn, "main", "main", -1, null, 0);
            }

            return true;
        }

        /// <summary>
        /// Closes through Conexao_ only when the connection is open, then disposes and clears Conn.
        /// A later call finds Conn null and returns at once.
        /// </summary>
        public void Dispose()
        {
            if (Conn == null)
                return;

            if (Conn.State == ConnectionState.Open)
                Conexao_.FechaConexao(Conn);

            Conn.Dispose();
            Conn = null;
        }
    }
}
