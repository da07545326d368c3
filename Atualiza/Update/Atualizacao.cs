/*
 * Checks for an update and downloads it over FTP using the WinSCP library. VerificaVersao reads
 * the local executable's file version through VersaoLocal, downloads a version text file from the
 * server and compares the two as System.Version values. Atualiza then copies the files of the
 * remote folder into the given directory. Both methods first set the shared static
 * DiretorioOriginal, so VersaoLocal reads from whichever directory was passed most recently.
 * Credentials come from the FtpUsuario and FtpSenha app settings, and errors go to _Log.
 */
using System;
using System.IO;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using WinSCP;

namespace Update
{
    public class Atualizacao
    {
        /// <summary>
        /// Holds the application's base folder until VerificaVersao or Atualiza replaces it with
        /// their caminho argument.
        /// </summary>
        private static string DiretorioOriginal = System.AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Shared by VersaoLocal and VerificaVersao; "0" is the fallback when no version can be
        /// read.
        /// </summary>
        private static string vAtual = "0";
        private static string vNova = "0";
        public static string VersaoLocal
        {
            get
            {
                // Writes the full path being checked, so the log shows which directory was used.
                _Log.Add(Path.Combine(DiretorioOriginal, "DaldaLia.exe"));
                if (File.Exists(Path.Combine(DiretorioOriginal, "DaldaLia.exe")))
                {
                    try
                    {
                        vAtual = FileVersionInfo.GetVersionInfo(Path.Combine(DiretorioOriginal, "DaldaLia.exe")).FileVersion;
                    }
                    catch (Exception lex)
                    {
                        Update._Log.Add("ERRO03: " + lex.Message);
                    }
                }
                // If the file is missing or reading fails, the previous vAtual is returned
                // unchanged, which after VerificaVersao's reset is "0".
                return vAtual;
            }
            set
            {
                // A value set here is returned by the getter only while the executable is absent
                // or unreadable, because a successful read overwrites it.
                vAtual = value;
            }
        }
        public static string VersaoFTP { get; set; }


        public static bool VerificaVersao(string caminho)
        {
            DiretorioOriginal = caminho;
            // Reset so versions from an earlier call do not carry into this comparison.
            vAtual = "0";
            vNova = "0";
            try
            {
                vAtual = VersaoLocal;


                //para niao alterar.
                string server = "ftp.updates.example";
                string file = "versao.ver";
                string DestinationPath = "Public/PastaFTP/DaldaLia/" + file;//monta caminho
                SessionOptions sessionOptions = new SessionOptions
                {
                    Protocol = WinSCP.Protocol.Ftp,
                    HostName = server,
                    UserName = ConfigurationManager.AppSettings["FtpUsuario"],
                    Password = ConfigurationManager.AppSettings["FtpSenha"],
                    PortNumber = 2225
                };
                using (Session session = new Session())
                {
                    session.Open(sessionOptions);
                    // The whole remote file is taken as the new version text, for example "1.2.3";
                    // non-digit characters inside each part are stripped later by Versao.
                    vNova = new StreamReader(session.GetFile(DestinationPath)).ReadToEnd();
                    if (string.IsNullOrEmpty(vNova))
                    {
                        return false;
                    }

                    // FileVersion can be null when the executable has no version resource, so this
                    // keeps Versao from splitting a null string.
                    if (string.IsNullOrEmpty(vAtual))
                    {
                        return false;
                    }

                    session.Close();
                    session.Dispose();
                    return Versao(vNova) > Versao(vAtual);
                }
            }
            catch (Exception e)
            {
                // Any exception, including connection errors and unparsable versions, is logged
                // and reported as no update available.
                Update._Log.Add("ERRO001:" + e.Message);
            }
            return false;
        }

        public static void Atualiza(string caminho)
        {
            string server = "ftp.updates.example";
            DiretorioOriginal = caminho;
            try
            {
                SessionOptions sessionOptions = new SessionOptions
                {
                    Protocol = WinSCP.Protocol.Ftp,
                    HostName = server,
                    UserName = ConfigurationManager.AppSettings["FtpUsuario"],
                    Password = ConfigurationManager.AppSettings["FtpSenha"],
                    PortNumber = 2225
                };

                using (Session session = new Session())
                {
                    // Connect
                    session.Open(sessionOptions);
                    // The updater executable is fetched on its own before the wildcard download
                    // below, which reads from the same remote folder.
                    session.GetFiles("Public/PastaFTP/DaldaLia/AtualizarSrv.exe", DiretorioOriginal + "\\AtualizarSrv.exe");

                    // Enumerate files
                    session.ListDirectory("Public/PastaFTP/DaldaLia/");
                    // Binary mode keeps executables byte-identical, resume is off so interrupted
                    // files restart from scratch, and downloaded files get the local download time
                    // instead of the server timestamp.
                    TransferOptions transferOptions = new TransferOptions();
                    transferOptions.TransferMode = TransferMode.Binary;
                    transferOptions.FilePermissions = null;
                    transferOptions.PreserveTimestamp = false;
                    transferOptions.ResumeSupport.State = TransferResumeSupportState.Off;

                    // Download files
                    TransferOperationResult transferResult =
                    session.GetFiles("Public/PastaFTP/DaldaLia/*", DiretorioOriginal + "\\", false, transferOptions);

                    // Throw on any error
                    transferResult.Check();
                }
            }
            catch (SessionLocalException e)
            {
                // Each WinSCP exception type gets its own message with the exception details
                // appended, shown in a blocking error dialog; nothing is logged or rethrown, so
                // Atualiza returns normally once the dialog closes.
                string m = "\r\nWinSCP: Ocorreu um erro de comunicação com o processo winscp. winscp não pode ser encontrado ou executado.";
                m += Environment.NewLine + "Mensagem:" + e.Message + "\n";
                m += Environment.NewLine + "Local de destino:" + e.TargetSite?.ToString() + "\n";
                m += Environment.NewLine + "Exceção interna:" + e.InnerException?.ToString() + "\n";
                m += Environment.NewLine + "Rastreamento de pilha: " + e.StackTrace + "\n";
                MessageBox.Show(m, "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (SessionRemoteException e)
            {
                string m = "\r\nWinSCP: O erro é relatado pelo servidor remoto; Ocorre um erro local na sessão do console WinSCP, como erro ao ler o arquivo local.";
                m += Environment.NewLine + "Mensagem:" + e.Message + "\n";
                m += Environment.NewLine + "Local de destino:" + e.TargetSite?.ToString() + "\n";
                m += Environment.NewLine + "Exceção interna:" + e.InnerException?.ToString() + "\n";
                m += Environment.NewLine + "Rastreamento de pilha: " + e.StackTrace + "\n";
                MessageBox.Show(m, "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception error)
            {
                // Any other exception type is shown with only its message.
                MessageBox.Show("ERRO Atualiza: " + error.Message, "Houve um erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Keeps only the ASCII digits, in order: "10b" becomes "10" and "v2" becomes "2"; null or
        /// empty input is returned as is.
        /// </summary>
        public static string RemoveCaracter(string plValor)
        {
            if (string.IsNullOrEmpty(plValor))
            {
                return plValor;
            }

            List<char> lstNumeros = new List<char>("0123456789");
            System.Text.StringBuilder sbNovo = new System.Text.StringBuilder(plValor.Length);
            CharEnumerator charEnum = plValor.GetEnumerator();

            while (charEnum.MoveNext())
            {
                if (lstNumeros.Contains(charEnum.Current))
                {
                    sbNovo.Append(charEnum.Current);
                }
            }

            return sbNovo.ToString();
        }

        //compara as versões parte a parte, como 1.0.10.0 > 1.0.9.0
        private static Version Versao(string plValor)
        {
            // Example: "1.2a" splits into "1" and "2a", cleaned to "1" and "2"; "7" is padded to
            // "7.0" because Version needs at least two parts. A part with no digits becomes empty
            // and makes the Version constructor throw, which VerificaVersao catches.
            List<string> partes = new List<string>(plValor.Split('.')).ConvertAll(RemoveCaracter);
            while (partes.Count < 2)
            {
                partes.Add("0");
            }
            return new Version(string.Join(".", partes));
        }

    }

    public class _Log
    {
        private static string folder = @"C:\Logs";
        /// <summary>
        /// The file name is computed once, when the class is first used, so a running process keeps
        /// writing to the same file.
        /// </summary>
        private static string path = string.Format("{0}\\AtaualizaSrv{1:yyyyMMyy}.log", folder, DateTime.Now);

        public static void Add(string dados)
        {
            // Logging is skipped when the folder is missing; the folder is never created here.
            if (!Directory.Exists(folder))
            {
                return;
            }

            // Any I/O exception is swallowed, so a logging failure does not interrupt the check or
            // the download.
            try
            {
                System.Text.StringBuilder sbLog = new System.Text.StringBuilder();

                // The log is rewritten whole on each call: the existing content is read, the new
                // entry appended and the file overwritten.
                if (File.Exists(path))
                {
                    using (var sr = new StreamReader(path))
                    {
                        sbLog.AppendLine(sr.ReadToEnd());
                        sr.Close();
                    }
                }

                // Each entry is prefixed with hours, minutes and seconds, for example
                // "143005_ERRO001:...".
                sbLog.AppendLine(string.Format("{0:HHmmss}_{1}", DateTime.Now, dados));
                using (var sw = new StreamWriter(path))
                {
                    sw.WriteLine(sbLog.ToString());
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
