/*
 * Loads the saved e-mail accounts from an encrypted configuration file into the shared static list
 * listaEmail. carregaConfig reads the whole file and decrypts it with EMailEF.chaveMDEmail into an
 * XML document. It then decrypts each child element again to fill one EMailEF per account, which
 * reverses the two layers EMailEF.Salvar writes. Failures are not thrown: they set hErro and are
 * logged to ArqLog, and any accounts already read stay in the list.
 */
using MimeKit;
using MailKit.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Util;

namespace DraraRo
{
    public class Config
    {
        /// <summary>
        /// Set to true by carregaConfig when loading fails; nothing in this file sets it back to
        /// false.
        /// </summary>
        public static bool hErro = false;
        /// <summary>
        /// Computed once when the type is first used, unlike ConfigEmail, which rebuilds its path
        /// on every read.
        /// </summary>
        public static string ArqLog = Utilitario.caminhoEXE() + "Logs\\LogMonitor.log";

        public static string ConfigEmail
        {
            get { return Utilitario.caminhoEXE() + "Conf\\CFEml.ini"; }
        }

        /// <summary>
        /// Stays null until carregaConfig finds the config file. It is created on the first load
        /// and never cleared here, so each further call appends the file's accounts again as
        /// duplicates.
        /// </summary>
        public static List<EMailEF> listaEmail { get; set; }


        public static void carregaConfig()
        {

            // A missing file is not an error: the method returns with hErro unchanged and
            // listaEmail possibly still null.
            if (!File.Exists(ConfigEmail))
            {
                return;
            }
            if (listaEmail == null)
            {
                listaEmail = new List<EMailEF>();
            }

            XmlDocument xDoc = new XmlDocument();
            StreamReader read = new StreamReader(ConfigEmail);
            try
            {
                string conteudo = read.ReadToEnd();

                if (String.IsNullOrEmpty(conteudo))
                {

                    read.Close();
                    return;
                }

                // The whole file is one encrypted string. Decryption must yield XML with a
                // confemails element, otherwise LoadXml or the foreach over SelectSingleNode
                // throws and the catch below handles it.
                xDoc.LoadXml(Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, conteudo));
                read.Close();

                // Each child of the root is one account; Salvar names them mails, but the name is
                // not checked here.
                foreach (XmlNode node in xDoc.SelectSingleNode("//confemails"))
                {

                    EMailEF email = new EMailEF();

                    foreach (XmlNode xnode in node)
                    {

                        // Element names are matched case-sensitively and unknown elements are
                        // ignored, so a missing element leaves that property at its default.
                        if ("idem".Equals(xnode.Name))
                        {
                            email.IdEmail = Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, xnode.InnerText);
                        }

                        if ("remt".Equals(xnode.Name))
                        {
                            email.EmailRemtente = Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, xnode.InnerText);

                        }

                        if ("nremt".Equals(xnode.Name))
                        {
                            email.NameRemetente = Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, xnode.InnerText);

                        }

                        if ("ecc".Equals(xnode.Name))
                        {
                            email.EmailCC = Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, xnode.InnerText);

                        }

                        if ("pas".Equals(xnode.Name))
                        {

                            // The send and receive methods in EMailEF pass PassWord through
                            // geraDescriptografia again before authenticating, so the property
                            // holds the password still in encrypted form.
                            email.PassWord = Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, xnode.InnerText);

                        }

                        if ("pore".Equals(xnode.Name))
                        {
                            // int.Parse throws on a non-numeric value, which ends the whole load
                            // in the catch below; only accounts added before this one are kept.
                            email.PortaEntrada = int.Parse(Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, xnode.InnerText));

                        }

                        if ("pors".Equals(xnode.Name))
                        {
                            email.PortaSaida = int.Parse(Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, xnode.InnerText));

                        }

                        if ("spop".Equals(xnode.Name))
                        {
                            email.ServidorPop = Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, xnode.InnerText);

                        }

                        if ("ssai".Equals(xnode.Name))
                        {
                            email.servidorSMTP = Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, xnode.InnerText);

                        }

                        if ("mssg".Equals(xnode.Name))
                        {
                            email.Mensagem = Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, xnode.InnerText);

                        }

                        // padrao and opcao are read as plain text, without the per-value
                        // decryption used for the other elements; unparsable padrao text gives
                        // false.
                        if ("padrao".Equals(xnode.Name))
                        {
                            bool padrao;

                            if (bool.TryParse(xnode.InnerText, out padrao))
                                email.Padrao = padrao;
                            else
                                email.Padrao = false;

                        }

                        if ("ssl".Equals(xnode.Name))
                        {
                            string ssl = Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, xnode.InnerText);
                            // Names follow SecureSocketOptions. Any other text, including
                            // StartTlsWhenAvailable as Salvar writes it, falls to the default,
                            // which yields that same option. Without an ssl element the property
                            // keeps its initializer, SslOnConnect.
                            switch (ssl)
                            {
                                case "None":
                                    email.SSL = SecureSocketOptions.None;
                                    break;
                                case "Auto":
                                    email.SSL = SecureSocketOptions.Auto;
                                    break;
                                case "SslOnConnect":
                                    email.SSL = SecureSocketOptions.SslOnConnect;
                                    break;
                                case "StartTls":
                                    email.SSL = SecureSocketOptions.StartTls;
                                    break;
                                default:
                                    email.SSL = SecureSocketOptions.StartTlsWhenAvailable;
                                    break;

                            }


                        }

                        if ("opcao".Equals(xnode.Name))
                        {
                            // Int32.Parse throws on empty or non-numeric text, ending the load the
                            // same way as the port fields.
                            email.Opcao = Int32.Parse(xnode.InnerText);
                        }



                    }

                    // The account is added only after all its elements are read, so a parse
                    // failure drops the current account.
                    listaEmail.Add(email);

                }
            }
            catch (Exception erro)
            {
                hErro = true;
                read.Close();
                Utilitario.salvaErros(erro, ArqLog);

            }
        }


    }
}
