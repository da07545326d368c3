// STAND-IN for WinSCP's .NET library (WinSCPnet), which no registry serves and which drives the
// WinSCP program. It is not the maker's library: it keeps only the members the updaters
// (Atualiza, Update) call, written from those callers, and does the FTP transfers itself
// by handing on to FluentFTP. As in the original, a failed transfer is reported by
// TransferOperationResult.Check, not by GetFiles or PutFiles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FluentFTP;
using FluentFTP.Exceptions;

namespace WinSCP
{
    public enum Protocol
    {
        Ftp
    }

    public enum TransferMode
    {
        Binary
    }

    public enum TransferResumeSupportState
    {
        Off
    }

    public class SessionOptions
    {
        public Protocol Protocol { get; set; }
        public string HostName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int PortNumber { get; set; }
    }

    public class TransferResumeSupport
    {
        public TransferResumeSupportState State { get; set; }
    }

    public class TransferOptions
    {
        public TransferMode TransferMode { get; set; }
        /// <summary>Permissions for uploaded files (octal text); null leaves the server's.</summary>
        public string FilePermissions { get; set; }
        public bool PreserveTimestamp { get; set; } = true;
        public TransferResumeSupport ResumeSupport { get; } = new TransferResumeSupport();
    }

    /// <summary>An error reported by this side of the session (local files, the session state).</summary>
    public class SessionLocalException : Exception
    {
        public SessionLocalException(string mensagem, Exception interna = null) : base(mensagem, interna)
        {
        }
    }

    /// <summary>An error reported by the server.</summary>
    public class SessionRemoteException : Exception
    {
        public SessionRemoteException(string mensagem, Exception interna = null) : base(mensagem, interna)
        {
        }
    }

    public class RemoteDirectoryInfo
    {
        public List<string> Files { get; } = new List<string>();
    }

    public class TransferOperationResult
    {
        public List<string> Transfers { get; } = new List<string>();
        public List<SessionRemoteException> Failures { get; } = new List<SessionRemoteException>();
        public bool IsSuccess => Failures.Count == 0;

        /// <summary>Throws the first failure, if any transfer failed.</summary>
        public void Check()
        {
            if (!IsSuccess)
            {
                throw Failures[0];
            }
        }
    }

    public class Session : IDisposable
    {
        private FtpClient cliente;

        public void Open(SessionOptions opcoes)
        {
            cliente = new FtpClient(opcoes.HostName, opcoes.UserName, opcoes.Password, opcoes.PortNumber);
            try
            {
                cliente.Connect();
            }
            catch (Exception e)
            {
                throw new SessionRemoteException("Falha na conexão com " + opcoes.HostName + ": " + e.Message, e);
            }
        }

        /// <summary>The remote file's content.</summary>
        public Stream GetFile(string remoto)
        {
            if (!cliente.DownloadBytes(out byte[] dados, remoto))
            {
                throw new SessionRemoteException("Arquivo remoto não encontrado: " + remoto);
            }
            return new MemoryStream(dados);
        }

        public RemoteDirectoryInfo ListDirectory(string remoto)
        {
            var info = new RemoteDirectoryInfo();
            try
            {
                info.Files.AddRange(cliente.GetListing(remoto).Select(i => i.Name));
            }
            catch (FtpException e)
            {
                throw new SessionRemoteException("Não foi possível listar " + remoto + ": " + e.Message, e);
            }
            return info;
        }

        /// <summary>
        /// Uploads the local files matching local (a path, possibly with * or ?) to remote, a
        /// file name or a folder ending in "/"; remove deletes each local file once sent.
        /// </summary>
        public TransferOperationResult PutFiles(string local, string remoto, bool remove = false, TransferOptions opcoes = null)
        {
            var resultado = new TransferOperationResult();
            local = Local(local);
            string pasta = Path.GetDirectoryName(local);
            string[] arquivos = Directory.Exists(pasta) ? Directory.GetFiles(pasta, Path.GetFileName(local)) : new string[0];
            if (arquivos.Length == 0)
            {
                resultado.Failures.Add(new SessionRemoteException("Arquivo local não encontrado: " + local));
            }
            foreach (string arquivo in arquivos)
            {
                string destino = remoto.EndsWith("/") ? remoto + Path.GetFileName(arquivo) : remoto;
                Transfere(resultado, arquivo, () => cliente.UploadFile(arquivo, destino, FtpRemoteExists.Overwrite, true));
                if (remove && resultado.Transfers.Contains(arquivo))
                {
                    File.Delete(arquivo);
                }
            }
            return resultado;
        }

        /// <summary>
        /// Downloads the remote files matching remote (a folder and a name with * or ?) into
        /// local, a folder ending with a separator; remove deletes each remote file once received.
        /// </summary>
        public TransferOperationResult GetFiles(string remoto, string local, bool remove = false, TransferOptions opcoes = null)
        {
            var resultado = new TransferOperationResult();
            int barra = remoto.LastIndexOf('/');
            string pasta = barra < 0 ? "" : remoto.Substring(0, barra + 1);
            var mascara = new Regex("^" + Regex.Escape(remoto.Substring(barra + 1)).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
            local = Local(local);
            FtpListItem[] itens;
            try
            {
                itens = cliente.GetListing(pasta);
            }
            catch (FtpException e)
            {
                resultado.Failures.Add(new SessionRemoteException("Não foi possível listar " + pasta + ": " + e.Message, e));
                return resultado;
            }
            foreach (FtpListItem item in itens.Where(i => i.Type == FtpObjectType.File && mascara.IsMatch(i.Name)))
            {
                string destino = local.EndsWith(Path.DirectorySeparatorChar.ToString()) || Directory.Exists(local) ? Path.Combine(local, item.Name) : local;
                Transfere(resultado, pasta + item.Name, () => cliente.DownloadFile(destino, pasta + item.Name, FtpLocalExists.Overwrite));
                if (remove && resultado.Transfers.Contains(pasta + item.Name))
                {
                    cliente.DeleteFile(pasta + item.Name);
                }
            }
            return resultado;
        }

        private static void Transfere(TransferOperationResult resultado, string nome, Func<FtpStatus> transferencia)
        {
            try
            {
                if (transferencia() == FtpStatus.Failed)
                {
                    resultado.Failures.Add(new SessionRemoteException("Falha ao transferir " + nome));
                }
                else
                {
                    resultado.Transfers.Add(nome);
                }
            }
            catch (Exception e)
            {
                resultado.Failures.Add(new SessionRemoteException("Falha ao transferir " + nome + ": " + e.Message, e));
            }
        }

        /// <summary>A local path as the callers write it (Windows separators) on this system.</summary>
        private static string Local(string caminho)
        {
            return caminho.Replace('\\', Path.DirectorySeparatorChar);
        }

        public void Close()
        {
            if (cliente != null && cliente.IsConnected)
            {
                cliente.Disconnect();
            }
        }

        public void Dispose()
        {
            Close();
            cliente?.Dispose();
            cliente = null;
        }
    }
}
