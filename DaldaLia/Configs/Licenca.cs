/*
 * Reads licence files through a native function and keeps their company, CNPJ, expiry date and
 * version. Listar scans the LicGer folder, including subfolders, for .LIC files, decodes each with
 * listLic and refills Config.Instancia.ListLic, which Config checks when a company is selected.
 */
using System;
using System.IO;

namespace DaldaLia.Configs
{
    public class Licenca
    {
        /// <summary>
        /// Native export: takes a file path in g and writes the decoded licence text back into t.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EFArq.dll",
        CharSet = System.Runtime.InteropServices.CharSet.Unicode, 
        CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int licenca([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]ref string t, 
                                                                            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]string g);
        public String empresa { get; set; }
        public String cnpj { get; set; }
        public DateTime validade { get; set; }
        public String versao { get; set; }

        public override string ToString()
        {
            string formato = "dd/MM/yyyy";
            return "Empresa: " + empresa + " \nCNPJ: " + cnpj + " \nValídade: " + validade.ToString(formato);
        }

        /// <summary>
        /// Text of 20 characters or fewer yields null. Longer text is split on '|', and each piece
        /// is matched by its first four letters in any case, with the rest as the value, so CNPJ123
        /// sets cnpj to 123. Pieces of four characters or fewer, or with other tags, are ignored.
        /// Missing tags leave the defaults, so a licence without VALI keeps DateTime.MinValue and
        /// counts as expired.
        /// </summary>
        public static Licenca listLic(String arquivo)
        {
            string t = "";
            licenca(ref t, arquivo);
            Licenca lic = new Licenca();
            if (t.Length > 20)
            {
                string[] paraGerar = t.Split('|');
                for (int j = 0; j < paraGerar.Length; j++)
                {
                    if (paraGerar[j].Length > 4 && paraGerar[j].Substring(0, 4).ToUpper().Equals("CNPJ"))
                    {
                        String cnpj = paraGerar[j].Substring(4, paraGerar[j].Length - 4);
                        lic.cnpj = cnpj;
                    }
                    else if (paraGerar[j].Length > 4 && paraGerar[j].Substring(0, 4).ToUpper().Equals("RAZA"))
                    {
                        String v_Empresa = paraGerar[j].Substring(4, paraGerar[j].Length - 4);
                        lic.empresa = v_Empresa;
                    }
                    else if (paraGerar[j].Length > 4 && paraGerar[j].Substring(0, 4).ToUpper().Equals("VALI"))
                    {
                        // DateTime.Parse uses the current culture and throws on bad text, which
                        // also ends Listar.
                        DateTime validade = DateTime.Parse(paraGerar[j].Substring(4, paraGerar[j].Length - 4));
                        lic.validade = validade;
                    }
                    else if (paraGerar[j].Length > 4 && paraGerar[j].Substring(0, 4).ToUpper().Equals("VERC"))
                    {
                        String versao = paraGerar[j].Substring(4, paraGerar[j].Length - 4);
                        lic.versao = versao;
                    }

                }
                return lic;
            }
            return null;
        }

        /// <summary>
        /// Reading Config.Instancia here builds the singleton if needed. The list is cleared first
        /// so that deleted files drop out of it.
        /// </summary>
        public static void Listar()
        {
            DirectoryInfo dir = new DirectoryInfo(Util.Utilitario.caminhoEXE() + "LicGer");
            FileInfo[] info = dir.GetFiles("*.LIC", SearchOption.AllDirectories);
            Config.Instancia.ListLic.Clear();
            foreach (FileInfo f in info)
            {
                Licenca lic = new Licenca();
                lic = listLic(f.FullName);
                if (lic != null)
                {
                   Config.Instancia.ListLic.Add(lic);
                }

            }
        }
    }
}
