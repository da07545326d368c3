/*
 * Installs and removes Windows services by calling the Service Control Manager functions of
 * advapi32 through P/Invoke. InstallService opens the local manager, creates an auto-start service
 * that runs in its own process, and optionally starts it. UnInstallService opens the service with
 * delete access and deletes it, then clears the service's registry key later on a worker thread.
 * Handles are closed on the return paths.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Win32;
namespace Update
{
    public class InstaladorServico
    {
        /// <summary>
        /// Start type passed to CreateService, which makes the service start at system boot.
        /// </summary>
        private int SERVICE_AUTO_START = 0x00000002;

        // these are from winsvc.h
        private const int SC_MANAGER_CREATE_SERVICE = 0x00000002;
        private const int SERVICE_ALL_ACCESS = 0x000F01FF;
        private const int SERVICE_CHANGE_CONFIG = 0x00000002;
        private const int SERVICE_DEMAND_START = 0x00000003;
        private const int SERVICE_ENUMERATE_DEPENDENTS = 0x00000008;
        private const int SERVICE_INTERROGATE = 0x00000080;
        private const int SERVICE_ERROR_NORMAL = 0x00000001;
        private const int SERVICE_PAUSE_CONTINUE = 0x00000040;
        private const int SERVICE_QUERY_CONFIG = 0x00000001;
        private const int SERVICE_QUERY_STATUS = 0x00000004;
        private const int SERVICE_START = 0x00000010;
        private const int SERVICE_STOP = 0x00000020;
        private const int SERVICE_USER_DEFINED_CONTROL = 0x00000100;
        private const int SERVICE_WIN32_OWN_PROCESS = 0x00000010;
        private const int STANDARD_RIGHTS_REQUIRED = 0x000F0000;

        [DllImport("advapi32.dll", EntryPoint = "CloseServiceHandle")]
        public static extern void CloseServiceHandle(IntPtr SCHANDLE);

        [DllImport("Advapi32.dll")]
        public static extern IntPtr CreateService(IntPtr SC_HANDLE, string lpSvcName, string lpDisplayName, int dwDesiredAccess, int dwServiceType, int dwStartType, int dwErrorControl, string lpPathName, string lpLoadOrderGroup, int lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword);

        [DllImport("advapi32.dll", EntryPoint = "DeleteService")]
        public static extern int DeleteService(IntPtr SVHANDLE);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        public static extern int GetLastError();

        [DllImport("advapi32.dll")]
        public static extern IntPtr OpenSCManager(string lpMachineName, string lpSCDB, int scParameter);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr SCHANDLE, string lpSvcName, int dwNumServiceArgs);

        [DllImport("advapi32.dll")]
        public static extern int StartService(IntPtr SVHANDLE, int dwNumServiceArgs, string lpServiceArgVectors);

        public static string Mensagem { get; private set; } = "";

        public bool InstallService(string svcPath, string svcName, string svcDispName, bool run = true)
        {

            try
            {                
                // Null machine and database names open the default service database on the local
                // machine, and only the create right is requested.
                IntPtr sh = OpenSCManager(null, null, SC_MANAGER_CREATE_SERVICE);
                if (sh != IntPtr.Zero)
                {
                    // A null account name makes the service run as LocalSystem; no load-order
                    // group, tag or dependencies are set.
                    IntPtr sv = CreateService(sh, svcName, svcDispName, SERVICE_ALL_ACCESS, 
                        SERVICE_WIN32_OWN_PROCESS, SERVICE_AUTO_START, SERVICE_ERROR_NORMAL, svcPath, null, 0, null, null, null);
                    if (sv == IntPtr.Zero)
                    {
                        CloseServiceHandle(sh);
                        return false;
                    }
                    // When run is false the start is skipped and success is reported; otherwise a
                    // nonzero StartService result means the start request was accepted.
                    bool iniciado = !run || StartService(sv, 0, null) != 0;
                    CloseServiceHandle(sv);
                    CloseServiceHandle(sh);
                    return iniciado;
                }
                else
                    return false;
            }
            catch (Exception x)
            {
                throw x;
            }
        }
        
        public bool UnInstallService(string svcName)
        {
            int GENERIC_WRITE = 0x40000000;
            // GENERIC_WRITE on the manager and DELETE on the service are the only rights this path
            // asks for.
            IntPtr sh = OpenSCManager(null, null, GENERIC_WRITE);
            if (sh != IntPtr.Zero)
            {
                int DELETE = 0x10000;
                IntPtr sv = OpenService(sh, svcName, DELETE);
                if (sv != IntPtr.Zero)
                {
                    // A nonzero result only marks the service for deletion; Windows removes it
                    // once the service has stopped and its handles are closed.
                    if (DeleteService(sv) != 0)
                    {
                        CloseServiceHandle(sv);
                        CloseServiceHandle(sh);
                        // Not awaited: the method returns true right away while the key removal
                        // runs later on a worker thread.
                        RemoverChaveRegistro(@"SYSTEM\CurrentControlSet\Services\AtualizaSrv");
                        return true;
                    }
                    CloseServiceHandle(sv);
                    CloseServiceHandle(sh);
                    return false;
                }
                else
                {
                    CloseServiceHandle(sh);
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Returns whether the subtree of the given HKLM key was deleted; any failure, including a
        /// missing parent key, yields false.
        /// </summary>
        async Task<bool> RemoverChaveRegistro(string chave, int timeout = 10000)
        {
            return await Task.Run(() =>
            {
            // Waits timeout milliseconds (10 seconds by default) on the worker thread before
            // touching the registry.
            System.Threading.Thread.Sleep(timeout); //timeout antes de tirar o processo roda 10 segundos depois de desinstalar o serviço
                try
                {
                    // Example: SYSTEM\CurrentControlSet\Services\AtualizaSrv gives the parent
                    // SYSTEM\CurrentControlSet\Services\ (each kept part is followed by a
                    // backslash) and the child AtualizaSrv.
                    string[] pastas = chave.Split('\\');
                    string cc= "";
                    for (int i = 0; i < pastas.Length - 1; i++)
                    {
                        cc += pastas[i] + (i < pastas.Length - 1 ? @"\" : ""); 
                    }
                    using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(cc, true))
                    {
                        reg.GetSubKeyNames();
                        // Passing false means a missing child key is not treated as an error.
                        reg.DeleteSubKeyTree(pastas[pastas.Length - 1],false);
                    }
                    return true;
                }
                catch { return false; }
            });
        }
    }
}
