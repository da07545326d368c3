using Log;
using Ninject;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Util;
using MiraVia.Sqlite;
using DaldaLia;

namespace DraraRo
{
    public partial class frmIni : Form
    {

        private Logs log = new Logs(Utilitario.caminhoEXE() + "Logs", "Monitor");
        private string BaseDados = Utilitario.caminhoEXE() + @"Data\VelteTec.DB";

        public frmIni()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Doubles single quotes for the SQL literal, so "O'Neil" becomes "O''Neil". Null becomes
        /// an empty string.
        /// </summary>
        private static string EscapaSql(string valor)
        {
            return (valor ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Verifica se um email foi gerado para enviar
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            log.Add("Iniciando Monitoramento de email", "monitor", TipoLog.Trace, false);
            // This returns before the timer is disabled, so the check keeps repeating on every
            // tick until the folder appears.
            if (!System.IO.Directory.Exists(Utilitario.caminhoEXE() + "Emails\\Enviar"))
                return;
            // The timer stays off while files are processed so a slow send can't overlap with the
            // next tick. Every exit path turns it back on.
            timer1.Enabled = false;
            DirectoryInfo diretorio = new DirectoryInfo(Utilitario.caminhoEXE() + "Emails\\Enviar");
            FileInfo[] arquivos = diretorio.GetFiles("*.proc", SearchOption.TopDirectoryOnly);
            if (arquivos.Length < 1)
            { Close(); }
            foreach (FileInfo fi in arquivos)
            {
                log.Add("Iniciando envio de e-mail", "monitor", TipoLog.Trace, false);
                //verifica se existe guardado as configuraões de email rem cada arquivo
                string pathDir = "";
                string pathXml = "",camXml="",camPdf="";
                bool reenviar = false;
                EmailsEnviados env = new EmailsEnviados();
                #region Dados PDF
                XmlDocument xmld = new XmlDocument();
                try
                {
                    xmld.Load(fi.FullName);
                    XmlNode elemList = xmld.SelectSingleNode("//processar");
                    // A file without a processar element makes elemList null, and iterating over
                    // it throws. The outer catch logs the error and leaves the file in place.
                    foreach (XmlNode child in elemList)
                    {
                        if (child.Name == "idmail")
                            env.IdEmail = child.InnerText;
                        else if (child.Name == "pdf")
                            pathDir = child.InnerText;
                        else if (child.Name == "numnota")
                            env.numero = child.InnerText;
                        else if (child.Name == "email")
                            env.email = child.InnerText;
                        else if (child.Name == "cliente")
                            env.nome = child.InnerText;
                        else if (child.Name == "data")
                            env.data = DateTime.Parse(child.InnerText);
                        else if (child.Name == "xml")
                            pathXml = child.InnerText;
                        else if (child.Name == "camxml")
                            camXml = child.InnerText;
                        else if (child.Name == "campdf")
                            camPdf = child.InnerText;
                        else if (child.Name == "reenviar")
                            reenviar = "1".Equals(child.InnerText.Trim());
                        else if (child.Name == "serie")
                            env.Serie = child.InnerText;
                        else if (child.Name == "modelo")
                            env.Modelo = child.InnerText; 
                        else if (child.Name == "remetete")
                            env.Modelo = child.InnerText;
                        
                    }
                    // This normalises the number so it matches earlier rows, for example "000123"
                    // becomes "123". A number that isn't an integer is kept as is.
                    if (int.TryParse(env.numero,out int valueInt))
                    {
                        env.numero = valueInt.ToString();
                    }
                    env.CamPdf =camPdf;
                    env.CamXml = camXml;

                    // When the PDF path doesn't exist, nothing is sent or deleted, and the job is
                    // seen again on the next tick.
                    if (System.IO.File.Exists(pathDir))
                    {
                        if (Config.listaEmail.Count < 1)
                        {
                            // Returning here leaves the job file in place and skips the rest of
                            // this tick's files. The timer is re-enabled so the job is retried
                            // about ten seconds later.
                            timer1.Enabled = true;
                            return;
                        }
                        int index = Config.listaEmail.FindIndex(x=>Utilitario.removeCaracter(x.IdEmail)== Utilitario.removeCaracter(env.IdEmail));
                        // If no sender matches the job's idmail after removeCaracter, the entry
                        // marked Padrao is used. If neither exists, the job file stays and the
                        // next file is processed.
                        if (index < 0)
                            index = Config.listaEmail.FindIndex(x => x.Padrao==true);
                        if (index > -1)
                        {
                            Config.listaEmail[index].Anexo.Clear();
                            EMailEF em = Config.listaEmail[index];
                            em.Anexo.Add(pathDir);
                            string textoMensagem = Config.listaEmail[index].Mensagem;
                            if (pathXml.Length < 8 || !System.IO.File.Exists(pathXml))
                            {
                                // An XML path shorter than 8 characters is treated as missing. The
                                // job file is kept for the next tick.
                                timer1.Enabled = true;
                                return;
                            }
                            string DocTitulo = "Documento";
                            if (env.Modelo == "55")
                                DocTitulo = "Nota Fiscal Eletrônica";
                            else if (env.Modelo == "65")
                                DocTitulo = "Cupom Fiscal Eletrônico";
                            else
                                DocTitulo = "Documento ";
                            log.Add("Anexando arquivo", "monitor", TipoLog.Trace,false);

                            em.Anexo.Add(pathXml);
                            // The subject takes the form "<title> <number> - <sender name>", for
                            // example "Nota Fiscal Eletrônica 123 - <sender name>".
                            em.Assunto = DocTitulo + " " + env.numero + " - " + Config.listaEmail[index].NameRemetente;
                            em.EmailDestinatario = env.email;
                            if (em.Mensagem.Contains("#numero#"))
                            {
                                em.Mensagem = em.Mensagem.Replace("#numero#", DocTitulo + " Número " + env.numero);
                            }
                            if (em.Mensagem.Contains("#cliente#"))
                            {
                                em.Mensagem = em.Mensagem.Replace("#cliente#", env.nome);
                            }
                            if (em.Mensagem.Contains("#data#"))
                            {
                                // The date is written as day/month/year with two-digit day and
                                // month.
                                em.Mensagem = em.Mensagem.Replace("#data#", string.Format("{0:dd/MM/yyyy}", env.data));
                            }
                            if (em.Mensagem.Contains("#serie#"))
                            {
                                em.Mensagem = em.Mensagem.Replace("#serie#", env.Serie ?? "");
                            }
                            DataController DB = NinjectLoc.Kernel.Get<DataController>();
                            DB.setStringConexao(BaseDados);
                            log.Add($"Verificando se a nota {env.numero} e email {env.email} com mesmos dados ja foi enviado", "email", TipoLog.Debug);
                            // A document counts as already sent when a row matches idemail,
                            // numero, modelo and serie. Setting reenviar to "1" bypasses this
                            // check and updates the row instead of inserting one.
                            if (DB.ExisteDados<EmailsEnviados>("idemail='" + EscapaSql(env.IdEmail) + "' and numero='" + EscapaSql(env.numero) + "' and modelo=='" + EscapaSql(env.Modelo) + "' and serie=='" + EscapaSql(env.Serie) + "'") == false || reenviar == true)
                            {
                                log.Add(reenviar == true?$"Iniciando  reenvido de e-mail. Número {env.numero} e email {env.email}":$"Iniciando envido de e-mail Número {env.numero} e email {env.email}" , "email", TipoLog.Debug);
                                string retorno = "";
                                string nameFile = "";
                                if (System.IO.File.Exists(env.CamPdf))
                                    nameFile = "Em anexo: " + new FileInfo(env.CamPdf).Name;
                                if (System.IO.File.Exists( pathXml))
                                    nameFile += "\nEm anexo: " + new FileInfo(pathXml).Name;
                                // Attachment names are appended after placeholder replacement.
                                // Only files that exist at this point are listed.
                                em.Mensagem += "\n\r" + nameFile;
                                if (em.Opcao == 0)
                                {
                                    retorno = EMailEF.EnviaEmailOpcao1(em);
                                    string camCC = (em.EmailCC != null ? " CC:" + em.EmailCC : "");
                                    log.Add($"Email {em.EmailDestinatario} {camCC}, Número NFe/NFCe {env.numero}, modelo { env.Modelo}, série {env.Serie}, mensagem: {retorno} erro{ EMailEF.MensagemErro}", "email", TipoLog.Debug,false);
                                }
                                else
                                {
                                    retorno = EMailEF.EnviaEmail(em);
                                    string camCC = (em.EmailCC != null ? " CC:" + em.EmailCC : "");
                                    log.Add($"Email {em.EmailDestinatario} {camCC}, Número NFe/NFCe {env.numero} enviado com sucesso", "email", TipoLog.Debug,false);
                                }
                                // MensagemErro is static and is logged whenever it is non-empty,
                                // whichever send method ran.
                                if (!String.IsNullOrWhiteSpace(EMailEF.MensagemErro))
                                {
                                    log.Add(EMailEF.MensagemErro ?? "", "email", TipoLog.Erro,false);

                                }
                                log.Add("Email enviado", "monitor", TipoLog.Debug,false);
                                // Only a result longer than three characters that starts with
                                // "ENV", in any case, counts as sent. A result of exactly "ENV" or
                                // an empty string takes the failure branch.
                                if (retorno.Length > 3 && retorno.Substring(0, 3).ToUpper() == "ENV")
                                {
                                    if (reenviar == true)
                                    {
                                        log.Add($"Email com documento numero { env.numero}, modelo { env.Modelo}, série {env.Serie} reenviado e gravado no banco de dados", "Enviado", TipoLog.Debug, false);
                                        env.dataReenvio = DateTime.Now;
                                        if (DB.Update<EmailsEnviados>(env, "idemail='" + EscapaSql(env.IdEmail) + "' and numero='" + EscapaSql(env.numero) + "' and modelo=='" + EscapaSql(env.Modelo) + "' and serie=='" + EscapaSql(env.Serie) + "'") < 1)
                                            log.Add(" update com os dados: idemail='" + env.IdEmail + "' and numero='" + env.numero + "' and modelo=='" + env.Modelo + "' and serie=='" + env.Serie + $"',não afetou nenhuma linda", "Update dados", TipoLog.Debug,false);
                                         
                                    }
                                    else
                                    {
                                        log.Add("Inserido email com documento numero " + env.numero+ ", modelo "+ env.Modelo +", série "+env.Serie +" no banco de dados", "Dados", TipoLog.Debug,false);

                                        // DateTime.MinValue marks a row that has never been
                                        // resent.
                                        env.dataReenvio = DateTime.MinValue;
                                        DB.Insert<EmailsEnviados>(env);
                                    }

                                        try
                                    {
                                        if (System.IO.File.Exists(fi.FullName))
                                            System.IO.File.Delete(fi.FullName);
                                        if (System.IO.File.Exists(pathDir))
                                            System.IO.File.Delete(pathDir);
                                        // The XML path is derived by replacing every "pdf" in the
                                        // PDF path, including in folder names. For example,
                                        // "C:\Nfe\pdf\123.pdf" becomes "C:\Nfe\xml\123.xml".
                                        string pathDirXml = pathDir.Replace("pdf", "xml");
                                        if (System.IO.File.Exists(pathDirXml))
                                            System.IO.File.Delete(pathDirXml);
                                    }
                                    catch (Exception erro)
                                    {
                                        log.Add(erro.Message, "Error", TipoLog.Erro,false);
                                        Erro.Show(erro, "Erro ocorrido", "---");
                                    }
                                }
                                else
                                {
                                    log.Add("Email não enviado Número "+env.numero+" e email "+env.email, "monitor", TipoLog.Debug,false);
                                    try
                                    {
                                        // On failure, the PDF and XML are copied by CopyDanfeError
                                        // before the job, PDF and XML are deleted, so the job is
                                        // not retried.
                                        EmailsEnviados.CopyDanfeError(env, pathDir, retorno, pathXml);
                                        System.IO.File.Delete(fi.FullName);
                                        System.IO.File.Delete(pathDir);
                                        System.IO.File.Delete(pathXml);

                                    }
                                    catch (Exception erro)
                                    {
                                        log.Add(erro.Message, "Error", TipoLog.Erro,false);

                                    }
                                }

                            }
                            else
                            {
                                try
                                {
                                    // An already-sent document with no resend flag is discarded
                                    // without sending.
                                    System.IO.File.Delete(fi.FullName);
                                    System.IO.File.Delete(pathDir);
                                    if (System.IO.File.Exists(pathXml))
                                        System.IO.File.Delete(pathXml);
                                }
                                catch (Exception erro)
                                {
                                    log.Add(erro.Message, "Error", TipoLog.Erro,false);

                                }
                            }
                            // This restores the template that the placeholder replacement and the
                            // attachment list changed. Without it, the next job sharing this
                            // sender would get the previous customer's text.
                            Config.listaEmail[index].Mensagem = textoMensagem;
                            em.Anexo.Clear();
                            em = null;
                        }
                        #endregion
                    }
                }

                catch (Exception erro)
                {
                    // A failure for one file is logged and the loop continues with the next file.
                    // The job file is not deleted.
                    log.Add(erro.Message, "Error", TipoLog.Erro,false);

                }
                env = null;
            }
            log.Add("Finalizando o monitor", "email", TipoLog.Debug,false);
            timer1.Enabled = true;
        }

        private void frmIni_Load(object sender, EventArgs e)
        {
            // The form is hidden, sized to zero and placed off screen so only the timer works in
            // the background.
            Visible = false;
            Opacity = 0;
            Width = 0;
            Height= 0;
            Location = new System.Drawing.Point(-20,-20);
        }
    }
}
