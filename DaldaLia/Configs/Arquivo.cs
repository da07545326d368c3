/*
 * Copies a note's XML or DANFE file into a dated backup folder under a root path and returns the
 * target file path. Each folder level is passed to Diretorio.VerificaDiretorio with true, and the
 * method goes on only when that returns true. The layout follows Enums.DirArquivos: AnoMes gives
 * root\yyyyMM and AnoDiaMes gives root\yyyy\MM. An existing target is never overwritten, and the
 * path is returned whether or not a copy happened.
 */
using System;
using System.IO;

namespace DaldaLia.Configs {
    public class Arquivo {
        #region Métodos

        /// <summary>
        /// Copia o XML para salvar no diretorio de backup
        /// </summary>
        public static string copyXML(string pathPrincipal, Enums.DirArquivos formatopasta, string nomeXML,
            DateTime Dia) {
            // Stays empty when the root check fails or formatopasta matches neither layout, so
            // callers get "" in those cases.
            var path = "";
            var filePath = "";
            if (Diretorio.VerificaDiretorio(pathPrincipal, true)) {
                if (formatopasta == Enums.DirArquivos.AnoMes) {
                    path = pathPrincipal + "\\" + Dia.ToString("yyyyMM");
                    // Set before the month folder is checked, so in this layout the path is
                    // returned even if that check fails; for nomeXML "123" it is
                    // root\yyyyMM\123-nfe.xml.
                    filePath = path + "\\" + nomeXML + "-nfe.xml";
                    if (Diretorio.VerificaDiretorio(path, true)) {
                        // The auxiliary XML is preferred when it exists; otherwise
                        // Config.CaminhoXML is the source.
                        if (File.Exists(Config.CaminhoXMLAux)) {
                            if (!File.Exists(filePath)) {
                                // With overwrite false, File.Copy throws IOException if the target
                                // appears between the existence check and the copy.
                                File.Copy(Config.CaminhoXMLAux, filePath, false);
                            }
                        } else {
                            if (!File.Exists(filePath)) {
                                File.Copy(Config.CaminhoXML, filePath, false);
                            }
                        }
                    }
                } else if (formatopasta == Enums.DirArquivos.AnoDiaMes) {
                    // The year folder must pass its check before the month folder inside it is
                    // checked.
                    path = pathPrincipal + "\\" + Dia.ToString("yyyy");
                    if (Diretorio.VerificaDiretorio(path, true)) {
                        path = pathPrincipal + "\\" + Dia.ToString("yyyy") + "\\" + Dia.ToString("MM");
                        if (Diretorio.VerificaDiretorio(path, true)) {
                            // Here filePath is set only once both folder checks pass, unlike in
                            // the AnoMes branch.
                            filePath = path + "\\" + nomeXML + "-nfe.xml";
                            if (!File.Exists(filePath)) {
                                if (File.Exists(Config.CaminhoXMLAux)) {
                                    if (!File.Exists(filePath)) {
                                        File.Copy(Config.CaminhoXMLAux, filePath, false);
                                    }
                                } else {
                                    if (!File.Exists(filePath)) {
                                        File.Copy(Config.CaminhoXML, filePath, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return filePath;
        }

        /// <summary>
        /// Copia o Danfe para salvar no diretorio de backup
        /// </summary>
        public static string copyDanfe(string pathPrincipal, Enums.DirArquivos formatopasta, string nomeXML,
            DateTime Dia) {
            var path = "";
            var filePath = "";
            if (Diretorio.VerificaDiretorio(pathPrincipal, true)) {
                if (formatopasta == Enums.DirArquivos.AnoMes) {
                    path = pathPrincipal + "\\" + Dia.ToString("yyyyMM");
                    // Named as in copyXML, but with the -nfe.pdf suffix.
                    filePath = path + "\\" + nomeXML + "-nfe.pdf";
                    if (Diretorio.VerificaDiretorio(path, true)) {
                        if (!File.Exists(filePath)) {
                            File.Copy(pathPrincipal, filePath, false);
                        }
                    }
                } else if (formatopasta == Enums.DirArquivos.AnoDiaMes) {
                    path = pathPrincipal + "\\" + Dia.ToString("yyyy");
                    if (Diretorio.VerificaDiretorio(path, true)) {
                        path = pathPrincipal + "\\" + Dia.ToString("yyyy") + "\\" + Dia.ToString("MM");
                        if (Diretorio.VerificaDiretorio(path, true)) {
                            filePath = path + "\\" + nomeXML + "-nfe.pdf";
                            if (!File.Exists(filePath)) {
                                File.Copy(pathPrincipal, filePath, false);
                            }
                        }
                    }
                }
            }

            return filePath;
        }

        #endregion
    }
}
