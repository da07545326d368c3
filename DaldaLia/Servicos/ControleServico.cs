/*
 * Controls the Windows service named AtualizaSrv through one cached ServiceController. Instalado
 * looks the service up by name and stores the result in servico, and Start, Stop and Rodando act
 * on that cached object. Instalar makes sure the folders exist, then creates the service through
 * InstaladorServico for the executable in CommonApplicationData\PriteTo\AtualizaDaldaLia. It
 * counts success only if a later lookup finds the service.
 */
using System.Linq;
using System.ServiceProcess;
using System.IO;
using System;
using Microsoft.Win32;

namespace DaldaLia.Servicos
{
    public static class ControleServico
    {
        private static ServiceController servico = null;
        private static string ServicoExe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo", "AtualizaDaldaLia", "AtualizaSrv.exe");

        public static bool Instalar()
        {
            if (Instalado())
            {
                return true;
            }

            if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo")))
            {
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo"));
            }

            if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo", "AtualizaDaldaLia")))
            {
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriteTo", "AtualizaDaldaLia"));
            }

            var instalador = new InstaladorServico();
            // Installation starts the service right away, since InstallService defaults run to
            // true.
            return instalador.InstallService(ServicoExe, "AtualizaSrv", "Atualizador DaldaLia") && Instalado();
        }

        public static bool Desinstalar()
        {
            if (!Instalado())
                return true;
            var instalador = new InstaladorServico();
            return instalador.UnInstallService("AtualizaSrv");
        }

        public static bool Instalado()
        {
            // servico is set as a side effect, and a failed lookup resets it to null.
            return (servico = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "AtualizaSrv")) != null;
        }

        /// <summary>
        /// A service that is already running or starting counts as a success.
        /// </summary>
        public static bool Start()
        {
            if (Rodando())
                return true;

            if (servico == null)
                return false;

            try
            {
                servico.Start();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Stop()
        {
            // A service that is not running counts as already stopped.
            if (!Rodando() || servico == null)
                return true;

            try
            {
                servico.Stop();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool Rodando()
        {
            if (servico == null && !Instalado())
            {
                return false;
            }
            // Refresh reloads the status before it is read. Pending start or continue counts as
            // running.
            servico.Refresh();
            return servico.Status == ServiceControllerStatus.Running || servico.Status == ServiceControllerStatus.ContinuePending || servico.Status == ServiceControllerStatus.StartPending;
        }
    }
}
