using System;
using System.IO;
using Util;
using Xunit;

namespace Tests
{
    public class UtilTestes
    {
        [Fact]
        public void CriptografiaIdaEVoltaEChaveErrada()
        {
            string cifrado = Utilitario.geraCriptografia("chave1", "senha ção <x>");
            Assert.NotEqual("senha ção <x>", cifrado);
            Assert.Equal("senha ção <x>", Utilitario.geraDescriptografia("chave1", cifrado));
            Assert.Equal("", Utilitario.geraDescriptografia("chave1", Utilitario.geraCriptografia("chave1", null)));
            string errado = null;
            try { errado = Utilitario.geraDescriptografia("chave2", cifrado); } catch (System.Security.Cryptography.CryptographicException) { }
            Assert.NotEqual("senha ção <x>", errado);
        }

        [Theory]
        [InlineData("##.###.###/####-##", "12345678000195", "12.345.678/0001-95")]
        [InlineData("#####-###", "80010", "80010")]
        [InlineData("(##)####-####", "4133334444", "(41)3333-4444")]
        [InlineData("###.###.###", null, "")]
        public void FormataString(string mascara, string valor, string esperado)
        {
            Assert.Equal(esperado, Utilitario.FormataString(mascara, valor));
        }

        [Fact]
        public void RemoveCaracterMantemSoDigitos()
        {
            Assert.Equal("12345678000195", Utilitario.removeCaracter("12.345.678/0001-95"));
            Assert.Null(Utilitario.removeCaracter(null));
            Assert.Equal("", Utilitario.removeCaracter(""));
        }
    }

    public class LogTestes
    {
        [Fact]
        public void UmArquivoPorNomeDiaETipoEODeDepuracao()
        {
            // The folder does not exist yet: the first entry creates it.
            string pasta = Path.Combine(Path.GetTempPath(), "logs_" + Guid.NewGuid().ToString("N"));
            var log = new Log.Logs(pasta, "teste");
            log.Add("primeira", "inicio", Log.TipoLog.Erro);
            log.Add("segunda", "inicio", Log.TipoLog.Erro);
            log.Add("processo", "etapa", Log.TipoLog.Processo);
            log.Add("depurando", "dbg", Log.TipoLog.Erro, true);
            string dia = DateTime.Now.ToString("yyyyMMdd");
            string[] erro = File.ReadAllLines(Path.Combine(pasta, $"teste_{dia}_Erro.log"));
            Assert.Equal("*** Início do LOG ***", erro[0]);
            Assert.EndsWith("INICIO => primeira", erro[1]);
            Assert.EndsWith("INICIO => segunda", erro[2]);
            Assert.Contains("ETAPA => processo", File.ReadAllText(Path.Combine(pasta, $"teste_{dia}_Processo.log")));
            Assert.Contains("DBG=>depurando", File.ReadAllText(Path.Combine(pasta, $"{dia}_DEBUG.log")));
            Directory.Delete(pasta, true);
        }
    }
}
