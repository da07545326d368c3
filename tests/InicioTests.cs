using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DaldaLia.exe started as its users start it.
    /// </summary>
    public class InicioTestes
    {
        public InicioTestes()
        {
            Ambiente.Prepara();
        }

        [Fact]
        public void DaldaLiaExeImprimeEmPdfERegistra()
        {
            string pasta = Programa.Pasta();
            try
            {
                Assert.Equal(0, Programa.Executa(pasta, "DaldaLia.exe", 120, Ambiente.Dados("nfce.xml"), "pdf"));
                string pdf = Path.Combine(Ambiente.Pasta, "nfcedanfe", "202403", "000000056-2-danfe.pdf");
                Assert.Contains("Cafe torrado 500g", ImpressaoTestes.TextoPdf(pdf));
                var db = new MiraVia.Sqlite.DataController();
                db.setStringConexao(Path.Combine(pasta, "Data", "VelteTec.DB"));
                Assert.True(db.ExisteDados<DaldaLia.Model.IMPRESSO>("NUMERO='000000056'"));
                Assert.True(File.Exists(Path.Combine(pasta, "Emails", "Enviar", "000000056-2-danfe.proc")));
            }
            finally
            {
                Programa.Encerra(pasta);
            }
        }
    }
}
