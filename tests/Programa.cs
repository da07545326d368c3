using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests
{
    /// <summary>
    /// Runs the built programs (the shared program folder, bin/ at the root) as their users do:
    /// a copy of that folder, mono, MONO_IOMAP=all and LANG=pt_BR.UTF-8.
    /// </summary>
    static class Programa
    {
        public static readonly string Origem = Path.GetFullPath(Path.Combine(Ambiente.Exe, "..", "..", "..", "bin"));

        /// <summary>
        /// A fresh copy of the program folder, with the company settings the tests use.
        /// </summary>
        public static string Pasta()
        {
            string pasta = Path.Combine(Ambiente.Pasta, "programa_" + Guid.NewGuid().ToString("N"));
            foreach (string arquivo in Directory.GetFiles(Origem, "*", SearchOption.AllDirectories))
            {
                string relativo = arquivo.Substring(Origem.Length + 1);
                if (relativo.StartsWith("Data") || relativo.StartsWith("Emails") || relativo.StartsWith("Logs") || relativo.StartsWith("Conf"))
                {
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(pasta, relativo)));
                File.Copy(arquivo, Path.Combine(pasta, relativo));
            }
            Directory.CreateDirectory(Path.Combine(pasta, "Conf"));
            Directory.CreateDirectory(Path.Combine(pasta, "Logs"));
            File.Copy(Path.Combine(Ambiente.Exe, "Conf", "CFIni.ini"), Path.Combine(pasta, "Conf", "CFIni.ini"));
            return pasta;
        }

        public static int Executa(string pasta, string exe, int segundos, params string[] argumentos)
        {
            var info = new ProcessStartInfo("mono", exe + " " + string.Join(" ", argumentos.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = pasta,
                UseShellExecute = false
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["LANG"] = "pt_BR.UTF-8";
            using (Process processo = Process.Start(info))
            {
                if (!processo.WaitForExit(segundos * 1000))
                {
                    processo.Kill();
                    return -1;
                }
                return processo.ExitCode;
            }
        }

        /// <summary>
        /// The command lines (arguments separated by NUL) of the running processes, by id.
        /// </summary>
        public static IEnumerable<(int id, string linha)> Processos()
        {
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                string linha;
                try
                {
                    linha = File.ReadAllText(Path.Combine(dir, "cmdline"));
                }
                catch (Exception)
                {
                    continue;
                }
                if (int.TryParse(Path.GetFileName(dir), out int id))
                {
                    yield return (id, linha);
                }
            }
        }

        /// <summary>
        /// Ends the processes whose command line holds trecho, such as a DraraRo that DaldaLia
        /// started from a program folder.
        /// </summary>
        public static void Encerra(string trecho)
        {
            foreach (var processo in Processos().Where(p => p.linha.Contains(trecho)).ToList())
            {
                try
                {
                    Process.GetProcessById(processo.id).Kill();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
