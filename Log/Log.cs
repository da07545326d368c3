/*
 * Appends timestamped lines to daily text files in a log directory. Logs keeps the directory and
 * base name. Add either builds a path per day and per log type, or passes the entry to Debug,
 * which writes to one shared daily debug file. Both paths create the directory, write a header
 * line when the file is new, and silently drop any exception.
 */
namespace Log
{
    using System;
    using System.IO;

    public class Logs
    {
        string nome;
        private string DiretorioLog = "Logs";
        string path = "";

        public Logs(string DiretorioLog = "Logs", string nomelog = "log")
        {
            this.DiretorioLog = DiretorioLog;
            nome = nomelog;
        }

        public void Add(string conteudo, string titulo, TipoLog tipo = TipoLog.Informacao, bool debugar = false)
        {    //Caso deseje um Log diferente para vultiplos tipos
            // With name "log" and type Erro this yields Logs\log_<yyyyMMdd>_Erro.log, so each enum
            // value gets its own daily file.
            path = $"{DiretorioLog}\\{nome}_{DateTime.Now:yyyyMMdd}_{tipo}.log";
            // In debug mode nome and tipo are ignored.
            if (debugar)
            {
                Debug(conteudo, titulo);
                return;
            }
            try
            {
                Directory.CreateDirectory(DiretorioLog);
                // Checked before AppendText creates the file, so the header is written only once.
                var createText = !File.Exists(path);

                using (var sw = File.AppendText(path))
                {
                    if (createText)
                    {
                        sw.WriteLine("*** Início do LOG ***");
                    }

                    sw.WriteLine(DateTime.Now.ToString("HHmmss") + " " + titulo.ToUpper() + " => " + conteudo);
                }
            }
            catch
            {
            }
        }

        private void Debug(string conteudo, string titulo)
        {
            try
            {
                path = $"{DiretorioLog}\\{DateTime.Now:yyyyMMdd}_DEBUG.log";
                Directory.CreateDirectory(DiretorioLog);

                var createText = !File.Exists(path);

                using (var sw = File.AppendText(path))
                {
                    if (createText)
                    {
                        sw.WriteLine("*** Início do LOG ***");
                    }

                    // Adds milliseconds to the timestamp, with no spaces around the arrow.
                    sw.WriteLine(DateTime.Now.ToString("HHmmss.fff") + " " + titulo.ToUpper() + "=>" + conteudo);
                }
            }
            catch
            {
            }
        }

    }

    public enum TipoLog
    {
        Informacao,
        Dados,
        Erro,
        Debug,
        Email,
        Trace,
        Processo
    }

}
