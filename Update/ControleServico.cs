/*
 * Wraps the Windows service named AtualizaSrv with install, uninstall, state and start/stop
 * helpers. Instalado looks the service up and caches its ServiceController in the shared static
 * field. Rodando, Start and Stop then work on that cached controller. Installation and removal go
 * through InstaladorServico, pointing at an executable under the common application data folder.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.IO;

namespace Update
{
    public static class ControleServico
    {
        private static ServiceController servico;
        private static string ServicoExe = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"PriteTo\AtualizaDaldaLia\AtualizaSrv.exe");        
        public static bool Desinstalar()
        {
            if (!ControleServico.Instalado()) return true;

            InstaladorServico i = new InstaladorServico();
            return i.UnInstallService("AtualizaSrv");
        }
        public static bool Instalado()
        {
            servico = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "AtualizaSrv");
            return (servico != null);
        }
        public static bool Instalar()
        {
            if (ControleServico.Instalado()) return true;

            InstaladorServico i = new InstaladorServico();
            // Success also requires the service to be found afterwards, and that lookup refreshes
            // the cached controller.
            return i.InstallService(ServicoExe, "AtualizaSrv", "Atualizador DaldaLia") && ControleServico.Instalado();
        }
        public static bool Rodando()
        {
            if (servico == null && !Instalado()) return false;
            servico.Refresh();

            // A pending start or continue counts as running, so Start won't send a second start
            // request.
            return servico.Status == ServiceControllerStatus.Running || servico.Status == ServiceControllerStatus.ContinuePending || servico.Status == ServiceControllerStatus.StartPending;
        }
        public static bool Start()
        {
            if (Rodando()) return true;
            if (servico == null) return false;
            try
            {
                // Returns as soon as the start request is sent, without waiting for the Running
                // state.
                servico.Start();
                return true;
            }
            catch(Exception ex)
            {                
                return false;
            }            
        }
        public static bool Stop()
        {
            // Nothing to stop counts as success.
            if (!Rodando() || servico == null) return true;
            try { servico.Stop(); return true; }
            catch { return false; }
        }
    }
}
