using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Util
{
    /// <summary>
    /// Helpers shared by every part: the program's folder, text masks, digit filtering, the
    /// symmetric encryption of the settings files and the error log.
    /// </summary>
    public static class Utilitario
    {
        /// <summary>
        /// Folder of the running program, always ending with its separator, so callers append
        /// names such as "Logs\..." directly.
        /// </summary>
        public static string caminhoEXE()
        {
            string caminho = AppDomain.CurrentDomain.BaseDirectory;
            return caminho.EndsWith(Path.DirectorySeparatorChar.ToString()) ? caminho : caminho + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Keeps only the digits, so "12.345.678/0001-95" gives "12345678000195". Null or empty
        /// come back as given.
        /// </summary>
        public static string removeCaracter(string valor)
        {
            if (string.IsNullOrEmpty(valor))
            {
                return valor;
            }

            StringBuilder sb = new StringBuilder(valor.Length);
            foreach (char c in valor)
            {
                if (c >= '0' && c <= '9')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each '#' of the mask takes the next character of valor; other mask characters are
        /// copied while characters remain. "##.###.###/####-##" with "12345678000195" gives
        /// "12.345.678/0001-95". A separator with only spaces before it becomes a space, so a
        /// space-padded "     4821" with "###.###.###" gives "     4.821". A null valor gives "".
        /// </summary>
        public static string FormataString(string mascara, string valor)
        {
            if (string.IsNullOrEmpty(valor))
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            int posicao = 0;
            foreach (char c in mascara)
            {
                if (posicao >= valor.Length)
                {
                    break;
                }
                sb.Append(c == '#' ? valor[posicao++] : sb.Length > 0 && sb.ToString().Trim().Length == 0 ? ' ' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// AES with a key drawn from chave; the result is Base64 of a random IV followed by the
        /// cipher text, so it can be written into XML or a text file. Null is taken as "".
        /// </summary>
        public static string geraCriptografia(string chave, string texto)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Chave(chave);
                aes.GenerateIV();
                byte[] dados = Encoding.UTF8.GetBytes(texto ?? "");
                using (ICryptoTransform cripto = aes.CreateEncryptor())
                {
                    byte[] cifrado = cripto.TransformFinalBlock(dados, 0, dados.Length);
                    byte[] saida = new byte[aes.IV.Length + cifrado.Length];
                    Buffer.BlockCopy(aes.IV, 0, saida, 0, aes.IV.Length);
                    Buffer.BlockCopy(cifrado, 0, saida, aes.IV.Length, cifrado.Length);
                    return Convert.ToBase64String(saida);
                }
            }
        }

        /// <summary>
        /// Reverses geraCriptografia with the same chave. Empty text gives ""; a wrong key or
        /// text that was not made by geraCriptografia throws.
        /// </summary>
        public static string geraDescriptografia(string chave, string texto)
        {
            if (string.IsNullOrWhiteSpace(texto))
            {
                return "";
            }

            byte[] entrada = Convert.FromBase64String(texto.Trim());
            using (Aes aes = Aes.Create())
            {
                aes.Key = Chave(chave);
                byte[] iv = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(entrada, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform cripto = aes.CreateDecryptor())
                {
                    byte[] dados = cripto.TransformFinalBlock(entrada, iv.Length, entrada.Length - iv.Length);
                    return Encoding.UTF8.GetString(dados);
                }
            }
        }

        private static byte[] Chave(string chave)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(chave ?? ""));
            }
        }

        /// <summary>
        /// Appends the error, with its time and stack, to the log at caminho; when caminho is a
        /// folder the entry goes to Erros.log inside it. A failure to write is ignored.
        /// </summary>
        public static void salvaErros(Exception erro, string caminho)
        {
            try
            {
                if (Directory.Exists(caminho))
                {
                    caminho = Path.Combine(caminho, "Erros.log");
                }
                File.AppendAllText(caminho, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + erro.Message + Environment.NewLine + erro.StackTrace + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
