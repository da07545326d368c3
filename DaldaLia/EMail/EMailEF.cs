/*
 * Holds one e-mail account's settings and one message's data, and sends, reads and saves them.
 * Sending goes either through MailKit over SMTP (EnviaEmailOpcao2, EnviaMensagemEmailOpcao2) or
 * through System.Net.Mail (EnviaEmailOpcao1). Each send decrypts PassWord with chaveMDEmail to log
 * in and writes the new message id back into the object it was given. RecebeEmailOpcao2 opens a
 * POP3 mailbox with the same account data. Salvar encrypts each field of a list of accounts into
 * XML, then encrypts the whole XML and writes it to the configured e-mail file; SalvaConfig writes
 * text to that file as given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MailKit.Security;
using MailKit.Net.Pop3;
using MailKit.Net;
using MimeKit;
using System.Windows.Forms;
using System.Net.Mail;
using Util;
using System.Net;
using MailKit.Net.Smtp;
using System.Text;
using System.Xml;
using DaldaLia.Configs;

namespace DaldaLia.EMail
{
    /// <summary>
    /// Instances only carry data; all behavior is in static methods that take their input as
    /// arguments.
    /// </summary>
    public class EMailEF
    {
        /// <summary>
        /// Key given to Utilitario for every encryption and decryption here, so files written by
        /// Salvar and the passwords the send methods decrypt depend on it staying the same.
        /// </summary>
        public const string chaveMDEmail = "CHAVE_EMAIL";
        public string IdEmail { get; set; }
        public string EmailRemtente { get; set; }
        public string NameRemetente { get; set; }
        public string EmailDestinatario { get; set; }
        public string NameDestinatario { get; set; }
        public string PassWord { get; set; }
        public string ServidorPop { get; set; }
        public string servidorSMTP { get; set; }
        public string EmailCC { get; set; }
        /// <summary>
        /// Used by the MailKit send methods only; EnviaEmailOpcao1 always connects on port 587.
        /// </summary>
        public int PortaSaida { get; set; }
        public int Prioridade_ { get; set; }
        /// <summary>
        /// Port for the POP3 connection in RecebeEmailOpcao2.
        /// </summary>
        public int PortaEntrada { get; set; }
        /// <summary>
        /// Passed to both the MailKit SMTP and POP3 connections. Salvar stores its enum name, such
        /// as SslOnConnect, in encrypted form.
        /// </summary>
        public SecureSocketOptions SSL { get; set; } = SecureSocketOptions.SslOnConnect;
        public bool BodyHtml { get; set; } = false;
        /// <summary>
        /// File paths; each is opened when it is attached, and null or an empty list means no
        /// attachments.
        /// </summary>
        public List<string> Anexo { get; set; } = null;
        public string Assunto { get; set; } = null;
        public string Mensagem { get; set; }
        /// <summary>
        /// Not set by the full constructor, so it stays false there. Salvar writes it unencrypted
        /// as True or False.
        /// </summary>
        public bool Padrao { get; set; } = false;
        /// <summary>
        /// Overwritten by each send method with the id of the message it built.
        /// </summary>
        public string MessageId { get; set; }
        /// <summary>
        /// Saved by Salvar as a plain decimal number, not encrypted.
        /// </summary>
        public int Opcao { get; set; }
 
        MimeMessage email = new MimeMessage();
        /// <summary>
        /// Copies each argument into its property. Padrao has no parameter and keeps its default of
        /// false.
        /// </summary>
        public EMailEF(string idemail,
                        string emailRemtente,
                        string nameRemetente,
                        string emailDestinatario,
                        string nameDestinatario,
                        string passWord,
                        string servidorPop,
                        string servidorSMTP,
                        string emailCC,
                        int portaSaida,
                        int prioridade_,
                        int portaEntrada,
                        SecureSocketOptions sSL,
                        bool bodyHtml,
                        List<string> anexo,
                        string assunto,
                        string mensagem,
                        string messageId,
                        MimeMessage email,
                        int pOpcao)
        {
            IdEmail = idemail;
            EmailRemtente = emailRemtente;
            NameRemetente = nameRemetente;
            EmailDestinatario = emailDestinatario;
            NameDestinatario = nameDestinatario;
            // The password arrives encrypted and is kept so, as the send methods decrypt it.
            PassWord = passWord;
            ServidorPop = servidorPop;
            this.servidorSMTP = servidorSMTP;
            EmailCC = emailCC;
            PortaSaida = portaSaida;
            Prioridade_ = prioridade_;
            PortaEntrada = portaEntrada;
            SSL = sSL;
            BodyHtml = bodyHtml;
            Anexo = anexo;
            Assunto = assunto;
            Mensagem = mensagem;
            MessageId = messageId;
            this.email = email;
            this.Opcao = pOpcao;
        }
        /// <summary>
        /// Leaves every property at its initializer: SSL is SslOnConnect, BodyHtml and Padrao are
        /// false, Anexo and Assunto are null, and the ints are 0.
        /// </summary>
        public EMailEF()
        {

        }
        /// <summary>
        /// Opens a POP3 session with ServidorPop, PortaEntrada and SSL, and logs in with
        /// EmailRemtente and PassWord exactly as held. With an empty mailbox Count is 0, the inner
        /// loop never runs, and the empty string is returned. Nothing is caught here, so connection
        /// and login failures reach the caller.
        /// </summary>
        public static string RecebeEmailOpcao2(EMailEF email)
        {
            string mensagem = string.Empty;
            int quantidade = 0;

            using (Pop3Client client = new Pop3Client())
            {
                client.Connect(email.ServidorPop, email.PortaEntrada, email.SSL);
                client.Authenticate(email.EmailRemtente, email.PassWord);

                quantidade = client.Count;
                for (int j = 0; j < 2000; j++)
                {
                    for (int i = quantidade; i > 0; i--)
                    {

                        MimeMessage message = client.GetMessage(i);
                        string Titulo = message.Subject;
                        string Msg = message.TextBody;
                        // Reset for each message, so a message with no text body clears any text
                        // kept from the message read before it.
                        mensagem = string.Empty;

                        if (Msg != null)
                        {
                            mensagem = Msg;
                        }
                    }
                }
            }

            return mensagem;
        }
        /// <summary>
        /// Sends a fixed plain-text test message through MailKit. It returns "Enviado" on success or
        /// the server's message when an SMTP command is rejected. Other exceptions, such as
        /// connection or authentication failures, reach the caller.
        /// </summary>
        public static string EnviaEmailOpcao2(EMailEF email)
        {
            try
            {
                MimeMessage message = new MimeMessage();
                // The display name is the text before the first @, so user@host gives user. A null
                // address throws NullReferenceException, which the SmtpCommandException handler
                // does not catch.
                message.From.Add(new MailboxAddress(email.EmailRemtente.Split('@')[0], email.EmailRemtente));
                message.Sender = new MailboxAddress(email.EmailRemtente.Split('@')[0], email.EmailRemtente);
                message.To.Add(new MailboxAddress(email.EmailDestinatario.Split('@')[0], email.EmailDestinatario));
                message.ResentMessageId = "teste";
                message.Subject = "teste";
                message.Body = new TextPart("plain")
                {
                    Text = "teste"
                };

                using (var client = new MailKit.Net.Smtp.SmtpClient())
                {
                    client.Connect(email.servidorSMTP, email.PortaSaida, email.SSL);
                    // PassWord is decrypted only for this call; the stored value stays encrypted.
                    client.Authenticate(email.EmailRemtente, Utilitario.geraDescriptografia(chaveMDEmail, email.PassWord));

                    BodyBuilder builder = new BodyBuilder();

                    // With attachments, the body is rebuilt from the builder, which holds only the
                    // attachments, so the plain-text part set above is not part of the sent body.
                    if (email.Anexo != null && email.Anexo.Count > 0)
                    {
                        foreach(string anex in email.Anexo)
                        {
                            MessageBox.Show("anexo: ("+anex+")");
                            // Reads the file at this path; a missing file throws an exception that
                            // is not an SmtpCommandException and so reaches the caller.
                            builder.Attachments.Add(anex);
                        }
                        message.Body = builder.ToMessageBody();
                    }

                    // MimeKit assigns a message id when the MimeMessage is created. It is copied
                    // here, before Send, so it is recorded even if sending then fails.
                    email.MessageId = message.MessageId;
                    client.Send(message);
                }
            }
            catch (SmtpCommandException ex)
            {
                return ex.Message;
            }
            
            return "Enviado";
        }
        /// <summary>
        /// Sends the same fixed test subject and text as EnviaEmailOpcao2, but without setting a
        /// Resent-Message-ID. It returns "Enviado", or the server's text when an SMTP command is
        /// rejected. Other exceptions reach the caller.
        /// </summary>
        public static string EnviaMensagemEmailOpcao2(EMailEF email)
        {
            try
            {
                MimeMessage message = new MimeMessage();
                message.From.Add(new MailboxAddress(email.EmailRemtente.Split('@')[0], email.EmailRemtente));
                message.Sender = new MailboxAddress(email.EmailRemtente.Split('@')[0], email.EmailRemtente);
                message.To.Add(new MailboxAddress(email.EmailDestinatario.Split('@')[0], email.EmailDestinatario));
                message.Subject = "teste";
                message.Body = new TextPart("plain")
                {
                    Text = "teste"
                };
                
                // Recorded before connecting, so MessageId is set even when the connection or
                // login fails.
                email.MessageId = message.MessageId;
                using (var client = new MailKit.Net.Smtp.SmtpClient())
                {
                    client.Connect(email.servidorSMTP, email.PortaSaida, email.SSL);
                    client.Authenticate(email.EmailRemtente, Utilitario.geraDescriptografia(chaveMDEmail, email.PassWord));

                    BodyBuilder builder = new BodyBuilder();

                    if (email.Anexo != null && email.Anexo.Count > 0)
                    {
                        foreach (string anex in email.Anexo)
                        {
                            MessageBox.Show("anexo: (" + anex + ")");
                            builder.Attachments.Add(anex);
                        }
                        message.Body = builder.ToMessageBody();
                        message.Body = builder.ToMessageBody();
                    }

                    client.Send(message);
                }
            }
            catch (SmtpCommandException ex)
            {
                return ex.Message;
            }

            return "Enviado";
        }

        /// <summary>
        /// Overwrites the configured e-mail file with conf's text and returns a success text. On
        /// any exception it logs the message and returns it instead of throwing.
        /// </summary>
        internal static string SalvaConfig(StringBuilder conf)
        {
            try
            {
                StreamWriter writer = new StreamWriter(Config.Instancia.ConfigEmail);
                writer.WriteLine(conf.ToString());
                writer.Flush();
                writer.Close();

                return "Salvo com sucesso";
            }
            catch (Exception err)
            {
                Config.Log.Add(err.Message, "ERRO", Log.TipoLog.Erro, false);
                return err.Message;
            }
        }
        /// <summary>
        /// Exceptions are logged and not rethrown, so a caller cannot tell whether the file was
        /// written; only success shows a dialog.
        /// </summary>
        internal static void Salvar(List<EMailEF> listEmail)
        {
            try
            {
                // An empty list replaces the file with a blank line instead of an XML document
                // with no entries.
                if(listEmail.Count < 1)
                {
                    StreamWriter vazio = new StreamWriter(Config.Instancia.ConfigEmail);
                    vazio.WriteLine("");
                    vazio.Close();
                    return;
                }

                // The XML is built in memory so the whole document can be encrypted as one string
                // before it reaches the file.
                MemoryStream memoryStream = new MemoryStream();
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                // Passing true writes standalone="yes" in the XML declaration.
                xmlTextWriter.WriteStartDocument(true);
                xmlTextWriter.Formatting = Formatting.Indented;
                xmlTextWriter.Indentation = 2;
                xmlTextWriter.WriteStartElement("confemails");
                // Only these account fields are written. Recipient address and name, priority,
                // HTML flag, attachments, subject and message id are not stored.
                foreach (EMailEF email in listEmail)
                {
                    xmlTextWriter.WriteStartElement("mails");

                    xmlTextWriter.WriteStartElement("idem");
                    // Each value is encrypted on its own, and the whole document is encrypted
                    // again below. A reader must decrypt twice for these fields, but only once for
                    // opcao and padrao.
                    xmlTextWriter.WriteString(Utilitario.geraCriptografia(chaveMDEmail, email.IdEmail));
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("remt");
                    xmlTextWriter.WriteString(Utilitario.geraCriptografia(chaveMDEmail, email.EmailRemtente));
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("nremt");
                    xmlTextWriter.WriteString(Utilitario.geraCriptografia(chaveMDEmail, email.NameRemetente));
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("ecc");
                    xmlTextWriter.WriteString(Utilitario.geraCriptografia(chaveMDEmail, email.EmailCC));
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("pas");
                    // PassWord is held encrypted, and is encrypted once more here.
                    xmlTextWriter.WriteString(Utilitario.geraCriptografia(chaveMDEmail, email.PassWord));
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("pore");
                    xmlTextWriter.WriteString(Utilitario.geraCriptografia(chaveMDEmail, email.PortaEntrada.ToString()));
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("pors");
                    xmlTextWriter.WriteString(Utilitario.geraCriptografia(chaveMDEmail, email.PortaSaida.ToString()));
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("spop");
                    xmlTextWriter.WriteString(Utilitario.geraCriptografia(chaveMDEmail, email.ServidorPop));
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("ssai");
                    xmlTextWriter.WriteString(Utilitario.geraCriptografia(chaveMDEmail, email.servidorSMTP));
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("mssg");
                    xmlTextWriter.WriteString(Utilitario.geraCriptografia(chaveMDEmail, email.Mensagem));
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("ssl");
                    xmlTextWriter.WriteString(Utilitario.geraCriptografia(chaveMDEmail, email.SSL.ToString()));
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("opcao");
                    xmlTextWriter.WriteString(email.Opcao.ToString());
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("padrao");
                    xmlTextWriter.WriteString(email.Padrao.ToString());
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteEndElement();
                }
                xmlTextWriter.WriteEndElement();

                xmlTextWriter.Flush();
                // Rewinds the stream so the reader starts at the XML declaration. Encoding.UTF8
                // writes a byte-order mark, which StreamReader detects and drops.
                memoryStream.Position = 0;
                StreamReader streamReader = new StreamReader(memoryStream);
                string result = streamReader.ReadToEnd();
                StreamWriter writer = new StreamWriter(Config.Instancia.ConfigEmail);
                // The file holds one encrypted string, not readable XML.
                writer.Write(Utilitario.geraCriptografia(chaveMDEmail, result));
                writer.Flush();
                writer.Close();
                xmlTextWriter.Close();
                streamReader.Close();
                Msg.Show("Email salvo com sucesso!","Aviso",Botao.ok,Icone.check,true);
            }
            catch (Exception err)
            {
                Config.Log.Add(err.Message, "ERRO", Log.TipoLog.Erro, false);
            }
        }
        /// <summary>
        /// Sends Assunto and Mensagem through System.Net.Mail on port 587 with EnableSsl, which
        /// starts TLS after connecting. PortaSaida and SSL are not used here. It returns "Enviado"
        /// or "Erro: " followed by the exception text.
        /// </summary>
        public static string EnviaEmailOpcao1(EMailEF email)
        {
            string mensagemRetorno = "";
            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
            smtp.Host = email.servidorSMTP;
            smtp.Port = 587;
            smtp.EnableSsl = true;
            // This line and the MailAddress constructors run before the try, so a decryption
            // failure or a malformed address throws to the caller instead of becoming an "Erro:"
            // result.
            smtp.Credentials = new NetworkCredential(email.EmailRemtente, Utilitario.geraDescriptografia(chaveMDEmail, email.PassWord));

            MailMessage msg = new MailMessage();
            msg.Sender = new MailAddress(email.EmailRemtente, "ENVIADOR");
            msg.From = new MailAddress(email.EmailRemtente, "ENVIADOR");
            msg.To.Add(new MailAddress(email.EmailDestinatario, "RECEBEDOR"));
            msg.Subject = email.Assunto;
            msg.Body = email.Mensagem;
            // Mensagem is always sent as HTML, whatever BodyHtml holds.
            msg.IsBodyHtml = true;
            Guid G;
            G = Guid.NewGuid();
            // A GUID's 36 characters wrapped in angle brackets give a 38-character id. The same
            // string is set as the header and stored in MessageId, so the sent message can be
            // matched later.
            string cUnique = "<" + G.ToString() + ">";
            msg.Headers.Add("Message-ID", cUnique);
            email.MessageId = cUnique;
            msg.Priority = MailPriority.High;

            try
            {
                if (email.Anexo != null && email.Anexo.Count > 0)
                {
                    foreach(string anex in email.Anexo)
                    {
                        MessageBox.Show("anexo: ("+anex+")");
                        // Opens the file at this path. A missing file is caught below and reported
                        // as an "Erro:" result.
                        Attachment att = new Attachment(anex);
                        msg.Attachments.Add(att);
                    }
                }

                smtp.Send(msg);
                mensagemRetorno = "Enviado";
            }
            catch (Exception ex)
            {
                mensagemRetorno = "Erro: " + ex.Message;
            }
            finally
            {
                // Disposing the message also disposes its attachments, which releases their open
                // files.
                msg.Dispose();
                smtp.Dispose();
                msg = null;
            }
            return mensagemRetorno;
        }

    }
}
