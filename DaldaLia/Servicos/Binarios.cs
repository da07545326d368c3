/*
 * Installs the updater's files. InstalarArquivo copies AtualizaSrv.exe and one more executable
 * from the startup folder into PriteTo\AtualizaDaldaLia under CommonApplicationData, then rewrites
 * AtualizaSrv.conf there. binario creates the two folder levels when they are absent and grants
 * the well-known world (Everyone) SID read-and-execute on each folder it creates. Only the
 * AtualizaSrv.exe copy decides the returned result.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DaldaLia.Servicos
{
    /// <summary>
    /// Copies the updater service files into CommonApplicationData\PriteTo\AtualizaDaldaLia and
    /// writes its config.
    /// </summary>
    public class Binarios
    {
        /// <summary>
        /// Both paths are computed once, when the class is first used.
        /// </summary>
        private static string pathConfig = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo", "AtualizaDaldaLia", "AtualizaSrv.conf");
        private static string PastaServico = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo", "AtualizaDaldaLia");

        public static bool InstalarArquivo()
        {           
            // The second copy's outcome is ignored. config() runs outside any try, so an exception
            // there propagates to the caller.
            bool copiado = binario("AtualizaSrv.exe");
            binario("winscp.exe");
            config();
            return copiado;
        }

        /// <summary>
        /// The file holds only the startup folder path, with no trailing newline. It expects the
        /// folder to exist, which binario has created by the time InstalarArquivo calls this.
        /// </summary>
        private static void config()
        {
            //primeiro excluir o antigo
            if (File.Exists(pathConfig))
                File.Delete(pathConfig);

            //caminho para gravar no arquivo
            string caminho = Application.StartupPath;
            //criar novo aquivo
            using (StreamWriter sr = new StreamWriter(pathConfig))
            {
                sr.Write(caminho);
            }
        }

        /// <summary>
        /// A failed copy returns false; otherwise success is judged by whether the target file exists
        /// afterwards.
        /// </summary>
        private static bool binario(string arquivo)
        {
            try
            {
                // The access rule is added only to a folder created here; an existing folder keeps
                // its permissions.
                if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo")))
                {
                    Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo"));
                    System.Security.AccessControl.DirectorySecurity ds = Directory.GetAccessControl(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo"));
                    //give your service the correct permission
                    ds.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                    System.Security.AccessControl.FileSystemRights.ReadAndExecute, System.Security.AccessControl.AccessControlType.Allow));

                    Directory.SetAccessControl(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo"), ds);
                }

                if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo", "AtualizaDaldaLia")))
                {
                    Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo", "AtualizaDaldaLia"));
                    System.Security.AccessControl.DirectorySecurity dr1 = Directory.GetAccessControl(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo", "AtualizaDaldaLia"));
                    //give your service the correct permission
                    dr1.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                    System.Security.AccessControl.FileSystemRights.ReadAndExecute, System.Security.AccessControl.AccessControlType.Allow));
                    System.IO.Directory.SetAccessControl(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo", "AtualizaDaldaLia"), dr1);
                }
                // The source sits in the application's startup folder, whatever the working directory.
                File.Copy(Path.Combine(Application.StartupPath, arquivo), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo", "AtualizaDaldaLia", arquivo), true);
            }
            catch (Exception)
            {
                return false;
            }
            
            return File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo", "AtualizaDaldaLia", arquivo));

        }
    }
}
