/*
 * Writes timestamped lines to a log file in C:\Logs and silently does nothing when that folder
 * doesn't exist. Each call to Add reads the whole existing file, appends one line formatted as
 * HHmmss_message, and rewrites the file. Any error is swallowed, so logging never fails its
 * caller.
 */
using System;
using System.IO;
using System.Text;

namespace Update
{
    public class _Log
    {
        static string folder = @"C:\Logs";
        /// <summary>
        /// Computed once when the class is first used, so the file name keeps that moment's date
        /// for the life of the process.
        /// </summary>
        static string path = string.Format("{0}\\AtaualizaSrv{1:yyyyMMyy}.log", folder, DateTime.Now);
        public static void Add(string dados)
        {
            //se não existir  pasta, retorna
            if (!Directory.Exists(folder))
                return;

            try
            {
                StringBuilder st = new StringBuilder();
                //adiciona se o arquivo existe
                if (File.Exists(path))
                {                    
                    //lê o conteudo
                    using (StreamReader r = new StreamReader(path))
                    {
                        st.AppendLine(r.ReadToEnd());
                        r.Close();
                    }
                }
                //adiciona nova linha do log
                st.AppendLine(string.Format("{0:HHmmss}_{1}", DateTime.Now, dados));
                using (StreamWriter w = new StreamWriter(path))
                {
                    w.WriteLine(st.ToString());
                    w.Flush();
                    w.Close();
                }
            }
            catch (Exception ex)
            {
                //não se pode fazer nada
            }
        }
    }
}
