using System;
using System.IO;
using Log;
using MiraVia;

namespace MiraViaExemplo
{
    public class Produto
    {
        [Tipo(TipoCampo.Integer, 11, AutoIncremente.sim, Chave.PK)]
        public int Codigo { get; set; }
        [Tipo(TipoCampo.Varchar, 60)]
        public string Descricao { get; set; }
    }

    /// <summary>
    /// mono MiraViaExemplo.exe [MySQL connection string]: the same steps on SQLite, then on
    /// MariaDB.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string pasta = AppDomain.CurrentDomain.BaseDirectory;
            var log = new Logs(Path.Combine(pasta, "Logs"), "exemplo");
            Directory.CreateDirectory(Path.Combine(pasta, "Logs"));

            string banco = Path.Combine(pasta, "exemplo.db");
            File.Delete(banco);
            IData sqlite = new MiraVia.Sqlite.DataController();
            sqlite.setStringConexao(banco);
            Executa("SQLite", sqlite, log);

            IData mysql = new MiraVia.MySql.DataController();
            mysql.setStringConexao(args.Length > 0 ? args[0] : "Server=127.0.0.1;Database=miravia_test;Uid=miravia;Pwd=miravia;SslMode=Disabled");
            mysql.ExecutExcript("DROP TABLE IF EXISTS Produto");
            Executa("MariaDB", mysql, log);
        }

        static void Executa(string nome, IData db, Logs log)
        {
            db.CriarTabela<Produto>();
            log.Add("Tabela Produto criada", nome, TipoLog.Informacao);
            db.Insert(new Produto { Descricao = "Caneta" });
            db.Insert(new Produto { Descricao = "Caderno" });
            foreach (Produto p in db.ReturnList<Produto>())
                Console.WriteLine($"{nome}: {p.Codigo} {p.Descricao}");

            Produto caderno = db.ReturnUniq<Produto>("CODIGO=2");
            caderno.Descricao = "Caderno 96 folhas";
            db.Update(caderno);
            log.Add("Produto 2 atualizado", nome, TipoLog.Dados);
            Console.WriteLine($"{nome}: {db.ReturnUniq<Produto>("CODIGO=2").Descricao}");
        }
    }
}
