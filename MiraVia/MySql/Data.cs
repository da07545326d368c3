/*
 * Maps C# types to MySQL tables by reflection. The type name is used as the table name, and every
 * public property that carries at least one custom attribute is treated as a column of the same
 * name. Reads build SELECT text and copy each row into a new T by property name. Writes build
 * INSERT or UPDATE text with parameters named after the upper-cased property names. Key and column
 * details come from a Tipo attribute (Chave, Campo, Tamanho, Auto, TableReference,
 * CampoReferencia), which drives the key-based updates and CriarTabela. Most operations reopen
 * through Conexao.AbreConexao(Conn) and call FechaConexao when done. The transactional variants
 * leave the connection open while Transaction is set, and count their failures in CountErro so
 * that Commit rolls back if any failed. Most failures are reported through MsgRetorno and a -1,
 * false, null or default return rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Runtime;


namespace MiraVia.MySql
{
    /// <summary>
    /// Holds one connection and at most one transaction, so an instance is meant to be used by one
    /// caller at a time: every method reassigns Conn.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Created by the constructors and used only to close connections; opening goes through a
        /// new Conexao built from StringConexao on each call.
        /// </summary>
        Conexao Conexao_;
        MySqlConnection Conn { get; set; }
        /// <summary>
        /// Cleared at the start of most operations and set to the exception text or a fixed message
        /// on failure. Callers read it after a -1, false, null or default result.
        /// </summary>
        public string MsgRetorno { get; private set; } = "";
        MySqlTransaction Transaction { get; set; }
        string StringConexao { get; set; }
        /// <summary>
        /// True only when the constructor was asked for a transaction and the connection was Open
        /// at that moment.
        /// </summary>
        bool eTransacao => Transaction != null;
        /// <summary>
        /// Incremented by each failing InsertTransaction or UpdateTransaction; Commit rolls back
        /// instead of committing whenever it is above zero.
        /// </summary>
        int CountErro = 0;

        /// <summary>
        /// Returns every public property of t with no attribute filter; callers do the filtering.
        /// </summary>
        PropertyInfo [] Propriedades ( Type t )
        {
            return (t.GetProperties());
        }

        /// <summary>
        /// Makes sure MySql.Data.dll sits next to the executable. If it is missing, the first
        /// embedded resource whose name contains that file name is written out. The buffer is one
        /// byte longer than the stream, and exactly Length bytes are read and written, so a
        /// 1000-byte resource gives a 1001-byte buffer and a 1000-byte file. Convert.ToInt32 throws
        /// for a stream longer than int.MaxValue.
        /// </summary>
        void CopiaRecursos()
        {
            string caminhoDll = Util.Utilitario.caminhoEXE() + @"MySql.Data.dll";
            if (!File.Exists(caminhoDll))
            {
                List<string> list = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames().ToList();
                Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream(list.Find(x => x.Contains("MySql.Data.dll")));
                FileStream fl = new FileStream(caminhoDll, FileMode.Create);
                byte[] bfr = new byte[str.Length + 1];
                str.Read(bfr, 0, Convert.ToInt32(str.Length));
                fl.Write(bfr, 0, Convert.ToInt32(bfr.Length - 1));
                fl.Flush();
                fl.Close();
            }
        }


        /// <summary>
        /// Opens the connection and, when pTransaction is true and the connection is Open, begins
        /// the transaction that the *Transaction methods and Commit rely on. Exceptions are not
        /// thrown: they end up in MsgRetorno, so check it after construction. If the transaction
        /// was not begun, eTransacao stays false.
        /// </summary>
        public Data(string stringConexao, bool pTransaction)
        {
            try
            {
                CopiaRecursos();
                Conexao_ = new Conexao(stringConexao);
                Conn = Conexao_.AbreConexao(null);
                if (pTransaction && Conn.State == System.Data.ConnectionState.Open)
                    Transaction = Conn.BeginTransaction();
            }
            catch (Exception ex)
            {
                // Null-conditional because the failure may happen before Conexao_ is assigned, for
                // example while CopiaRecursos is writing the DLL.
                Conexao_?.FechaConexao(Conn);
                MsgRetorno = ex.Message;
            }
        }

        /// <summary>
        /// Same setup without a transaction and without a catch, so any failure propagates to the
        /// caller.
        /// </summary>
        public Data(string stringConexao)
        {
            CopiaRecursos();
            Conexao_ = new Conexao(stringConexao);
            Conn = Conexao_.AbreConexao(null);
        }

        /// <summary>
        /// Splits pSql on single spaces, drops commas, upper-cases each token and adds the first
        /// property whose trimmed, upper-cased name equals it. Results follow token order, and a
        /// repeated token adds the property again. Example: "select Id, Nome from X" gives the
        /// tokens "ID", "NOME", "FROM" and "X", so it returns Id then Nome.
        /// </summary>
        private static List<PropertyInfo> SetParametro ( Type t, string pSql )
        {
            string[] campos = pSql.Split(' ');
            PropertyInfo[] props = t.GetProperties();
            List<PropertyInfo> aPropri = new List<PropertyInfo>();
            for (int j = 0; j < campos.Length; j++)
            {
                string f = campos[j].Replace(',', ' ').Trim().ToUpper();
                for (int i = 0; i < props.Length; i++)
                {
                    if (props[i].Name.Trim().ToUpper().Equals(f))
                    {
                        aPropri.Add(props[i]);
                        break;
                    }
                }
            }
            return aPropri;
        }

        /// <summary>
        /// Returns null when the table probe fails, and otherwise every row ordered by pCampo. A
        /// limit below 1 means no LIMIT clause. The ExisteTabela probe opens and closes the
        /// connection on its own before this method reopens it.
        /// </summary>
        public List<T> ReturnList<T> ( Ordena ordem, int limit, string pCampo ) where T : new ()
        {
            if (!ExisteTabela(typeof(T).Name)) return null;
            List<T> lista = new List<T>();
            Conn = new Conexao(StringConexao).AbreConexao(Conn);

            if (Conn == null) return null;
            MySqlCommand cmd = Conn.CreateCommand();
            // Example: Ordena.Desc, limit 10 and "Id" on type Cliente give "select * from Cliente
            // Order by Id Desc Limit 10"; with limit 0 the Limit part is omitted.
            cmd.CommandText = "select * from " + typeof(T).Name + " Order by " + pCampo + (ordem == Ordena.Asc ? " Asc" : " Desc") + (limit < 1 ? "" : " Limit " + limit.ToString());
            MySqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                T obj = new T();
                // Only attributed properties are filled, and each one reads the column with the
                // same name. A DBNull column leaves the property at its default. Int32 goes
                // through int.Parse of the text form; any other value is assigned as returned, so
                // its runtime type must match the property type.
                foreach (PropertyInfo po in obj.GetType().GetProperties())
                {
                    var atributos = System.Attribute.GetCustomAttributes(po);
                    // The Attribute[] converts to ICollection<object> through array covariance, so
                    // co is non-null and Count is the number of attributes; the test therefore
                    // means "has any custom attribute".
                    ICollection<object> co = atributos as ICollection<object>;
                    if (co != null && co.Count > 0)
                        if (!Object.Equals(reader[po.Name], DBNull.Value))
                        {
                            // The type test compares the type's full name as a string.
                            if (po.PropertyType.ToString().Equals("System.Int32"))
                                po.SetValue(obj, int.Parse(reader[po.Name].ToString()));
                            else if (po.PropertyType.ToString().Equals("System.Boolen"))
                                po.SetValue(obj, (bool)reader[po.Name]);
                            else
                                po.SetValue(obj, reader[po.Name]);
                        }
                }
                lista.Add(obj);
            }
            Conexao_.FechaConexao(Conn);
            return lista;
        }

        /// <summary>
        /// Condicao is appended verbatim after " where ", so it must be a complete SQL predicate
        /// such as "Id &gt; 5". Any exception during reading closes the connection and returns
        /// null, which distinguishes a failure from an empty list; MsgRetorno is not set.
        /// </summary>
        public List<T> ReturnList<T> ( string Condicao ) where T : new ()
        {
            List<T> lista = new List<T>();
            Conn = new Conexao(StringConexao).AbreConexao(Conn);
            if (Conn == null) return null;
            MySqlCommand cmd = Conn.CreateCommand();
            cmd.CommandText = "select * from " + typeof(T).Name + " where " + Condicao;
            try
            {
                MySqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    T obj = new T();
                    foreach (PropertyInfo po in obj.GetType().GetProperties())
                    {
                        var atributos = System.Attribute.GetCustomAttributes(po);
                        ICollection<object> co = atributos as ICollection<object>;
                        if (co != null && co.Count > 0)
                            if (!Object.Equals(reader[po.Name], DBNull.Value))
                            {
                                if (po.PropertyType.ToString().Equals("System.Int32"))
                                    po.SetValue(obj, int.Parse(reader[po.Name].ToString()));
                                else
                                    po.SetValue(obj, reader[po.Name]);
                            }
                    }
                    lista.Add(obj);
                }
            }
            catch
            {
                Conexao_.FechaConexao(Conn);
                return null;
            }
            Conexao_.FechaConexao(Conn);
            return lista;
        }
        /// <summary>
        /// Reads the whole table with the same row mapping. It has no try block, so reader or
        /// conversion errors propagate to the caller.
        /// </summary>
        public List<T> ReturnList<T> () where T : new ()
        {
            List<T> lista = new List<T>();
            Conn = new Conexao(StringConexao).AbreConexao(Conn);
            if (Conn == null) return null;

            MySqlCommand cmd = Conn.CreateCommand();
            cmd.CommandText = "select * from " + typeof(T).Name;
            MySqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                T obj = new T();
                foreach (PropertyInfo po in obj.GetType().GetProperties())
                {
                    var atributos = System.Attribute.GetCustomAttributes(po);
                    ICollection<object> co = atributos as ICollection<object>;
                    if (co != null && co.Count > 0)
                        if (!Object.Equals(reader[po.Name], DBNull.Value))
                        {
                            if (po.PropertyType.ToString().Equals("System.Int32"))
                                po.SetValue(obj, int.Parse(reader[po.Name].ToString()));
                            else
                                po.SetValue(obj, reader[po.Name]);
                        }
                }
                lista.Add(obj);
            }
            Conexao_.FechaConexao(Conn);
            return lista;
        }

        public int Insert<T>(T toInsert)
        {
            MsgRetorno = "";
            Conn = new Conexao(StringConexao).AbreConexao(Conn);
            if (Conn == null) return -1;
            // Opens explicitly when AbreConexao hands back a closed connection.
            if (Conn.State == System.Data.ConnectionState.Closed) Conn.Open();
            string query = "insert into " + typeof(T).Name + "(";
            string values = "(";
            try
            {
                MySqlCommand cmd = Conn.CreateCommand();
                PropertyInfo[] props = Propriedades(typeof(T));
                if (props.Length > 0)
                {
                    for (int i = 0; i < props.Length; i++)
                    {
                        var atributos = System.Attribute.GetCustomAttributes(props[i]);
                        ICollection<object> co = atributos as ICollection<object>;
                        if (co != null && co.Count > 0)
                        {      
                            query += props[i].Name + ", ";
                            values += "@"+props[i].Name.ToUpper() + ", ";
                            cmd.Parameters.AddWithValue(props[i].Name.ToUpper(), props[i].GetValue(toInsert));
                        }
                    }
                }
                // Substring(Length - 2) removes the trailing ", " left by the loop from both the
                // column list and the value list.
                var queryCompleta = query.Substring(0, query.Length - 2) + ")values" +values.Substring(0, values.Length - 2)+");";
                cmd.CommandText = queryCompleta;
                int result = cmd.ExecuteNonQuery();
                Conexao_.FechaConexao(Conn);
                return result;
            }
            catch (Exception ex)
            {
                MsgRetorno = ex.Message;
                Conexao_.FechaConexao(Conn);
                return -1;
            }
        }


        public int Update<T>(T toInsert, string condicao)
        {
            MsgRetorno = "";
            Conn = new Conexao(StringConexao).AbreConexao(Conn);
            if (Conn == null) return -1;
            if (Conn.State == System.Data.ConnectionState.Closed) Conn.Open();
            string query = "update " + typeof(T).Name + " set ";

            try
            {
                MySqlCommand cmd = Conn.CreateCommand();
                PropertyInfo[] props = Propriedades(typeof(T));

                if (props.Length > 0)
                {   
                    for (int i = 0; i < props.Length; i++)
                    {
                        var atributos = System.Attribute.GetCustomAttributes(props[i]);
                        ICollection<object> co = atributos as ICollection<object>;
                        if (co != null && co.Count > 0)
                        {
                            query += props[i].Name + "=@" + props[i].Name.ToUpper() + ", ";
                            cmd.Parameters.AddWithValue(props[i].Name.ToUpper(), props[i].GetValue(toInsert));
                        }
                    }
                }
                var queryCompleta = query.Substring(0, query.Length - 2) + " where "+condicao;
                cmd.CommandText = queryCompleta;
                int result = cmd.ExecuteNonQuery();
                Conexao_.FechaConexao(Conn);
                return result;
            }
            catch (Exception ex)
            {
                MsgRetorno = ex.Message;
                Conexao_.FechaConexao(Conn);
                return -1;
            }
        }

        public int Update<T>(T toInsert)
        {
            MsgRetorno = "";
            Conn = new Conexao(StringConexao).AbreConexao(Conn);
            if (Conn == null) return -1;           
            string query = "update " + typeof(T).Name + " set ";
            string queryWhere = "";

            try
            {
                MySqlCommand cmd = Conn.CreateCommand();
                PropertyInfo[] props = Propriedades(typeof(T));

                if (props.Length > 0)
                {
                    for (int i = 0; i < props.Length; i++)
                    {
                        var atributos = System.Attribute.GetCustomAttributes(props[i]);
                        ICollection<object> co = atributos as ICollection<object>;
                        if (co != null && co.Count > 0)
                        {
                            IEnumerable<Attribute> att = System.Attribute.GetCustomAttributes(props[i]);
                            // The foreach casts every attribute to Tipo, so a property carrying
                            // any other attribute type throws InvalidCastException, which the
                            // catch turns into -1.
                            foreach (Tipo tp in att)
                            {
                                if (tp.Chave != Chave.PK && tp.Chave != Chave.Fk)
                                {
                                    query += props[i].Name + "=@" + props[i].Name.ToUpper() + ", ";
                                    cmd.Parameters.AddWithValue(props[i].Name.ToUpper(), props[i].GetValue(toInsert));
                                }
                            }
                        }

                        IEnumerable<Attribute> att1 = System.Attribute.GetCustomAttributes(props[i]);
                        // Runs for every property, attributed or not. If several properties are
                        // PK, the last one overwrites queryWhere, while each keeps its own PK_
                        // parameter.
                        foreach (Tipo tp in att1)
                        {
                            if (tp.Chave == Chave.PK)
                            {
                                // The PK_ prefix keeps the key parameter separate from any SET
                                // parameter of the same property name.
                                queryWhere = string.Format(" where {0} = @PK_{1}", props[i].Name, props[i].Name.ToUpper());
                                if (!cmd.Parameters.Contains("PK_" + props[i].Name.ToUpper()))
                                    cmd.Parameters.AddWithValue("PK_" + props[i].Name.ToUpper(), props[i].GetValue(toInsert));
                            }
                        }


                    }
                }

                // queryWhere is empty when no PK was found, so this returns -1 without touching
                // the table or setting MsgRetorno.
                if (queryWhere.Length < 5)
                {
                    Conexao_.FechaConexao(Conn);
                    return -1;
                }
                var queryCompleta = query.Substring(0, query.Length - 2) + queryWhere;
                cmd.CommandText = queryCompleta;
                int result = cmd.ExecuteNonQuery();
                Conexao_.FechaConexao(Conn);
                return result;
            }
            catch (Exception ex)
            {
                MsgRetorno = ex.Message;
                Conexao_.FechaConexao(Conn);
                return -1;
            }
        }
        
        /// <summary>
        /// Every matching row overwrites obj, so the last row read is returned. With no match the
        /// result is default(T), which is null for classes. On an error the message is stored and
        /// obj is returned as it stood, possibly partly filled.
        /// </summary>
        public T ReturnUniq<T> ( string condicao ) where T: new ()
        {
            MsgRetorno = "";
            T obj = default(T);
            Conn = new Conexao(StringConexao).AbreConexao(Conn);
            if (Conn == null) return obj;
            MySqlCommand cmd = Conn.CreateCommand();
            cmd.CommandText = "select * from " + typeof(T).Name + " where " + condicao;
            try
            {
                MySqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    obj = new T();
                    foreach (PropertyInfo po in obj.GetType().GetProperties())
                    {
                        var atributos = System.Attribute.GetCustomAttributes(po);
                        ICollection<object> co = atributos as ICollection<object>;
                        if (co != null && co.Count > 0)
                            if (!Object.Equals(reader[po.Name], DBNull.Value))
                            {
                                if (po.PropertyType.ToString().Equals("System.Int32"))
                                    po.SetValue(obj, int.Parse(reader[po.Name].ToString()));
                                else
                                    po.SetValue(obj, reader[po.Name]);
                            }
                    }                   
                }
            }
            catch (Exception ex)
            {
                MsgRetorno = ex.Message;
                Conexao_.FechaConexao(Conn);
                return obj;
            }
            Conexao_.FechaConexao(Conn);
            return obj;
        }



        /// <summary>
        /// ExecuteScalar yields null when no row matches, so the result is true exactly when at
        /// least one row satisfies condicao. A query error is swallowed and reported as false
        /// without a message.
        /// </summary>
        public bool ExisteDados<T>(string condicao)
        {
            Conn = new Conexao(StringConexao).AbreConexao(Conn);

            if (Conn == null)
            {
                MsgRetorno = "Erro ao abrir conexão com a base de dados.";
                return false;
            }
            MySqlCommand cmd = Conn.CreateCommand();
            cmd.CommandText = "select * from " + typeof(T).Name + " where " + condicao;
            object cont = null;
            try
            {
                cont = cmd.ExecuteScalar();
            }
            catch
            {
                cont = null;
            }
            Conexao_.FechaConexao(Conn);
            return cont != null;
        }

        /// <summary>
        /// True when a COUNT(*) on the table runs without a MySqlException; the count itself is
        /// ignored, so an empty table still counts as existing.
        /// </summary>
        public bool ExisteTabela<T>()
        {
            return ExecutExcript("SELECT COUNT(*) as C FROM " + typeof(T).Name);
        }

        /// <summary>
        /// Same probe by name, used for tables referenced by foreign keys and by the ordered
        /// ReturnList.
        /// </summary>
        public bool ExisteTabela(string name)
        {
            return ExecutExcript("SELECT COUNT(*) as C FROM " + name);
        }

       

        /// <summary>
        /// Returns MAX(Campo) as an int. On an empty table MAX yields NULL, whose text is empty, so
        /// TryParse fails and 0 is returned. A non-integer maximum such as 41.5 also gives 0, while
        /// 41 gives 41. Connection or query failures give -1 with MsgRetorno set.
        /// </summary>
        public int MaxInt<T>(string Campo)
        {
            int maxInt = 0;
            MsgRetorno = "";
            try
            {
                Conn = new Conexao(StringConexao).AbreConexao(Conn);
                if (Conn == null)
                {
                    MsgRetorno = "Conexão não aberta.";
                    return -1;
                }

                using (MySqlCommand cmd = Conn.CreateCommand())
                {
                    cmd.CommandText = @"Select max(" + Campo + ") from " + typeof(T).Name;
                    object dado = cmd.ExecuteScalar();
                    Conexao_.FechaConexao(Conn);
                    try
                    {
                        int n;
                        if (int.TryParse(dado.ToString(), out n))
                            return int.Parse(dado.ToString());
                    }
                    catch
                    {
                        maxInt = 0;
                    }
                }

            }
            catch (Exception ex)
            {
                MsgRetorno = ex.Message;
                maxInt = -1;               
            }
            finally
            {
                Conexao_.FechaConexao(Conn);
            }
            return maxInt;
        }

        /// <summary>
        /// Generates and runs CREATE TABLE IF NOT EXISTS from each property's Tipo attributes. Each
        /// column is the upper-cased name plus the lower-cased TipoCampo name, with (Tamanho)
        /// appended except for Date and Bool. Tamanho is formatted invariantly and '.' is replaced
        /// by ',', so a size of 10.2 becomes "(10,2)". PK columns get PRIMARY KEY, Fk columns add a
        /// FOREIGN KEY clause, and an auto-increment integer PK also gets a trigger.
        /// </summary>
        public bool CriarTabela<T>()
        {         
            Conn = new Conexao(StringConexao).AbreConexao(Conn);       
            if (Conn == null)
            {
                return false;
            }
            string trigger = "";
            string fk = "";
            string script = @"CREATE TABLE IF NOT EXISTS " + typeof(T).Name + "(\n";
            List<string> campos = new List<string>();
            PropertyInfo[] props = Propriedades(typeof(T));
            if (props.Length > 0)
            {
                for (int i = 0; i < props.Length; i++)
                {
                    IEnumerable<Attribute> att = System.Attribute.GetCustomAttributes(props[i]);
                    // Every attribute is cast to Tipo, so any other attribute on a property throws
                    // here.
                    foreach( Tipo tp in att)
                    {
                        if (tp.Chave == Chave.PK)
                        {
                            if (tp.Auto == AutoIncremente.sim && tp.Campo == TipoCampo.Integer)
                            {
                                trigger = new TriggerAutoIncremet().TriggerAutoIncremet_("TR_"+typeof(T).Name, typeof(T).Name, props[i].Name);
                            }
                            campos.Add(props[i].Name.ToUpper()+" "+tp.Campo.ToString().ToLower()+
                                (tp.Campo == TipoCampo.Date || tp.Campo == TipoCampo.Bool ? "" :"("+tp.Tamanho.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',')+")")+" PRIMARY KEY");
                        }
                        if (tp.Chave == Chave.Fk)
                        {
                            if (string.IsNullOrEmpty(tp.TableReference))
                                MsgRetorno = "Tabela com chave estrangeira, mas não foi informado o nome da tabela referenciada. Verifique os parâmetros.";
                            // A referenced table that cannot be probed stops creation with false
                            // before any SQL is run.
                            if (!ExisteTabela(tp.TableReference)){
                                MsgRetorno = "Tabela: " + tp.TableReference+ " não existe";
                                return false;
                            }
                            // Each FOREIGN KEY clause is far longer than 20 characters, so the
                            // ",\n" separator is added only once a first clause is already
                            // present.
                            fk = fk+((fk.Trim().Length > 20) ? ",\n" : "")+"FOREIGN KEY (" + props[i].Name.ToUpper() + ") REFERENCES " + tp.TableReference +" (" + tp.CampoReferencia + ")";
                            campos.Add(props[i].Name.ToUpper()+" " + tp.Campo.ToString().ToLower() +
                                (tp.Campo == TipoCampo.Date || tp.Campo == TipoCampo.Bool ? "" : "("+tp.Tamanho.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',')+")"));
                        }
                        if (tp.Chave == Chave.None)
                        {
                            campos.Add(props[i].Name.ToUpper()+" " + tp.Campo.ToString().ToLower() +
                                (tp.Campo == TipoCampo.Date || tp.Campo == TipoCampo.Bool ? "" : "("+tp.Tamanho.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',')+")"));
                        }
                    }
                }
                if (campos.Count > 0)
                {
                    for (int i = 0; i < campos.Count; i++)
                    {
                        // Joins the columns with ", \n", leaving the separator off after the last
                        // one.
                        script = campos.Count - 1 != i ? script + campos[i] + ", \n" : script + campos[i];
                    }
                }

                // fk is longer than 20 characters only if at least one clause was built, so the
                // constraints are appended only when foreign keys exist.
                if (fk.Trim().Length>20)
                    script = script + ", \n" + fk;
                // InnoDB is the MySQL engine that enforces FOREIGN KEY constraints.
                script = script + "\n)engine InnoDB;\n";                
            }
           
            // The trigger runs only after the table script succeeds. The trigger's own result is
            // ignored, so the return value reflects table creation alone.
            bool result =  ExecutExcript(script);
            if (!result) return false;
            if (trigger != "")
               ExecutExcript(trigger);
            return result;
        }

        /// <summary>
        /// Ensures an auto_increment table exists, using the failure of a count query as the
        /// "missing" signal, and then registers tabela with a starting value of 0. ExecutExcript
        /// reports failures as false instead of throwing, so this returns true even when the insert
        /// fails.
        /// </summary>
        private bool InsertTrigger(string tabela)
        {
            try
            {
                if (!ExecutExcript("select count(*) from auto_increment"))
                {
                    ExecutExcript("CREATE TABLE IF NOT EXISTS auto_increment (value INT, table_name TEXT);");
                }
                ExecutExcript("insert into auto_increment(value, table_name) values (0,'" + tabela + "');");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs one statement with ExecuteNonQuery and returns true on success. It serves both as
        /// the executor for DDL and as an existence probe. Only MySqlException is caught (message
        /// stored, connection closed); other exceptions propagate.
        /// </summary>
        public bool ExecutExcript(string pScrypt)
        {
            MsgRetorno = "";
            try
            {
                Conn = new Conexao(StringConexao).AbreConexao(Conn);
                if (Conn == null)
                {
                    MsgRetorno = "Conexão não aberta.";
                    return false;
                }

                using (MySqlCommand cmd = Conn.CreateCommand())
                {
                    cmd.CommandText = pScrypt;
                    cmd.ExecuteNonQuery();
                    Conexao_.FechaConexao(Conn);
                    return true;
                }
            }
            catch (MySqlException ex)
            {
                MsgRetorno = ex.Message;
                Conexao_.FechaConexao(Conn);
                return false;
            }
        }

        /// <summary>
        /// Requires an active transaction and returns 0 with a message otherwise. The insert uses
        /// positional "?" placeholders, so the parameters must be added in column order, as the
        /// loop does. Example: "insert into Cliente(Id, Nome) values(?, ?)". A failure returns -1
        /// and increments CountErro so that Commit will roll back.
        /// </summary>
        public int InsertTransaction<T> ( T toInsert )
        {
            MsgRetorno = "";
            if (!eTransacao)
            {
                MsgRetorno = "Transação não iniciada!";
                return 0;
            }
            Conn = new Conexao(StringConexao).AbreConexao(Conn);
            if (Conn == null) return -1;
            string query = "insert into " + typeof(T).Name + "(";
            string values = "(";
            try
            {
                MySqlCommand cmd = Conn.CreateCommand();
                cmd.Transaction = Transaction;
                PropertyInfo[] props = Propriedades(typeof(T));
                if (props.Length > 0)
                {
                    for (int i = 0; i < props.Length; i++)
                    {
                        var atributos = System.Attribute.GetCustomAttributes(props[i]);
                        ICollection<object> co = atributos as ICollection<object>;
                        if (co != null && co.Count > 0)
                        {     
                            query += props[i].Name + ", ";
                            values += "?, ";
                            cmd.Parameters.AddWithValue(props[i].Name.ToUpper(), props[i].GetValue(toInsert));
                        }
                    }
                }
                var queryCompleta = query.Substring(0, query.Length - 2) + ") values" +values.Substring(0, values.Length - 2)+")";
                cmd.CommandText = queryCompleta;
                int result = cmd.ExecuteNonQuery();
                // The connection stays open while a transaction exists, because the transaction is
                // bound to it.
                if (Transaction == null) Conexao_.FechaConexao(Conn);
                return result;
            }
            catch (Exception ex)
            {
                if (Transaction == null) Conexao_.FechaConexao(Conn);
                MsgRetorno = ex.Message;
                CountErro += 1;
                return -1;
            }
        }

        /// <summary>
        /// PK-based update enlisted in the transaction, with the same SET and WHERE rules as
        /// Update(T). It returns 0 without a transaction. A missing PK returns -1 without counting
        /// an error, while an execution failure does count.
        /// </summary>
        public int UpdateTransaction<T>(T toInsert )
        {
            if (!eTransacao)
            {
                MsgRetorno = "Transação não iniciada!";
                return 0;
            }
            Conn = new Conexao(StringConexao).AbreConexao(Conn);
            if (Conn == null) return -1;
            string query = "update " + typeof(T).Name + " set ";
            string queryWhere = "";
            try
            {
                MySqlCommand cmd = Conn.CreateCommand();
                cmd.Transaction = Transaction;
                PropertyInfo[] props = Propriedades(typeof(T));

                if (props.Length > 0)
                {
                    for (int i = 0; i < props.Length; i++)
                    {
                        var atributos = System.Attribute.GetCustomAttributes(props[i]);
                        ICollection<object> co = atributos as ICollection<object>;

                        if (co != null && co.Count > 0)
                        {
                            IEnumerable<Attribute> att = System.Attribute.GetCustomAttributes(props[i]);
                            foreach (Tipo tp in att)
                            {
                                if (tp.Chave != Chave.PK && tp.Chave != Chave.Fk)
                                {
                                    query += props[i].Name + "=@" + props[i].Name.ToUpper() + ", ";
                                    cmd.Parameters.AddWithValue(props[i].Name.ToUpper(), props[i].GetValue(toInsert));
                                }
                            }
                        }


                        IEnumerable<Attribute> att1 = System.Attribute.GetCustomAttributes(props[i]);
                        foreach (Tipo tp in att1)
                        {
                            if (tp.Chave == Chave.PK)
                            {
                                queryWhere = string.Format(" where {0} = @PK_{1}", props[i].Name, props[i].Name.ToUpper());
                                if (!cmd.Parameters.Contains("PK_" + props[i].Name.ToUpper()))
                                    cmd.Parameters.AddWithValue("PK_" + props[i].Name.ToUpper(), props[i].GetValue(toInsert));
                            }
                        }

                    }
                }

                if (queryWhere.Length < 5)
                {
                    if (Transaction == null) Conexao_.FechaConexao(Conn);
                    return -1;
                }
                var queryCompleta = query.Substring(0, query.Length - 2) + queryWhere;
                cmd.CommandText = queryCompleta;
                int result = cmd.ExecuteNonQuery();
                if (Transaction == null) Conexao_.FechaConexao(Conn);
                return result;
            }
            catch (Exception ex)
            {           
                if (Transaction == null) Conexao_.FechaConexao(Conn);
                MsgRetorno = ex.Message;
                CountErro += 1;
                return -1;
            }
        }

        /// <summary>
        /// MsgRetorno is preset to the "not started" text and cleared only once a transaction is
        /// confirmed. Unlike the other transactional methods, a missing transaction returns -1
        /// here.
        /// </summary>
        public int UpdateTransaction<T> (T toInsert, string condicao)
        {
            MsgRetorno = "Transação não iniciada!";
            if (!eTransacao)
            {
                return -1;
            }
            MsgRetorno = "";
            Conn = new Conexao(StringConexao).AbreConexao(Conn);
            if (Conn == null) return -1;
            string query = "update " + typeof(T).Name + " set ";

            try
            {
                MySqlCommand cmd = Conn.CreateCommand();
                cmd.Transaction = Transaction;
                PropertyInfo[] props = Propriedades(typeof(T));

                if (props.Length > 0)
                {         
                    for (int i = 0; i < props.Length; i++)
                    {
                        var atributos = System.Attribute.GetCustomAttributes(props[i]);
                        ICollection<object> co = atributos as ICollection<object>;
                        if (co != null && co.Count > 0)
                        {
                            query += props[i].Name + "=@" + props[i].Name.ToUpper() + ", ";
                            cmd.Parameters.AddWithValue(props[i].Name.ToUpper(), props[i].GetValue(toInsert));
                        }
                    }
                }
                var queryCompleta = query.Substring(0, query.Length - 2) + " where " + condicao;
                cmd.CommandText = queryCompleta;
                int result = cmd.ExecuteNonQuery();
                if (Transaction == null) Conexao_.FechaConexao(Conn);
                return result;
            }
            catch (Exception ex)
            {
                if (Transaction == null) Conexao_.FechaConexao(Conn);
                MsgRetorno = ex.Message;
                CountErro += 1;
                return -1;
            }
        }

        /// <summary>
        /// Reads inside the transaction, so it sees rows written earlier in the same transaction.
        /// As in ReturnUniq, the last matching row wins. There is no catch, so errors propagate and
        /// do not add to CountErro.
        /// </summary>
        public T ReturnUniqtransaction<T>(string condicao) where T : new()
        {
            MsgRetorno = "";
            T obj = default(T);
            MsgRetorno = "Transação não iniciada!";
            if (!eTransacao)
            {
                return obj;
            }
            MsgRetorno = "";
            Conn = new Conexao(StringConexao).AbreConexao(Conn);
            if (Conn == null) return obj;

            MySqlCommand cmd = Conn.CreateCommand();
            cmd.Transaction = Transaction;
            cmd.CommandText = "select * from " + typeof(T).Name + " where " + condicao;
            MySqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                obj = new T();
                foreach (PropertyInfo po in obj.GetType().GetProperties())
                {
                    var atributos = System.Attribute.GetCustomAttributes(po);
                    ICollection<object> co = atributos as ICollection<object>;
                    if (co != null && co.Count > 0)
                        if (!Object.Equals(reader[po.Name], DBNull.Value))
                        {
                            if (po.PropertyType.ToString().Equals("System.Int32"))
                                po.SetValue(obj, int.Parse(reader[po.Name].ToString()));
                            else
                                po.SetValue(obj, reader[po.Name]);
                        }
                }
            }
            if (Transaction == null) Conexao_.FechaConexao(Conn);
            return obj;
        }

        /// <summary>
        /// Rolls back if any counted operation failed and commits otherwise. It then disposes the
        /// transaction and closes the connection, returning true only for a clean commit. Without a
        /// transaction, Transaction is null, the resulting exception is caught, and it returns
        /// false with an "Erro:" message.
        /// </summary>
        public bool Commit(out string mensagem)
        {
            try
            {
                if (CountErro > 0)
                    Transaction.Rollback();
                else
                    Transaction.Commit();
                Transaction.Dispose();
                Conexao_.FechaConexao(Conn);
                mensagem = CountErro > 0 ? "Transação desfeita: houve erro em uma das operações." : "Transação realizada com sucesso!";
                return CountErro == 0;
            }
            catch (Exception ex)
            {
                mensagem = "Erro:" + ex.Message;
                return false;
            }
            finally
            {
                Conexao_.FechaConexao(Conn);
            }
        }

        /// <summary>
        /// Same MAX parsing as MaxInt: 0 for an empty table or a non-integer maximum, and -1 with a
        /// message on failure. The connection is closed only when no transaction is active, so
        /// later transactional calls can keep using it.
        /// </summary>
        public int MaxIntTransaction<T> (string Campo)
        {
            int maxInt = 0;
            MsgRetorno = "";
            try
            {
                Conn = new Conexao(StringConexao).AbreConexao(Conn);
                if (Conn == null)
                {
                    MsgRetorno = "Conexão não aberta.";
                    return -1;
                }
                using (MySqlCommand cmd = Conn.CreateCommand())
                {
                    cmd.CommandText = @"Select max(" + Campo + ") from " + typeof(T).Name;
                    object dado = cmd.ExecuteScalar();
                    try
                    {
                        int n;
                        if (int.TryParse(dado.ToString(), out n))
                            return int.Parse(dado.ToString());
                    }
                    catch
                    {
                        maxInt = 0;
                    }
                }

            }
            catch (Exception ex)
            {
                if (Transaction == null) Conexao_.FechaConexao(Conn);
                MsgRetorno = ex.Message;
                maxInt = -1;          
            }
            if (Transaction == null) Conexao_.FechaConexao(Conn);
            return maxInt;
        }
    }



    #region Trigger
    /// <summary>
    /// Builds the text of a BEFORE INSERT trigger that sets the key column to the table's current
    /// maximum plus 1, or to 1 when the table is empty. Example: ("TR_Cliente", "Cliente", "Id")
    /// gives a trigger TR_Cliente that sets new.Id from max(Cliente.Id). CriarTabela sends the text
    /// as a single command, so no DELIMITER statement is used.
    /// </summary>
    class TriggerAutoIncremet
    {

        /// <summary>
        /// Holds the most recently generated trigger text, which is also the return value.
        /// </summary>
        string query;
        internal string TriggerAutoIncremet_(string nomeTrigger, string tabela, string campo)
        {
            query = "CREATE TRIGGER "+nomeTrigger+" \n"+
                    "before INSERT ON "+ tabela +" \n"+
                    "   FOR EACH ROW \n"+
                    "   BEGIN \n"+
                    "    declare count int default 1; \n"+
                    "    select max("+ tabela+"." +campo+") from "+tabela+" into count; \n"+
                    "    if count is null then \n"+
                    "       set new." +campo+" = 1; \n"+
                    "    else \n"+
                    "       set new." +campo+" = count + 1; \n"+
                    "    end if; \n"+
                    " END;\n";

            return query;
        }
             

    }
    #endregion
}
