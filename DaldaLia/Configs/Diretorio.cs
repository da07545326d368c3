/*
 * Prepares the folder tree next to the executable and builds dated output folders. DiretorioPadrao
 * creates the fixed folders through VerificaDiretorio and logs each step. CaminhoDANFE uses the
 * same helper to create year and month folders under a given root, returning their path or an
 * empty string.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Util;

namespace DaldaLia.Configs
{
    class Diretorio
    {
        /// <summary>
        /// VerificaDiretorio catches its own creation errors, so this catch only sees failures from
        /// building paths or logging. Rep is created without a log line.
        /// </summary>
        public static void DiretorioPadrao()
        {
            try
            {
                VerificaDiretorio(Utilitario.caminhoEXE() + "Danfe", true);
                Config.Log.Add("Criado diretorio DANFE", "Diretorio", Log.TipoLog.Informacao, false);

                VerificaDiretorio(Utilitario.caminhoEXE() + "Rep", true);

                VerificaDiretorio(Utilitario.caminhoEXE() + "Xml", true);
                Config.Log.Add("Criado diretorio XML", "Diretorio", Log.TipoLog.Informacao, false);

                VerificaDiretorio(Utilitario.caminhoEXE() + "Conf", true);
                Config.Log.Add("Criado diretorio Conf", "Diretorio", Log.TipoLog.Informacao, false);

                VerificaDiretorio(Utilitario.caminhoEXE() + "LicGer", true);
                Config.Log.Add("Criado diretorio LicGer", "Diretorio", Log.TipoLog.Informacao, false);

                VerificaDiretorio(Utilitario.caminhoEXE() + "Emails", true);
                Config.Log.Add("Criado diretorio Emails", "Diretorio", Log.TipoLog.Informacao, false);

                VerificaDiretorio(Utilitario.caminhoEXE() + "Emails" + "\\" + "Enviar", true);
                Config.Log.Add("Criado diretorio Emails\\Enviar", "Diretorio", Log.TipoLog.Informacao, false);

                VerificaDiretorio(Utilitario.caminhoEXE() + "Emails" + "\\" + "ErroEnv", true);
                Config.Log.Add("Criado diretorio Emails\\ErroEnv", "Diretorio", Log.TipoLog.Informacao, false);

                VerificaDiretorio(Utilitario.caminhoEXE() + "Logs", true);
                Config.Log.Add("Criado diretorio Logs", "Diretorio", Log.TipoLog.Informacao, false);

                VerificaDiretorio(Utilitario.caminhoEXE() + "Data", true);
                Config.Log.Add("Criado diretorio Data", "Diretorio", Log.TipoLog.Informacao, false);
            }
            catch (Exception ex)
            {
                Config.Log.Add(ex.Message, "ERROR", Log.TipoLog.Erro, false);
            }
        }

        /// <summary>
        /// Verifica se um diretorio específico existe e opcionalmente
        /// criar o diretorio caso que não exista.
        /// </summary>
        /// <returns>True ou False</returns>
        public static bool VerificaDiretorio(string dir, bool criar)
        {
            if (criar == false)
            {
                if (Directory.Exists(dir))
                {
                    return true;
                }

                return false;
            }
            else
            {
                if (!Directory.Exists(dir))
                {
                    try
                    {
                        Directory.CreateDirectory(dir);
                    }
                    catch (Exception exception)
                    {
                        Config.Log.Add(exception.Message, "ERROR", Log.TipoLog.Erro, false);
                        return false;
                    }
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// With tiposalva 0 the month folder is nested inside the year folder, so a day in March
        /// gives root\yyyy\03; with 1 a single folder such as root\yyyy03 is made. Each level is
        /// created as needed. Any other tiposalva, or a folder that can't be created, returns an
        /// empty string.
        /// </summary>
        public static string CaminhoDANFE(String caminhoPrincipal, int tiposalva, DateTime Dia)
        {
            string result = "";

            switch (tiposalva)
            {
                case 0:
                    result = caminhoPrincipal + "\\" + Dia.ToString("yyyy");
                    if (VerificaDiretorio(result, true))
                    {
                        result = caminhoPrincipal + "\\" + Dia.ToString("yyyy") + "\\" + Dia.ToString("MM");
                        if (VerificaDiretorio(result, true))
                        {
                            return result;
                        }
                    }
                    break;
                case 1:
                    result = caminhoPrincipal + "\\" + Dia.ToString("yyyyMM");
                    if (VerificaDiretorio(result, true))
                    {
                        return result;
                    }
                    break;
                default:
                    break;
            }
            return "";
        }
    }
}
