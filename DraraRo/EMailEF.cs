/*
 * Holds one e-mail account's settings together with the message fields of a single send, and
 * provides static methods that act on such an object. The send methods build a message from
 * sender, recipients, CC, subject, text and attachment paths, and deliver it over SMTP through
 * either System.Net.Mail or MailKit. RecebeEmail connects to the same account's POP3 server.
 * Salvar and SalvaConfig write the configuration file that Config.carregaConfig reads back. The
 * password is decrypted with chaveMDEmail at each authentication, and per-recipient errors collect
 * in the shared static MensagemErro.
 */
using MimeKit;
using MailKit.Net;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Xml;
using Util;

namespace DraraRo
{
    public class EMailEF
    {
        /// <summary>
        /// Every encrypt and decrypt call in this file and in Config uses this key, so a config
        /// file must be read with the same key it was written with.
        /// </summary>
        public const string chaveMDEmail = DaldaLia.EMail.EMailEF.chaveMDEmail;

        /// <summary>
        /// Static and only appended to in this file, so messages from all calls accumulate until a
        /// caller resets it.
        /// </summary>
        public static string MensagemErro { get; set; } = "";

        public string IdEmail { get; set; }
        public string EmailRemtente { get; set; }
        public string NameRemetente { get; set; }
        /// <summary>
        /// May hold several addresses separated by ';', which EnviaOpcao1 and EnviaEmail split;
        /// EnviaMensagemEmail uses it as one address.
        /// </summary>
        public string EmailDestinatario { get; set; }
        public string NameDestinatario { get; set; }
        /// <summary>
        /// Kept in encrypted form; each method that authenticates decrypts it with chaveMDEmail
        /// first.
        /// </summary>
        public string PassWord { get; set; }
        public string ServidorPop { get; set; }
        public string servidorSMTP { get; set; }
        public string EmailCC { get; set; }
        public int PortaSaida { get; set; }
        public int Prioridade_ { get; set; }
        public int PortaEntrada { get; set; }
        /// <summary>
        /// Used by the MailKit POP3 and SMTP connections; EnviaEmailOpcao1 ignores it and always
        /// uses SSL on port 587.
        /// </summary>
        public SecureSocketOptions SSL { get; set; } = SecureSocketOptions.SslOnConnect;
        /// <summary>
        /// File paths; each file is opened and read when the message is built for sending.
        /// </summary>
        public List<string> Anexo { get; set; } = new List<string>();
        public bool Padrao { get; set; }
        public bool BodyHtml { get; set; }
        public string Assunto { get; set; }
        public string Mensagem { get; set; }
        public string MessageId { get; set; }
        private MimeMessage email = new MimeMessage();
        public int Opcao { get; set; }

        public static string RecebeEmail(EMailEF email)
        {
            string listString = string.Empty;

            string ret = string.Empty;

            int quantidade = 0;
            using (Pop3Client pop = new Pop3Client())
            {
                // Connect and Authenticate throw on failure and nothing here catches them, so the
                // caller receives the exception; the using block releases the client either way.
                pop.Connect(email.ServidorPop, email.PortaEntrada, email.SSL);
                pop.Authenticate(email.EmailRemtente, Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, email.PassWord));
                quantidade = pop.Count;
                for (int e = 0; e < 2000; e++)
                {
                    for (int i = quantidade; i > 0; i--)
                    {
                        MimeMessage message = pop.GetMessage(i);
                        string subject = message.Subject;
                        string msg = message.TextBody;

                        string url = string.Empty;
                        ret = string.Empty;

                        if (msg != null)
                        { ret = msg; }


                    }

                }

            }



            return ret;

        }



        /// <summary>
        /// Sends through System.Net.Mail rather than the MailKit client. Port 587 with SSL is fixed,
        /// ignoring PortaSaida and SSL; returns "Enviado" on success and "" on failure, with the
        /// error appended to MensagemErro.
        /// </summary>
        public static string EnviaEmailOpcao1(EMailEF email)
        {
            string valor = "";
            // Both objects are disposed in finally, so they are released on success and on
            // failure.
            System.Net.Mail.SmtpClient Client = new System.Net.Mail.SmtpClient();
            MailMessage Mail = new MailMessage();
            try
            {
                Client.Host = email.servidorSMTP;
                Client.Port = 587;
                Client.EnableSsl = true;

                Client.Credentials = new NetworkCredential(email.EmailRemtente, Utilitario.geraDescriptografia(chaveMDEmail, email.PassWord));

                Mail.Sender = new MailAddress(email.EmailRemtente);
                Mail.From = new MailAddress(email.EmailRemtente);
                // CC is added as given only when it contains '@'; a null or '@'-less value is
                // skipped silently.
                if (email.EmailCC != null)
                {
                    if (email.EmailCC.Contains("@"))
                        Mail.CC.Add(email.EmailCC);
                }

                if (email.EmailDestinatario.Contains(";"))
                {

                    string[] destinatarios = email.EmailDestinatario.Split(';');

                    if (destinatarios.Length > 0)
                    {
                        foreach (string em in destinatarios)
                        {
                            try
                            {
                                string endereco = em.Trim();
                                if (endereco.Contains("@") && endereco.Length > 5)
                                    Mail.To.Add(new MailAddress(endereco));
                            }
                            catch (Exception e)
                            {
                                // A rejected address is recorded and skipped; the loop goes on
                                // with the remaining parts.
                                MensagemErro += e.Message;
                            }
                        }
                    }


                }
                else
                    Mail.To.Add(new MailAddress(email.EmailDestinatario));

                Mail.Subject = email.Assunto;
                Mail.Body = email.Mensagem;
                Mail.IsBodyHtml = false;
                Mail.Priority = System.Net.Mail.MailPriority.Normal;

                List<System.Net.Mail.Attachment> anexos = new List<System.Net.Mail.Attachment>();
                if (email.Anexo != null && email.Anexo.Count > 0)
                {
                    // Attachment opens each path as it is constructed, so a missing file throws
                    // here and the outer catch ends the send.
                    foreach (string anexo in email.Anexo)
                        anexos.Add(new System.Net.Mail.Attachment(anexo));

                    if (anexos.Count > 0)
                    {
                        for (int i = 0; i < anexos.Count; i++)
                            Mail.Attachments.Add(anexos[i]);
                    }

                }

                Client.Send(Mail);

                // Disposing the attachments after Send releases the file handles they opened.
                if (anexos.Count > 0)
                {
                    for (int i = 0; i < anexos.Count; i++)
                        anexos[i].Dispose();
                }
                Client.Dispose();
                Mail.Attachments.Clear();
                
                // Reached only after Send returns without an exception.
                valor = "Enviado";
            }
            catch (Exception e)
            {
                // Failures are appended to MensagemErro rather than returned; the caller sees only
                // the empty result.
                MensagemErro += e.Message;
            }
            finally
            {
                Client.Dispose();
                Mail.Dispose();
                Mail = null;
                GC.Collect();

            }

            return valor;
        }

        /// <summary>
        /// Sends through the MailKit SMTP client using the account's own port and SSL option. Only
        /// SmtpCommandException is caught and returned as text; other failures propagate to the
        /// caller.
        /// </summary>
        public static string EnviaEmail(EMailEF email)
        {
            try
            {
                MimeMessage msg = new MimeMessage();

                msg.From.Add(new MailboxAddress(email.EmailRemtente.Split('@')[0], email.EmailRemtente));

                msg.Sender = new MailboxAddress(email.EmailRemtente.Split('@')[0], email.EmailRemtente);
                if (email.EmailCC != null)
                {
                    if (email.EmailCC.Contains("@"))
                        msg.Cc.Add(MailboxAddress.Parse(email.EmailCC));
                }


                // Same ';' filtering as EnviaEmailOpcao1: trimmed parts are kept only with '@' and
                // more than five characters, and failing entries are appended to MensagemErro.
                if (email.EmailDestinatario.Contains(";"))
                {

                    string[] destinatarios = email.EmailDestinatario.Split(';');

                    if (destinatarios.Length > 0)
                    {
                        foreach (string em in destinatarios)
                        {
                            string endereco = em.Trim();
                            if (endereco.Contains("@") && endereco.Length > 5)
                            {
                                try
                                {
                                    MailboxAddress to = new MailboxAddress(endereco.Split('@')[0], endereco);
                                    msg.To.Add(to);
                                }
                                catch (Exception e)
                                {
                                    MensagemErro += e.Message;
                                }
                            }


                        }
                    }


                }
                else
                    msg.To.Add(new MailboxAddress(email.EmailDestinatario.Split('@')[0], email.EmailDestinatario));

                // ResentMessageId gets the local time as a 14-digit yyyyMMddHHmmss string;
                // MessageId is not set here.
                msg.ResentMessageId = DateTime.Now.ToString("yyyyMMddHHmmss");

                msg.Subject = email.Assunto;
                // Sent as is when Anexo is empty.
                msg.Body = new TextPart("plain")
                {
                    Text = email.Mensagem
                };


                using (MailKit.Net.Smtp.SmtpClient mc = new MailKit.Net.Smtp.SmtpClient())
                {
                    // Connect and Authenticate run before attachments are added, so a missing
                    // attachment file throws only after the session is open. That exception is not
                    // a SmtpCommandException and reaches the caller.
                    mc.Connect(email.servidorSMTP, email.PortaSaida, email.SSL);
                    mc.Authenticate(email.EmailRemtente, Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, email.PassWord));
                    BodyBuilder bodyBuilder = new BodyBuilder { TextBody = email.Mensagem };
                    if (bodyBuilder.Attachments.Count > 0)
                    {
                        bodyBuilder.Attachments.Clear();
                    }
                    // With attachments, the body is rebuilt from the BodyBuilder, which carries
                    // the same text.
                    if (email.Anexo != null && email.Anexo.Count > 0)
                    {
                        foreach (string item in email.Anexo)
                            bodyBuilder.Attachments.Add(item);

                        msg.Body = bodyBuilder.ToMessageBody();
                    }

                    msg.Priority = MessagePriority.Normal;

                    mc.Send(msg);
                    msg = null;


                }
            }
            catch (SmtpCommandException e)
            {
                // Only server command errors become a returned message; callers must treat any
                // result other than "Enviado" as error text.
                return (e.Message);
            }

            return "Enviado";
        }

        /// <summary>
        /// Sends a fixed test message with subject and body "teste" to one recipient over MailKit,
        /// using the account's SMTP host, outgoing port and SSL option, plus any Anexo files.
        /// EmailDestinatario is not split on ';' and no CC is added. Returns "Enviado" or the
        /// SmtpCommandException message; other exceptions propagate.
        /// </summary>
        public static String EnviaMensagemEmail(EMailEF email)
        {
            try
            {
                MimeMessage msg = new MimeMessage();

                msg.From.Add(new MailboxAddress(email.EmailRemtente.Split('@')[0], email.EmailRemtente));

                msg.Sender = new MailboxAddress(email.EmailRemtente.Split('@')[0], email.EmailRemtente);

                msg.To.Add(new MailboxAddress(email.EmailDestinatario.Split('@')[0], email.EmailDestinatario));

                msg.Subject = "teste";
                msg.Body = new TextPart("plain")
                {
                    Text = "teste"
                };
                // The Message-Id is copied onto the passed object before sending; it is the only
                // value this method writes back to email.
                email.MessageId = msg.MessageId;

                using (MailKit.Net.Smtp.SmtpClient client = new MailKit.Net.Smtp.SmtpClient())
                {
                    client.Connect(email.servidorSMTP, email.PortaSaida, email.SSL);
                    client.Authenticate(email.EmailRemtente, Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, email.PassWord));
                    BodyBuilder bodyBuilder = new BodyBuilder { TextBody = "teste" };
                    if (email.Anexo != null && email.Anexo.Count > 0)
                    {
                        foreach (string item in email.Anexo)
                            bodyBuilder.Attachments.Add(item);

                        msg.Body = bodyBuilder.ToMessageBody();
                    }                  

                    client.Send(msg);
                }
            }
            catch (SmtpCommandException e)
            {
                return (e.Message);
            }

            return "Enviado";
        }





        /// <summary>
        /// Overwrites the config file with conf as given, plus a line break. Nothing is encrypted
        /// here, so conf must already be in the encrypted form Config.carregaConfig decrypts.
        /// Returns "Salvo com sucesso", or the exception message after logging to Config.ArqLog.
        /// </summary>
        internal static string SalvaConfig(StringBuilder conf)
        {
            try
            {

                StreamWriter recCanc = new StreamWriter(Config.ConfigEmail);
                recCanc.WriteLine(conf.ToString());
                recCanc.Flush();
                recCanc.Close();

                return "Salvo com sucesso";
            }
            catch (Exception e)
            {
                Utilitario.salvaErros(e, Config.ArqLog);
                return e.Message;
            }


        }

        /// <summary>
        /// Serializes the accounts to XML with each value encrypted by chaveMDEmail, then encrypts
        /// the whole document and overwrites the config file, matching the two decryption layers in
        /// Config.carregaConfig. Only idem, remt, pas, pore, pors, spop, ssai, mssg and ssl are
        /// written, so NameRemetente, EmailCC, Padrao and Opcao come back at their defaults after a
        /// save and reload. Exceptions are not caught here.
        /// </summary>
        internal static void Salvar(List<EMailEF> listEmail)
        {
            // An empty list replaces the file with a single line break rather than an encrypted
            // empty document.
            if (listEmail.Count < 1)
            {
                StreamWriter recCanc = new StreamWriter(Config.ConfigEmail);
                recCanc.WriteLine("");
                recCanc.Close();

                return;
            }

            MemoryStream ms;

            ms = new MemoryStream();
            XmlTextWriter xm = new XmlTextWriter(ms, Encoding.UTF8);

            // Passing true writes standalone="yes" into the XML declaration.
            xm.WriteStartDocument(true);
            xm.Formatting = Formatting.Indented;
            xm.Indentation = 2;


            xm.WriteStartElement("confemails"); //ROOT

            foreach (EMailEF em in listEmail)
            {
                xm.WriteStartElement("mails");
                xm.WriteStartElement("idem");
                xm.WriteString(Utilitario.geraCriptografia(EMailEF.chaveMDEmail, em.IdEmail));
                xm.WriteEndElement();

                xm.WriteStartElement("remt");
                xm.WriteString(Utilitario.geraCriptografia(EMailEF.chaveMDEmail, em.EmailRemtente));
                xm.WriteEndElement();

                xm.WriteStartElement("pas");
                xm.WriteString(Utilitario.geraCriptografia(EMailEF.chaveMDEmail, em.PassWord));
                xm.WriteEndElement();

                xm.WriteStartElement("pore");
                xm.WriteString(Utilitario.geraCriptografia(EMailEF.chaveMDEmail, em.PortaEntrada.ToString()));
                xm.WriteEndElement();

                xm.WriteStartElement("pors");
                xm.WriteString(Utilitario.geraCriptografia(EMailEF.chaveMDEmail, em.PortaSaida.ToString()));
                xm.WriteEndElement();

                xm.WriteStartElement("spop");
                xm.WriteString(Utilitario.geraCriptografia(EMailEF.chaveMDEmail, em.ServidorPop));
                xm.WriteEndElement();

                xm.WriteStartElement("ssai");
                xm.WriteString(Utilitario.geraCriptografia(EMailEF.chaveMDEmail, em.servidorSMTP));
                xm.WriteEndElement();

                xm.WriteStartElement("mssg");
                xm.WriteString(Utilitario.geraCriptografia(EMailEF.chaveMDEmail, em.Mensagem));
                xm.WriteEndElement();

                xm.WriteStartElement("ssl");
                // SSL is stored by enum name, e.g. StartTls, which is the text the switch in
                // carregaConfig matches.
                xm.WriteString(Utilitario.geraCriptografia(EMailEF.chaveMDEmail, em.SSL.ToString()));
                xm.WriteEndElement();

                xm.WriteEndElement();
            }
            xm.WriteEndElement(); //fim do root

            xm.Flush();

            // The writer has only filled the memory stream; rewinding it lets the reader return
            // the full XML text.
            ms.Position = 0;

            StreamReader sr = new StreamReader(ms);

            string content = sr.ReadToEnd();

            StreamWriter contw = new StreamWriter(Config.ConfigEmail);
            // The file receives the encrypted XML as one string with no line break, which
            // carregaConfig reads back whole with ReadToEnd.
            contw.Write(Utilitario.geraCriptografia(EMailEF.chaveMDEmail, content));
            contw.Flush();
            contw.Close();
            xm.Close();
            sr.Close();

            Msg.Show("Email salvo com sucesso!", "Aviso", Botao.ok, Icone.OK, true);
        }

    }
}
