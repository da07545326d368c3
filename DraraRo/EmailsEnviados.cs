/*
 * Describes one sent e-mail record, with Tipo attributes giving each stored field's type and size.
 * It also handles a failed send by moving the record's PDF and XML into Emails\ErroEnv under the
 * executable's path. CopyDanfeError moves the files under names taken from the record's number,
 * then writes an XML .err file with the record's fields, the new paths and the error text. Any
 * exception is passed to Utilitario.salvaErros instead of being thrown.
 */
using Log;
using MiraVia;
using MiraVia.Sqlite;
using Ninject;
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Util;

namespace DraraRo
{
    public class EmailsEnviados
    {

        public int codigo { get; set; }
        /// <summary>
        /// The second Tipo argument is the field's declared length, e.g. 18 for IdEmail and 9 for
        /// numero; codigo and opcao carry no attribute.
        /// </summary>
        [Tipo(TipoCampo.Varchar, 18)]
        public string IdEmail { get; set; }
        [Tipo(TipoCampo.Varchar, 9)]
        public string numero { get; set; }
        [Tipo(TipoCampo.Varchar, 80)]
        public string nome { get; set; }
        [Tipo(TipoCampo.Varchar, 30)]
        public string email { get; set; }
        [Tipo(TipoCampo.Date)]
        public DateTime data { get; set; }
        [Tipo(TipoCampo.Varchar, 255)]
        public string CamPdf { get; set; }
        [Tipo(TipoCampo.Varchar, 255)]
        public string CamXml { get; set; }
        [Tipo(TipoCampo.Varchar, 2)]
        public string Modelo { get; set; }
        [Tipo(TipoCampo.Varchar, 2)]
        public string Serie { get; set; }
        [Tipo(TipoCampo.Date)]
        public DateTime dataReenvio { get; set; }
        public int opcao { get; set; }



        /// <summary>
        /// arquivo is the PDF path and xml the XML path; both are moved, not copied, so they leave
        /// their original location. mensageErro goes into the record's erro element.
        /// </summary>
        public static void CopyDanfeError(EmailsEnviados env, string arquivo, string mensageErro, string xml)
        {
            string path = Utilitario.caminhoEXE() + "Logs";

            try
            {
                string arquivoPdf = Utilitario.caminhoEXE() + "Emails\\ErroEnv\\" + env.numero + ".pdf";
                string arquivoXml = Utilitario.caminhoEXE() + "Emails\\ErroEnv\\" + env.numero + ".xml";
                if (!Directory.Exists(Utilitario.caminhoEXE() + "Emails\\ErroEnv"))
                {
                    Directory.CreateDirectory(Utilitario.caminhoEXE() + "Emails\\ErroEnv");

                }

                // If ErroEnv already holds a PDF for this number, nothing is moved or written, so
                // a repeated failure for the same number leaves its files in place.
                if (!File.Exists(arquivoPdf))
                {

                    // Each file is moved only when it exists, so the record is written even when
                    // one of them is missing.
                    if (File.Exists(xml) && !File.Exists(arquivoXml))
                        File.Move(xml, arquivoXml);

                    if (File.Exists(arquivo))
                        File.Move(arquivo, arquivoPdf);



                    MemoryStream ms;
                    StreamReader sr;

                    ms = new MemoryStream();
                    // No XML declaration is written, so the .err content starts directly with the
                    // processar element.
                    XmlTextWriter xm = new XmlTextWriter(ms, Encoding.UTF8);
                    xm.Formatting = Formatting.Indented;


                    xm.WriteStartElement("processar"); //ROOT

                    xm.WriteStartElement("numnota");
                    xm.WriteString(env.numero);
                    xm.WriteEndElement();

                    xm.WriteStartElement("idmail");
                    xm.WriteString(env.IdEmail);
                    xm.WriteEndElement();

                    // pdf and xml hold the ErroEnv paths even when a source file was missing and
                    // nothing was moved; camxml and campdf keep the record's own paths.
                    xm.WriteStartElement("pdf");
                    xm.WriteString(arquivoPdf);
                    xm.WriteEndElement();

                    xm.WriteStartElement("xml");
                    xm.WriteString(arquivoXml);
                    xm.WriteEndElement();

                    xm.WriteStartElement("email");
                    xm.WriteString(env.email);
                    xm.WriteEndElement();

                    xm.WriteStartElement("cliente");
                    xm.WriteString(env.nome);
                    xm.WriteEndElement();

                    xm.WriteStartElement("camxml");
                    xm.WriteString(env.CamXml);
                    xm.WriteEndElement();

                    xm.WriteStartElement("campdf");
                    xm.WriteString(env.CamPdf);
                    xm.WriteEndElement();

                    xm.WriteStartElement("modelo");
                    xm.WriteString(env.Modelo);
                    xm.WriteEndElement();

                    xm.WriteStartElement("serie");
                    xm.WriteString(env.Serie);
                    xm.WriteEndElement();

                    xm.WriteStartElement("data");
                    // Only the day, month and year are written, in dd/MM/yyyy form, without the
                    // time.
                    xm.WriteString(env.data.ToString("dd/MM/yyyy"));
                    xm.WriteEndElement();

                    xm.WriteStartElement("erro");
                    xm.WriteString(mensageErro);
                    xm.WriteEndElement();

                    xm.WriteEndElement(); //fim do root

                    xm.Flush();

                    ms.Position = 0;

                    sr = new StreamReader(ms);
                    string content = sr.ReadToEnd();

                    // The record name joins IdEmail, number, model and series with "_", e.g.
                    // "12", "345", "55" and "1" give "12_345_55_1.err".
                    StreamWriter arq = new StreamWriter(Utilitario.caminhoEXE() + "Emails\\ErroEnv\\" + env.IdEmail + "_" + env.numero + "_" + env.Modelo + "_" + env.Serie + ".err");

                    arq.Write(content);
                    arq.Flush();
                    arq.Close();
                    xm.Close();
                    sr.Close();


                }

            }
            catch (Exception e1)
            {
                // Errors go to salvaErros with the Logs folder path as target, not Config.ArqLog.
                Utilitario.salvaErros(e1, path);
            }
        }





    }
}
