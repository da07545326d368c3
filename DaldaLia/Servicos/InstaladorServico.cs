/*
 * Creates and deletes Windows services through the Service Control Manager API in advapi32,
 * declared here by P/Invoke. InstallService opens the manager with create rights and registers the
 * executable as an own-process, auto-start service with full access; by default it also starts the
 * service. UnInstallService opens the service for deletion and deletes it, then removes its
 * registry key on a background task about ten seconds later. Each path that returns closes the
 * handles it opened.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace DaldaLia.Servicos
{
    public class InstaladorServico
    {
        public static string Mensagem { get; private set; } = "";

        [DllImport("advapi32.dll")]
        public static extern IntPtr OpenSCManager(string lpMachineName, string lpSCDB, int scParameter);

        [DllImport("Advapi32.dll")]
        public static extern IntPtr CreateService(IntPtr SC_HANDLE, string lpSvcName, string lpDisplayName,
        int dwDesiredAccess, int dwServiceType, int dwStartType, int dwErrorControl, string lpPathName,
        string lpLoadOrderGroup, int lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword);

        [DllImport("advapi32.dll")]
        public static extern int DeleteService(IntPtr SVHANDLE);

        [DllImport("kernel32.dll")]
        public static extern int GetLastError();

        [DllImport("advapi32.dll")]
        public static extern void CloseServiceHandle(IntPtr SCHANDLE);

        [DllImport("advapi32.dll")]
        public static extern int StartService(IntPtr SVHANDLE, int dwNumServiceArgs, string lpServiceArgVectors);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr SCHANDLE, string lpSvcName, int dwNumServiceArgs);

        /// <summary>
        /// Passed as the start type, so the created service starts with the system.
        /// </summary>
        int SERVICE_AUTO_START = 0x00000002;
        private const int SC_MANAGER_CREATE_SERVICE = 0x0002;
        private const int SERVICE_QUERY_CONFIG = 0x0001;
        private const int SERVICE_CHANGE_CONFIG = 0x0002;
        private const int SERVICE_QUERY_STATUS = 0x0004;
        private const int SERVICE_ENUMERATE_DEPENDENTS = 0x0008;
        private const int SERVICE_START = 0x0010;
        private const int SERVICE_STOP = 0x0020;
        private const int SERVICE_PAUSE_CONTINUE = 0x0040;
        private const int SERVICE_INTERROGATE = 0x0080;
        private const int SERVICE_USER_DEFINED_CONTROL = 0x0100;
        private const int STANDARD_RIGHTS_REQUIRED = 0xF0000;
        /// <summary>
        /// Combines the standard required rights with all nine service-specific rights, giving
        /// 0xF01FF.
        /// </summary>
        private const int SERVICE_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG |
            SERVICE_QUERY_STATUS | SERVICE_ENUMERATE_DEPENDENTS | SERVICE_START | SERVICE_STOP | SERVICE_PAUSE_CONTINUE |
            SERVICE_INTERROGATE | SERVICE_USER_DEFINED_CONTROL);
        private const int SERVICE_WIN32_OWN_PROCESS = 0x00000010;
        private const int SERVICE_ERROR_NORMAL = 0x00000001;
        private const int SERVICE_DEMAND_START = 0x00000003;

        /// <summary>
        /// With run false, the service is only created. False means the manager could not be
        /// opened, the service could not be created (for example, because one with that name
        /// exists), or it did not start.
        /// </summary>
        public bool InstallService(string svcPath, string svcName, string svcDispName, bool run = true)
        {
            try
            {
                IntPtr sc_handle = OpenSCManager(null, null, SC_MANAGER_CREATE_SERVICE);
                if (sc_handle != IntPtr.Zero)
                {
                    IntPtr sv_handle = CreateService(sc_handle, svcName, svcDispName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS, SERVICE_AUTO_START, SERVICE_ERROR_NORMAL, svcPath, null, 0, null, null, null);

                    if (sv_handle == IntPtr.Zero)
                    {
                        CloseServiceHandle(sc_handle);
                        return false;
                    }
                    else
                    {
                        if (!run)
                        {
                            CloseServiceHandle(sv_handle);
                            CloseServiceHandle(sc_handle);
                            return true;
                        }
                        //	SERVICE_DEMAND_START (start manually), SERVICE_AUTO_START (Start automatic)
                        //	still need to start the service
                        int i = StartService(sv_handle, 0, null);
                        // If starting fails
                        if (i == 0)
                        {
                            // If starting fails, false is returned although the service has
                            // already been created.
                            CloseServiceHandle(sv_handle);
                            CloseServiceHandle(sc_handle);
                            return false;
                        }
                        else
                        {
                            CloseServiceHandle(sv_handle);
                            CloseServiceHandle(sc_handle);
                            return true;
                        }
                    }
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The manager is opened with GENERIC_WRITE and the service with DELETE access only.
        /// DeleteService returns nonzero on success.
        /// </summary>
        public bool UnInstallService(string svcName)
        {
            int GENERIC_WRITE = 0x40000000;
            IntPtr sc_hndl = OpenSCManager(null, null, GENERIC_WRITE);
            if (sc_hndl != IntPtr.Zero)
            {
                int DELETE = 0x10000;
                IntPtr svc_hndl = OpenService(sc_hndl, svcName, DELETE);
                if (svc_hndl != IntPtr.Zero)
                {
                    int i = DeleteService(svc_hndl);
                    CloseServiceHandle(svc_hndl);
                    if (i != 0)
                    {
                        CloseServiceHandle(sc_hndl);
                        #pragma warning disable CS4014 // Como essa chamada não é esperada, a execução do método atual continua antes de a chamada ser concluída
                        // Not awaited: true is returned at once, while the key is removed in the
                        // background after the delay and the task's result is discarded.
                        RemoverChaveRegistro("SYSTEM\\CurrentControlSet\\Services\\AtualizaSrv");
#pragma warning restore CS4014 // Como essa chamada não é esperada, a execução do método atual continua antes de a chamada ser concluída
                        return true;
                    }
                    else
                    {
                        CloseServiceHandle(sc_hndl);
                        return false;
                    }
                }
                else
                {
                    CloseServiceHandle(sc_hndl);
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Splits chave at backslashes and rebuilds the parent from all parts but the last, so
        /// SYSTEM\CurrentControlSet\Services\AtualizaSrv gives the parent
        /// SYSTEM\CurrentControlSet\Services\ with a trailing backslash. It opens that parent
        /// writable under HKEY_LOCAL_MACHINE and deletes the subkey AtualizaSrv with its subtree. A
        /// missing subkey is not an error; any exception, including a missing parent, returns
        /// false.
        /// </summary>
        private async Task<bool> RemoverChaveRegistro(string chave,int timeout=10000)
        {
            return await Task.Run(() =>
            {
                // The sleep runs on a pool thread, 10000 ms by default, before the registry is
                // touched.
                Thread.Sleep(timeout);
                try
                {
                    var splits = chave.Split('\\');
                    var caminho = "";
                    for (int i = 0; i < splits.Length - 1; i++)
                        caminho += splits[i] + (i < (splits.Length - 1) ? "\\" : "");
                    using (var reg = Registry.LocalMachine.OpenSubKey(caminho, true))
                    {
                        var nomes = reg.GetSubKeyNames();
                        reg.DeleteSubKeyTree(splits[splits.Length - 1], false);
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            });
        }
    }
}
