/*
 * Keeps the program's settings as a lazily built singleton. The first read of Instancia creates
 * the standard folders, loads the JSON settings file into a new object, reads the encrypted e-mail
 * list into ListaEmail, and makes sure the database file and its four tables exist. Salvar writes
 * an object back as JSON. carregaCongIni fills the licence list, and CarregaEmpresa then picks a
 * company by CNPJ and checks it against those licences, so licences must be loaded before a
 * company is selected. Static members such as Configurar, Debugar and Log are shared by the whole
 * program.
 */
using Ninject;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Util;
using MiraVia.Sqlite;
using DaldaLia.EMail;
using DaldaLia.Model;

namespace DaldaLia.Configs
{
    public class Config
    {
        /// <summary>
        /// Backing field of Instancia; CarregaConfig replaces it with the object read from disk.
        /// </summary>
        private static Config instance = null;

        private static frmConfInicio iniciando;
        public string BaseDados { get; set; } = string.Empty;
        /// <summary>
        /// Companies known to the settings; an empty list makes Instancia set Configurar to true.
        /// </summary>
        public List<Empresa> ListEmp { get; private set; } = new List<Empresa>();
        /// <summary>
        /// Licenca.Listar clears and refills this list from the licence files, so whatever the
        /// settings file held here is replaced.
        /// </summary>
        public List<Licenca> ListLic { get; private set; } = new List<Licenca>();
        public static bool visivel { get; set; } = true;
        public static String CaminhoXML { get; set; } = "";
        public static String CaminhoXMLAux { get; set; } = "";
        public static bool Debugar { get; set; } = true;
        public static bool EditarRelat { get; set; } = false;

        /// <summary>
        /// True while no company is configured; Instancia sets it either way, and Salvar clears it
        /// once a company exists.
        /// </summary>
        public static bool Configurar { get; set; } = false;
        public Config()
        {
        }
        /// <summary>
        /// Shared log writing under the Logs folder beside the executable, used by every class in
        /// these files.
        /// </summary>
        public static Log.Logs Log { get; private set; } = new Log.Logs(Utilitario.caminhoEXE() + "\\Logs", "log");

        public static bool Cancelada { get; set; }
        public static String EmailCliente { get; set; }

        public static Config Instancia
        {
            get
            {
                
                // instance is assigned before CarregaConfig runs, so the Instancia reads inside
                // CarregaEmail get this object back instead of starting again. After the call,
                // instance may point to the object read from the file, and VerificaTabelas and the
                // company check run on that one.
                if (instance == null)
                {
                    //Cria os diretórios se não existir
                    Diretorio.DiretorioPadrao();
                    //Cria as instâncias
                    instance = new Config();
                    instance.CarregaConfig();
                    instance.VerificaTabelas();
                    if (instance.ListEmp.Count < 1)
                    {
                        Configurar = true;
                    }
                    else
                    {
                        Configurar = false;
                    }
                }
                return instance;
            }
            set
            {
                instance = value;
            }
        }
        public String DiretorioPrincipal { get; set; }
        /// <summary>
        /// Computed from the executable's file version on each read; null when that version can't
        /// be read.
        /// </summary>
        public String versao_ { get { return versao(); } }

        public String CaminhoConfig
        {
            get { return Utilitario.caminhoEXE() + @"Conf\CFIni.ini"; }
        }

        private String CaminhoLogErro
        {
            get { return Util.Utilitario.caminhoEXE() + @"Logs\"; }
        }
        public String ConfigEmail { get { return Utilitario.caminhoEXE() + @"Conf\CFEml.ini"; } }

        public List<EMailEF> ListaEmail { get; set; }

        /// <summary>
        /// Serializes the given object's public instance properties, leaving out the static flags,
        /// and overwrites the settings file with that JSON. Configurar is only cleared here when
        /// the saved object has at least one company, and any failure is rethrown as
        /// FormatException carrying the original message.
        /// </summary>
        public bool Salvar(Config config)
        {
            try
            {
                //salvar o arquivo
                String arqConf = Newtonsoft.Json.JsonConvert.SerializeObject(config);
                using (var streamWriter = new StreamWriter(CaminhoConfig))
                {
                    streamWriter.WriteLine(arqConf);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
                if (config.ListEmp.Count > 0)
                {
                    Configurar = false;
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new FormatException("Houve um erro inesperado " + ex.Message);
            }
        }
        /// <summary>
        /// Without a settings file the defaults stay and the e-mail list is not loaded. Read, parse
        /// and e-mail errors are caught and logged, and the closing message is logged in either
        /// case.
        /// </summary>
        private void CarregaConfig()
        {
            Log.Add("Carregando configurações", "Iniciando", global::Log.TipoLog.Informacao, Debugar);
            if (!File.Exists(CaminhoConfig))
            {
                return;
            }

            using (StreamReader reader = new StreamReader(CaminhoConfig))
            {
                try
                {
                    string confJS = reader.ReadToEnd();
                    reader.Close();
                    // The object read from file becomes the singleton; an empty or null file keeps
                    // the defaults.
                    instance = Newtonsoft.Json.JsonConvert.DeserializeObject<Config>(confJS) ?? this;
                    if (instance != null)
                    {
                        // When the saved folder is missing, the executable's folder is used and
                        // BaseDados is reset to Data\VelteTec.DB there. Otherwise BaseDados is kept
                        // as saved.
                        if (string.IsNullOrEmpty(instance.DiretorioPrincipal) ||
                            !Directory.Exists(instance.DiretorioPrincipal))
                        {
                            instance.DiretorioPrincipal = Utilitario.caminhoEXE();
                            instance.BaseDados = instance.DiretorioPrincipal + @"Data\VelteTec.DB";
                        }
                    }

                    // Runs only after instance holds the final object, so the e-mail list lands on
                    // it. Exceptions thrown inside, such as a non-numeric port, reach the catch
                    // below.
                    CarregaEmail();
                }
                catch (Exception ex)
                {
                    Log.Add(ex.Message, "ERROR01", global::Log.TipoLog.Informacao, false);
                }
            }
            Log.Add("Configurações com sucesso", "Iniciando", global::Log.TipoLog.Informacao, Debugar);
        }

        /// <summary>
        /// The whole file is decrypted with EMailEF.chaveMDEmail and parsed as XML. Each child of
        /// confemails becomes one EMailEF, and most of its fields are decrypted again one by one,
        /// while padrao and opcao are read as plain text.
        /// </summary>
        private static void CarregaEmail()
        {
            if (File.Exists(Instancia.ConfigEmail))
            {
                if (Instancia.ListaEmail == null)
                {
                    Instancia.ListaEmail = new List<EMailEF>(); 
                }
                XmlDocument xmlemail = new XmlDocument();


                StreamReader leitor = new StreamReader(Instancia.ConfigEmail);
                string arquivo = leitor.ReadToEnd();
                leitor.Close();
                // An empty file returns before Clear, so an existing list is left as it was.
                if (string.IsNullOrEmpty(arquivo))
                {
                    return;
                }

                xmlemail.LoadXml(
                    Utilitario.geraDescriptografia(
                        EMailEF.chaveMDEmail,
                        arquivo));


                // Cleared before refilling so that repeated loads don't duplicate entries.
                Instancia.ListaEmail.Clear();
                foreach (XmlNode node in xmlemail.SelectSingleNode("//confemails"))
                {

                    EMailEF eMailEF = new EMailEF();
                    // Element names not listed below are skipped, and the fields they would set
                    // keep the EMailEF defaults.
                    foreach (XmlNode item in node)
                    {
                        // Port values go through int.Parse, so a non-numeric port throws and stops
                        // the whole e-mail load.
                        if ("idem".Equals(item.Name))
                            eMailEF.IdEmail = Util.Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, item.InnerText);
                        else if ("remt".Equals(item.Name))
                            eMailEF.EmailRemtente = Util.Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, item.InnerText);
                        else if ("ecc".Equals(item.Name))
                            eMailEF.EmailCC = Util.Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, item.InnerText);
                        else if ("nremt".Equals(item.Name))
                            eMailEF.NameRemetente = Util.Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, item.InnerText);
                        else if ("pas".Equals(item.Name))
                            eMailEF.PassWord = Util.Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, item.InnerText);
                        else if ("pore".Equals(item.Name))
                            eMailEF.PortaEntrada = int.Parse(Util.Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, item.InnerText));
                        else if ("pors".Equals(item.Name))
                            eMailEF.PortaSaida = int.Parse(Util.Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, item.InnerText));
                        else if ("spop".Equals(item.Name))
                            eMailEF.ServidorPop = Util.Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, item.InnerText);
                        else if ("ssai".Equals(item.Name))
                            eMailEF.servidorSMTP = Util.Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, item.InnerText);
                        else if ("mssg".Equals(item.Name))
                            eMailEF.Mensagem = Util.Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, item.InnerText);
                        else if ("padrao".Equals(item.Name))
                        {
                            // Any text other than true or false, in any letter case, sets Padrao
                            // to false.
                            if (bool.TryParse(item.InnerText, out bool padrao))
                                eMailEF.Padrao = padrao;
                            else
                                eMailEF.Padrao = false;
                        }

                        else if ("ssl".Equals(item.Name))
                        {
                            // Only these four exact names match; any other decrypted text falls to
                            // StartTlsWhenAvailable.
                            switch (Utilitario.geraDescriptografia(EMailEF.chaveMDEmail, item.InnerText))
                            {
                                case "None":
                                    eMailEF.SSL = MailKit.Security.SecureSocketOptions.None;
                                    break;
                                case "Auto":
                                    eMailEF.SSL = MailKit.Security.SecureSocketOptions.Auto;
                                    break;
                                case "SslOnConnect":
                                    eMailEF.SSL = MailKit.Security.SecureSocketOptions.SslOnConnect;
                                    break;
                                case "StartTls":
                                    eMailEF.SSL = MailKit.Security.SecureSocketOptions.StartTls;
                                    break;
                                default:
                                    eMailEF.SSL = MailKit.Security.SecureSocketOptions.StartTlsWhenAvailable;
                                    break;
                            }
                        }

                        else if ("opcao".Equals(item.Name))
                            eMailEF.Opcao = int.Parse(item.InnerText);

                    }
                    Instancia.ListaEmail.Add(eMailEF);
                }
            }
        }

        /// <summary>
        /// Loads licences first so that a later CarregaEmpresa can check them, then closes the
        /// startup form when one is set.
        /// </summary>
        public void carregaCongIni()
        {
            Licenca.Listar();
            FinalizaInicializacao();
        }

        public Empresa EmpresaSelecionada { get; set; }

        /// <summary>
        /// Carrega empresa pelo CNPJ informado
        /// </summary>
        /// <param name="cnpj">CNPJ da empresa</param>
        public void CarregaEmpresa(String cnpj)
        {
            // A company is chosen only once: with no companies, or one already chosen, the method
            // returns without change, so EmpresaSelecionada must be set to null before another
            // company can be picked.
            if (Instancia.ListEmp.Count < 1)
            {
                return;
            }
            if (Instancia.EmpresaSelecionada != null)
            {
                return;
            }
            cnpj = Util.Utilitario.removeCaracter(cnpj);
            // The argument is stripped by removeCaracter, but stored cnpj values are compared as
            // they are, so a match needs ListEmp to hold them in the same stripped form.
            Instancia.EmpresaSelecionada = Instancia.ListEmp.FirstOrDefault(x => x.cnpj.Equals(cnpj));
            if (Instancia.EmpresaSelecionada != null)
                instance.EmpresaSelecionada.autorizado = instance.Verifica(instance.EmpresaSelecionada.cnpj);
        }
        /// <summary>
        /// Returns true on the first licence whose stripped CNPJ equals cnpj and whose validade is
        /// still in the future; expired matches are passed over. Example: a licence ending in 10.6
        /// days shows a warning saying 10 days, because Days drops the fraction, and still returns
        /// true.
        /// </summary>
        private bool Verifica(String cnpj)
        {
            if (ListLic.Count > 0)
            {
                for (int i = 0; i < ListLic.Count; i++)
                {
                    if (Utilitario.removeCaracter(ListLic[i].cnpj).Equals(cnpj))
                    {
                        if (ListLic[i].validade > DateTime.Now)
                        {
                            if (ListLic[i].validade < DateTime.Now.AddDays(15))
                            {
                                Msg.Show("Faltam " + ListLic[i].validade.Subtract(DateTime.Now).Days.ToString() +
                                    " dias para vencer a licenca da empresa:\n\r" + ListLic[i].empresa, "Aviso de valídade", Util.Botao.ok, Util.Icone.Aviso, true);
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// On failure the error is shown to the user and null is returned.
        /// </summary>
        private String versao()
        {
            FileVersionInfo versionInfo = null;
            try
            {
                versionInfo = FileVersionInfo.GetVersionInfo(Utilitario.caminhoEXE() + "DaldaLia.exe");
            }
            catch (Exception ex)
            { Util.Erro.Show(ex, "Erro ocorrido", "---"); }

            return versionInfo?.FileVersion;
        }
        /// <summary>
        /// A BaseDados shorter than 10 characters counts as unconfigured: a warning is shown and no
        /// file or table is made.
        /// </summary>
        private void VerificaTabelas()
        {
            if (string.IsNullOrWhiteSpace(BaseDados) || BaseDados.Length < 10)
            {
                System.Windows.Forms.MessageBox.Show("Não foram encontradas configurações valídas. Dever ser configurado o perfil da empresa",
                    "Aviso", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }
            // A missing database file is created empty before the connection string points to it.
            if (!File.Exists(BaseDados))
            {
                FileStream fs = File.Create(BaseDados);
                fs.Close();
            }
            // The connection string must be set before ExisteTabela is called. Each of the four
            // tables is then created only if absent, and the data layer's return message is logged
            // at Debug level.
            DataController vData = NinjectLoc.Kernel.Get<DataController>();
            vData.setStringConexao(BaseDados);
            if (!vData.ExisteTabela(new CANCELADA().Name))
            {
                vData.CriarTabela<CANCELADA>();
                Log.Add(vData.MensagemRetorno(), "CriarTabela", global::Log.TipoLog.Debug, false);
            }
            if (!vData.ExisteTabela(new EmailsEnviados().Name))
            {
                vData.CriarTabela<EmailsEnviados>();
                Log.Add(vData.MensagemRetorno(), "CriarTabela", global::Log.TipoLog.Debug, false);
            }
            if (!vData.ExisteTabela(new IMPRESSO().Name))
            {
                vData.CriarTabela<IMPRESSO>();
                Log.Add(vData.MensagemRetorno(), "CriarTabela", global::Log.TipoLog.Debug, false);
            }
            if (!vData.ExisteTabela(new RAZSOCIAL().Name))
            {
                vData.CriarTabela<RAZSOCIAL>();
                Log.Add(vData.MensagemRetorno(), "CriarTabela", global::Log.TipoLog.Debug, false);
            }
        }

        private static void FinalizaInicializacao()
        {
            if (iniciando != null)
            {
                iniciando.Close();
            }
        }
    }
}
