/*
 * Decides whether a newer build is published on an FTP server and, if so, downloads the whole
 * remote folder over the local one using the WinSCP library. VerificaVersao and Atualiza both
 * store the caller's folder in the shared static DiretorioOriginal. The VersaoLocal getter then
 * reads that folder to find the main executable's file version. The local version and the text of
 * the remote version file are turned into System.Version values by Versao, which strips every
 * non-digit from each dotted part. Version checking logs its failures and returns false, while
 * Atualiza reports its failures through message boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Configuration;
using System.Diagnostics;
using System.Text;
using WinSCP;
using System.Security.Cryptography;

namespace Update
{
    //######################################
    // Public Enums
    
    public enum TipoAtualizavel
    {
        Sim = 0,        
        Não = 1,
        Erro = 2,
    }   
    
    public class Atualizacao
    {        
        /// <summary>
        /// Starts as the process base folder; each call to VerificaVersao or Atualiza replaces it
        /// with the caller's folder.
        /// </summary>
        private static string DiretorioOriginal = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Holds the last local version; VersaoLocal returns it unchanged when the executable is
        /// missing or its version can't be read.
        /// </summary>
        private static string vAtual = "0";
        private static string vNova = "0";                

        public static string VersaoLocal
        {
            get
            {
                _Log.Add(Path.Combine(DiretorioOriginal, "DaldaLia.exe"));
                if (File.Exists(Path.Combine(DiretorioOriginal, "DaldaLia.exe")))
                {
                    try
                    {
                        // FileVersion can be null for an executable without version info, which
                        // VerificaVersao then treats as no update.
                        vAtual = FileVersionInfo.GetVersionInfo(Path.Combine(DiretorioOriginal, "DaldaLia.exe")).FileVersion;
                    }
                    catch(Exception ex) { _Log.Add("ERRO03: " + ex.Message); }
                }
                return vAtual;
            }
            set
            {
                vAtual = value;
            }
        }

        public static string VersaoFTP { get;  set; }

                
        //verifica se a versão existente no ftp é mais nova que a versão local
        public static bool VerificaVersao(string caminho)
        {
            // Must be set before VersaoLocal is read, since the getter builds its path from this
            // folder.
            DiretorioOriginal = caminho;
            // Reset so that a failed read can't reuse a version from an earlier check.
            vAtual = "0"; vNova = "0";
            try
            {
                vAtual = VersaoLocal;

                // Credentials come from the FtpUsuario and FtpSenha app settings, and the
                // connection is plain FTP on port 2225.
                string host = "updates.example";
                string ver = "versao.ver";
                string updatefile = "Public/PastaFTP/DaldaLia/" + ver;

                SessionOptions sessionOptions = new SessionOptions
                {
                    Protocol = Protocol.Ftp,
                    HostName = host,
                    UserName = ConfigurationManager.AppSettings["FtpUsuario"],
                    Password = ConfigurationManager.AppSettings["FtpSenha"],
                    PortNumber = 2225                    
                };


                using (Session session = new Session())
                {
                    // Connect
                    session.Open(sessionOptions);
                    vNova = new StreamReader(session.GetFile(updatefile)).ReadToEnd();

                    // An empty remote file or an unknown local version means no update.
                    if (string.IsNullOrEmpty(vNova)) return false;
                    if (string.IsNullOrEmpty(vAtual)) return false;

                    session.Close();
                    session.Dispose();                    

                    return Versao(vNova) > Versao(vAtual);
                }
            }     
            catch (Exception ex) { _Log.Add("ERRO001:" + ex.Message); }
            return false;
        }

        public static void Atualiza(string caminho)
        {                       
            string host = "updates.example";            
            DiretorioOriginal = caminho;
            try
            {
                SessionOptions sessionOptions = new SessionOptions
                {
                    Protocol = Protocol.Ftp,
                    HostName = host,
                    UserName = ConfigurationManager.AppSettings["FtpUsuario"],
                    Password = ConfigurationManager.AppSettings["FtpSenha"],
                    PortNumber = 2225
                };                
                
                using (Session session = new Session())
                {                    
                    session.Open(sessionOptions);                    
                    string updatefile = "Public/PastaFTP/DaldaLia/AtualizarSrv.exe";
                        session.GetFiles(updatefile, DiretorioOriginal + @"\AtualizarSrv.exe");                                        
                    string remotePath = "Public/PastaFTP/DaldaLia/";
                    session.ListDirectory(remotePath);
                    // Binary mode keeps executables byte for byte, and with resume off WinSCP
                    // writes straight to the target name instead of a temporary file.
                    TransferOptions transferOptions = new TransferOptions();
                    transferOptions.TransferMode = TransferMode.Binary;
                    transferOptions.FilePermissions = null; // Discard permissions
                    transferOptions.PreserveTimestamp = false; // Do not preserve timestamp
                    transferOptions.ResumeSupport.State = TransferResumeSupportState.Off; // Do not upload to temporary file / do not resume                    
                    // Every file matching the wildcard is copied into the local folder, and the
                    // remote files are kept (remove is false). Check throws if any transfer
                    // failed, which lands in the handlers below.
                    session.GetFiles(remotePath + "*", DiretorioOriginal + "\\", false, transferOptions).Check();
                }
            }
            catch (SessionLocalException sex)
            {
                string mensagemerro = "\r\nWinSCP: Ocorreu um erro de comunicação com o processo winscp. winscp não pode ser encontrado ou executado.";
                mensagemerro += Environment.NewLine + "Mensagem:" + sex.Message + "\n";
                mensagemerro += Environment.NewLine + "Local de destino:" + sex.TargetSite?.ToString() + "\n";
                mensagemerro += Environment.NewLine + "Exceção interna:" + sex.InnerException?.ToString() + "\n";
                mensagemerro += Environment.NewLine + "Rastreamento de pilha: " + sex.StackTrace + "\n";
                MessageBox.Show(mensagemerro, "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (SessionRemoteException sex)
            {
                string mensagemerro = "\r\nWinSCP: O erro é relatado pelo servidor remoto; Ocorre um erro local na sessão do console WinSCP, como erro ao ler o arquivo local.";
                mensagemerro += Environment.NewLine + "Mensagem:" + sex.Message + "\n";
                mensagemerro += Environment.NewLine + "Local de destino:" + sex.TargetSite?.ToString() + "\n";
                mensagemerro += Environment.NewLine + "Exceção interna:" + sex.InnerException?.ToString() + "\n";
                mensagemerro += Environment.NewLine + "Rastreamento de pilha: " + sex.StackTrace + "\n";
                MessageBox.Show(mensagemerro, "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERRO Atualiza: " + ex.Message, "Houve um erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Keeps only the ASCII digits 0 to 9, so v1 becomes 1 and 3 followed by a line break
        /// becomes 3. Null and empty input are returned as given.
        /// </summary>
        public static string RemoveCaracter(string plValor)
        {
            if (string.IsNullOrEmpty(plValor))
            {
                return plValor;
            }

            List<char> _validos = new List<char>("0123456789".ToCharArray());
            StringBuilder sb = new StringBuilder(plValor.Length);

            CharEnumerator enumerator = plValor.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (_validos.Contains(enumerator.Current))
                {
                    sb.Append(enumerator.Current);
                }
            }

            return sb.ToString();
        }

        //compara as versões parte a parte, como 1.0.10.0 > 1.0.9.0
        private static Version Versao(string plValor)
        {
            // Example: 2 becomes the list [2], which is padded to [2, 0] and gives version 2.0,
            // because Version needs at least two parts.
            List<string> partes = new List<string>(plValor.Split('.')).ConvertAll(RemoveCaracter);
            while (partes.Count < 2)
            {
                partes.Add("0");
            }
            return new Version(string.Join(".", partes));
        }

      
    }
}
