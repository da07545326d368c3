using System;
using System.IO;
using System.Linq;
using MiraVia;
using Xunit;

namespace Tests
{
    public class Cliente
    {
        [Tipo(TipoCampo.Integer, 11, AutoIncremente.sim, Chave.PK)]
        public int Codigo { get; set; }
        [Tipo(TipoCampo.Varchar, 60)]
        public string Nome { get; set; }
        [Tipo(TipoCampo.Varchar, 30)]
        public string Cidade { get; set; }
        [Tipo(TipoCampo.Date)]
        public DateTime Cadastro { get; set; }
    }

    /// <summary>A class whose table is never created, to make a command fail.</summary>
    public class SemTabela
    {
        [Tipo(TipoCampo.Varchar, 10)]
        public string Nome { get; set; }
    }

    /// <summary>Auto-increment key given with a reference, and a foreign key to Cliente.</summary>
    public class Pedido
    {
        [Tipo(TipoCampo.Integer, 11, AutoIncremente.sim, Chave.PK, "", "")]
        public int Numero { get; set; }
        [Tipo(TipoCampo.Integer, 11, Chave.Fk, "Cliente", "CODIGO")]
        public int Cliente { get; set; }
    }

    /// <summary>A table with no key at all.</summary>
    public class Anotacao
    {
        [Tipo(TipoCampo.Varchar, 40)]
        public string Texto { get; set; }
    }

    /// <summary>The IData jobs, run on each back end by the classes below.</summary>
    public abstract class MiraViaTestes
    {
        protected IData db;

        protected abstract dynamic Transacao();

        protected Cliente Novo(string nome, string cidade = "Curitiba") =>
            new Cliente { Nome = nome, Cidade = cidade, Cadastro = new DateTime(2024, 3, 15) };

        [Fact]
        public void CriaTabelaComChaveEAutoIncremento()
        {
            Assert.True(db.ExisteTabela("Cliente"));
            Assert.False(db.ExisteTabela("NaoExiste"));
            Assert.Equal(1, db.Insert(Novo("Ana")));
            Assert.Equal(1, db.Insert(Novo("Bia")));
            var lista = db.ReturnList<Cliente>().OrderBy(c => c.Codigo).ToList();
            Assert.Equal(new[] { 1, 2 }, lista.Select(c => c.Codigo));
            Assert.Equal(new DateTime(2024, 3, 15), lista[0].Cadastro.Date);
        }

        [Fact]
        public void AtualizaPorCondicaoEPorChave()
        {
            db.Insert(Novo("Ana"));
            db.Insert(Novo("Bia"));
            var bia = db.ReturnUniq<Cliente>("NOME='Bia'");
            bia.Cidade = "Londrina";
            Assert.Equal(1, db.Update(bia));
            Assert.Equal("Londrina", db.ReturnUniq<Cliente>("CODIGO=" + bia.Codigo).Cidade);
            Assert.Equal("Curitiba", db.ReturnUniq<Cliente>("NOME='Ana'").Cidade);

            var ana = db.ReturnUniq<Cliente>("NOME='Ana'");
            ana.Nome = "Ana Maria";
            Assert.Equal(1, db.Update(ana, "CODIGO=" + ana.Codigo));
            Assert.NotNull(db.ReturnUniq<Cliente>("NOME='Ana Maria'"));
            Assert.Null(db.ReturnUniq<Cliente>("NOME='Ninguem'"));
        }

        [Fact]
        public void ListasExistenciaMaximoEScript()
        {
            db.Insert(Novo("Ana"));
            db.Insert(Novo("Bia", "Maringa"));
            db.Insert(Novo("Caio", "Maringa"));
            Assert.Equal(3, db.ReturnList<Cliente>().Count);
            Assert.Equal(new[] { "Bia", "Caio" }, db.ReturnList<Cliente>("CIDADE='Maringa'").Select(c => c.Nome).OrderBy(n => n));
            var ultimos = db.ReturnList<Cliente>(Ordena.Desc, 2, "CODIGO");
            Assert.Equal(new[] { 3, 2 }, ultimos.Select(c => c.Codigo));
            Assert.True(db.ExisteDados<Cliente>("NOME='Caio'"));
            Assert.False(db.ExisteDados<Cliente>("NOME='Davi'"));
            Assert.Equal(3, db.MaxInt<Cliente>("CODIGO"));

            Assert.True(db.ExecutExcript("UPDATE Cliente SET CIDADE='Toledo' WHERE NOME='Ana'"));
            Assert.Equal("Toledo", db.ReturnUniq<Cliente>("NOME='Ana'").Cidade);
            Assert.False(db.ExecutExcript("UPDATE TabelaQueNaoExiste SET X=1"));
            Assert.NotEmpty(db.MensagemRetorno());
        }

        [Fact]
        public void ChaveEstrangeiraEAutoIncrementoComReferencia()
        {
            Assert.True(db.CriarTabela<Pedido>(), db.MensagemRetorno());
            db.Insert(Novo("Ana"));
            Assert.Equal(1, db.Insert(new Pedido { Cliente = 1 }));
            Assert.Equal(1, db.Insert(new Pedido { Cliente = 1 }));
            Assert.Equal(new[] { 1, 2 }, db.ReturnList<Pedido>().Select(p => p.Numero).OrderBy(n => n));
            Assert.Equal(-1, db.Insert(new Pedido { Cliente = 99 }));
        }

        [Fact]
        public void TransacaoConfirmadaEDesfeitaAposErro()
        {
            dynamic t = Transacao();
            Assert.Equal(1, (int)t.InsertTransaction(Novo("Ana")));
            Assert.Equal(1, (int)t.InsertTransaction(Novo("Bia")));
            Assert.True((bool)t.Commit(out string mensagem), mensagem);
            Assert.Equal(2, db.ReturnList<Cliente>().Count);

            var ana = db.ReturnUniq<Cliente>("NOME='Ana'");
            ana.Cidade = "Toledo";
            t = Transacao();
            Assert.Equal(1, (int)t.UpdateTransaction(ana, "NOME='Ana'"));
            Assert.True((bool)t.Commit(out mensagem), mensagem);
            Assert.Equal("Toledo", db.ReturnUniq<Cliente>("NOME='Ana'").Cidade);

            t = Transacao();
            t.InsertTransaction(Novo("Caio"));
            Assert.Equal(-1, (int)t.InsertTransaction(new SemTabela { Nome = "x" }));
            Assert.False((bool)t.Commit(out mensagem));
            Assert.False(db.ExisteDados<Cliente>("NOME='Caio'"));
            Assert.Equal(2, db.ReturnList<Cliente>().Count);
        }
    }

    public class MiraViaSqliteTestes : MiraViaTestes, IDisposable
    {
        readonly string pasta = Path.Combine(Path.GetTempPath(), "miravia_" + Guid.NewGuid().ToString("N"));
        string Banco => Path.Combine(pasta, "teste.db");

        public MiraViaSqliteTestes()
        {
            Directory.CreateDirectory(pasta);
            db = new MiraVia.Sqlite.DataController();
            db.setStringConexao(Banco);
            Assert.True(db.CriarTabela<Cliente>(), db.MensagemRetorno());
        }

        protected override dynamic Transacao() => new VelteTec.Sqlite.MiraVia(Banco, true);

        [Fact]
        public void ApagaECopiaABase()
        {
            db.Insert(Novo("Ana"));
            db.Insert(Novo("Bia"));
            var sqlite = new VelteTec.Sqlite.MiraVia(Banco);
            Assert.True(sqlite.Delete<Cliente>("NOME='Ana'"));
            Assert.False(sqlite.Delete<Cliente>("NOME='Ana'"));
            Assert.Single(db.ReturnList<Cliente>());

            string copias = Path.Combine(pasta, "copias");
            Directory.CreateDirectory(copias);
            Assert.True(sqlite.Backup(copias));
            string copia = Directory.GetFiles(copias, "dados*.db").Single();
            var outra = new MiraVia.Sqlite.DataController();
            outra.setStringConexao(copia);
            Assert.Equal("Bia", outra.ReturnList<Cliente>().Single().Nome);
        }

        [Fact]
        public void ValorUnicoECommitSemTransacao()
        {
            db.Insert(Novo("Ana"));
            var sqlite = new VelteTec.Sqlite.MiraVia(Banco);
            Assert.True(sqlite.RetornaValorUnico(out object valor, out string tipo, "select count(*) from Cliente"));
            Assert.Equal(1L, valor);
            Assert.Equal("System.Int64", tipo);
            Assert.False(sqlite.Commit(out string mensagem));
        }

        public void Dispose()
        {
            try { Directory.Delete(pasta, true); } catch { }
        }
    }

    [Collection("MySql")]
    public class MiraViaMySqlTestes : MiraViaTestes
    {
        public static readonly string Conexao = Environment.GetEnvironmentVariable("MIRAVIA_MYSQL")
            ?? "Server=127.0.0.1;Port=3306;Database=miravia_test;Uid=miravia;Pwd=miravia;SslMode=Disabled";

        public MiraViaMySqlTestes()
        {
            db = new MiraVia.MySql.DataController();
            db.setStringConexao(Conexao);
            db.ExecutExcript("DROP TABLE IF EXISTS Pedido, Cliente");
            Assert.True(db.CriarTabela<Cliente>(), db.MensagemRetorno());
        }

        [Fact]
        public void CriaTabelaSemChaveAutoIncrementada()
        {
            db.ExecutExcript("DROP TABLE IF EXISTS Anotacao");
            Assert.True(db.CriarTabela<Anotacao>(), db.MensagemRetorno());
            Assert.Equal(1, db.Insert(new Anotacao { Texto = "sem chave" }));
        }

        protected override dynamic Transacao() => new MiraVia.MySql.Data(Conexao, true);
    }
}
