using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Ninject;
using DaldaLia.Configs;
using Util;

namespace DaldaLia
{
    /// <summary>
    /// Classe que efetua a carga dos objetos Inutilização
    /// </summary>
    public class Inutilizacao
    {
        /// <summary>
        /// Construtor do objeto
        /// </summary>
        /// <param name="doc">Documento xml da inutilização</param>
        public Inutilizacao(XmlDocument doc)
        {
            // Only the first infInut element is read here; the second one, read in
            // montaInutilizacao, holds the response data. When the document has no infInut
            // element, every property keeps its initializer value or stays null.
            XmlNode infInut = doc.GetElementsByTagName("infInut")[0];
            if (infInut != null)
            {
                // The attribute name is compared after upper-casing, so "Id", "ID" and "id" are
                // all accepted.
                for (int i = 0; i < infInut.Attributes.Count; i++)
                {
                    if (infInut.Attributes[i].Name.ToUpper() == "ID")
                    {
                        string id = infInut.Attributes[i].InnerText;
                        // The number is taken only from IDs longer than 50 characters, where
                        // positions 33 to 41 hold nine characters. Shorter IDs leave numNFe to
                        // whatever montaInutilizacao reads later, and montaInutilizacao never sets
                        // it.
                        if (id.Length > 50)
                        {
                            this.numNFe = id.Substring(33, 9);
                        }
                        // An ID of 42 characters or fewer never sets chNFe here. A chNFe child
                        // element read in montaInutilizacao overwrites the value set here.
                        if (id.Length > 42)
                        {
                            // A leading "Id" prefix, in any letter case, is stripped. For example,
                            // a 45-character ID starting with "ID" yields a 43-character chNFe.
                            if (id.Substring(0, 2).ToLower().Equals("id"))
                            {
                                this.chNFe = id.Substring(2, id.Length - 2);
                            }
                            else
                            {
                                this.chNFe = id;
                            }
                        }
                    }
                }
                // This runs only when the first infInut exists. It also runs after the attribute
                // pass, so child elements override the chNFe derived from the ID.
                montaInutilizacao(doc);
            }
        }
        /// <summary>
        /// Modelo da nota.
        /// </summary>
        public string modelo 
        {
            get;
            set;
        } = "55";
        /// <summary>
        /// Serie da nota.
        /// </summary>
        public string serie
        {
            get;
            set;
        } = "1";
        /// <summary>
        /// Numero da nota.
        /// </summary>
        public string numNFe
        {
            get;
            set;
        }
        /// <summary>
        /// Ano de envio.
        /// </summary>
        public string Ano
        {
            get;
            set;
        }
        /// <summary>
        /// Código de órgão do emissor.
        /// </summary>
        public string cOrgao 
        {
            get;
            set;
        }
        /// <summary>
        /// Tipo do ambiente Homologação ou produção.
        /// </summary>
        public string tpAmb 
        {
            get;
            set;
        }
        /// <summary>
        /// CNPJ do emissor.
        /// </summary>
        public string CNPJ 
        {
            get;
            set;
        }
        /// <summary>
        /// IE do emissor.
        /// </summary>
        public string IE 
        {
            get;
            set;
        }
        /// <summary>
        /// Chave de acesso.
        /// </summary>
        public string chNFe 
        {
            get;
            set;
        }
        /// <summary>
        /// Data e hora de envio.
        /// </summary>
        public string dhEvento 
        {
            get;
            set;
        }
        /// <summary>
        /// Tipo de evento.
        /// </summary>
        public string tpEvento 
        {
            get;
            set;
        }
        /// <summary>
        /// Sequência do evento.
        /// </summary>
        public string nSeqEvento 
        {
            get;
            set;
        }
        /// <summary>
        /// Versão do evento.
        /// </summary>
        public string verEvento 
        {
            get;
            set;
        }
        /// <summary>
        /// Justificativa.
        /// </summary>
        public string xJust 
        {
            get;
            set;
        }
        /// <summary>
        /// Tipo do ambiente.
        /// </summary>
        public string tpAmb_ 
        {
            get;
            set;
        }
        /// <summary>
        /// Versao da aplicação.
        /// </summary>
        public string verAplic 
        {
            get;
            set;
        }
        /// <summary>
        /// Código do órgão.
        /// </summary>
        public string cOrgao_ 
        {
            get;
            set;
        }
        /// <summary>
        /// Código de status.
        /// </summary>
        public string cStat 
        {
            get;
            set;
        }
        /// <summary>
        /// Motivo.
        /// </summary>
        public string xMotivo 
        {
            get;
            set;
        }
        /// <summary>
        /// Serviço.
        /// </summary>
        public string xServ 
        {
            get;
            set;
        }
        /// <summary>
        /// Chavvem de acesso 2.
        /// </summary>
        public string chNFe_ 
        {
            get;
            set;
        }
        /// <summary>
        /// Tipo de evento.
        /// </summary>
        public string tpEvento_ 
        {
            get;
            set;
        }
        /// <summary>
        /// Sequencia do evento 2.
        /// </summary>
        public string nSeqEvento_ 
        {
            get;
            set;
        }
        /// <summary>
        /// CNPJ do destinatario.
        /// </summary>
        public string CNPJDest 
        {
            get;
            set;
        }
        /// <summary>
        /// Email do destinatário.
        /// </summary>
        public string emailDest 
        {
            get;
            set;
        }
        /// <summary>
        /// Data e hora do registro do evento.
        /// </summary>
        public string dhRegEvento 
        {
            get;
            set;
        }
        /// <summary>
        /// Numero do protocolo.
        /// </summary>
        public string nProt 
        {
            get;
            set;
        }
        /// <summary>
        /// Numero do protocolo 2
        /// </summary>
        public string nProt_ 
        {
            get;
            set;
        }
        /// <summary>
        /// Caminho da logo que sera inserida no documento fiscal.
        /// </summary>
        public string camLogo
        {
            get;
            set;
        }
        /// <summary>
        /// Endereço do lado principal da logo buscando da classe Razão Social.
        /// </summary>
        public string LogoPrincipal
        {
            get;
            set;
        }
        /// <summary>
        /// Endereço do lado secundario da logo buscando da classe Razão Social.
        /// </summary>
        public string logoSegundario 
        {
            get;
            set;
        }
        /// <summary>
        /// Numero da nota inicial para inutilização.
        /// </summary>
        public string nNFIni 
        {
            get;
            set;
        }
        /// <summary>
        /// Numero final da nota de inutilizacao.
        /// </summary>
        public string nNFFin 
        {
            get;
            set;
        }
        /// <summary>
        /// Metodo que monta o objeto inutilizacao com as informações
        /// </summary>
        /// <param name="doc">Documento xml da inutilização</param>
        private void montaInutilizacao(XmlDocument doc)
        {
            try
            {
                // Any exception in this method, including a missing second infInut or a date that
                // cannot be parsed, is logged as ERROR02 and swallowed. The object then stays
                // partially filled with whatever was read before the failure.
                XmlNode infInut = doc.GetElementsByTagName("infInut")[0];
                foreach (XmlNode nodeEnv in infInut.ChildNodes)
                {
                    // The element names are matched case-sensitively and exactly. An unknown child
                    // falls to the final else branch, which looks for a nested nProt element.
                    if (nodeEnv.Name == "cOrgao") this.cOrgao = nodeEnv.InnerText;
                    else if (nodeEnv.Name == "tpAmb") this.tpAmb = nodeEnv.InnerText;
                    else if (nodeEnv.Name == "xServ") this.xServ = nodeEnv.InnerText;
                    else if (nodeEnv.Name == "mod") modelo = nodeEnv.InnerText;
                    else if (nodeEnv.Name == "nNFIni") nNFIni = nodeEnv.InnerText;
                    else if (nodeEnv.Name == "nNFFin") nNFFin = nodeEnv.InnerText;
                    else if (nodeEnv.Name == "serie") serie = nodeEnv.InnerText;
                    else if (nodeEnv.Name == "ano") Ano = nodeEnv.InnerText;
                    else if (nodeEnv.Name == "xJust") xJust = nodeEnv.InnerText;
                    else if (nodeEnv.Name == "CNPJ") 
                    {
                        CNPJ = nodeEnv.InnerText;
                        // The whole company list is scanned without a break, so if several entries
                        // share the same CNPJ, the last one's logo path wins. Both sides pass
                        // through removeCaracter before comparing, so a formatted CNPJ matches an
                        // unformatted one.
                        for (int ix = 0; ix < Config.Instancia.ListEmp.Count; ix++)
                        {
                            if (Utilitario.removeCaracter(this.CNPJ).Equals(Utilitario.removeCaracter(Config.Instancia.ListEmp[ix].cnpj)))
                            {
                                camLogo = Config.Instancia.ListEmp[ix].ConfNfe.camLogo;
                            }
                        }
                        // A new DataController is resolved from the kernel on each CNPJ element,
                        // so NinjectLoc.IniciaKernel must have run before this point, or Kernel is
                        // null.
                        MiraVia.Sqlite.DataController data = NinjectLoc.Kernel.Get<MiraVia.Sqlite.DataController>();
                        data.setStringConexao(Config.Instancia.BaseDados);
                        DaldaLia.Model.RAZSOCIAL razaoSocial = new DaldaLia.Model.RAZSOCIAL();
                        // Single quotes are doubled because the value is concatenated into the
                        // filter text rather than passed as a parameter.
                        razaoSocial = data.ReturnUniq<DaldaLia.Model.RAZSOCIAL>("cnpj='" + Utilitario.removeCaracter(CNPJ).Replace("'", "''") + "'");
                        // Logo addresses and the IE are filled only when the record's cnpj is
                        // longer than 10 characters. Otherwise they stay null.
                        if (razaoSocial != null && razaoSocial.cnpj != null && razaoSocial.cnpj.Length >  10)
                        {
                            LogoPrincipal = razaoSocial.end1;
                            logoSegundario = razaoSocial.end2;
                            // The IE is reformatted with the mask "###.###.###".
                            IE = Utilitario.FormataString("###.###.###", razaoSocial.insc);
                        }
                    }
                    else if (nodeEnv.Name == "chNFe") chNFe = nodeEnv.InnerText;
                    else if (nodeEnv.Name == "dhEvento")
                    {
                        // DateTime.Parse uses the current culture and converts an offset timestamp
                        // to local time. The value is then stored as dd/MM/yyyy HH:mm:ss text.
                        DateTime dh = DateTime.Parse(nodeEnv.InnerText);
                        dhEvento = dh.ToString("dd/MM/yyyy HH:mm:ss");
                    }
                    else if (nodeEnv.Name == "tpEvento") tpEvento = nodeEnv.InnerText;
                    else if (nodeEnv.Name == "nSeqEvento") nSeqEvento = nodeEnv.InnerText;
                    else if (nodeEnv.Name == "verEvento") verEvento = nodeEnv.InnerText;
                    else
                    {
                        try
                        {
                            // The catch below resets nProt to null if reading the nested element
                            // throws.
                            if (nodeEnv["nProt"] != null)
                            {
                                nProt = nodeEnv["nProt"].InnerText;
                            }
                        }
                        catch
                        {
                            nProt = null;
                        }
                    }
                }
                // Index [1] assumes a second infInut element that holds the response. If it is
                // absent, a NullReferenceException goes to the outer catch, and every field read
                // from the first block is kept.
                foreach (XmlNode nodeRet in doc.GetElementsByTagName("infInut")[1].ChildNodes)
                {
                    if (nodeRet.Name == "tpAmb") tpAmb_ = nodeRet.InnerText;
                    else if (nodeRet.Name == "verAplic") verAplic = nodeRet.InnerText;
                    else if (nodeRet.Name == "cOrgao") cOrgao_ = nodeRet.InnerText;
                    else if (nodeRet.Name == "cStat") cStat = nodeRet.InnerText;
                    else if (nodeRet.Name == "xMotivo") xMotivo = nodeRet.InnerText;
                    else if (nodeRet.Name == "tpEvento") tpEvento_ = nodeRet.InnerText;
                    else if (nodeRet.Name == "nSeqEvento") nSeqEvento_ = nodeRet.InnerText;
                    else if (nodeRet.Name == "CNPJDest") CNPJDest = nodeRet.InnerText;
                    else if (nodeRet.Name == "emailDest") emailDest = nodeRet.InnerText;
                    else if (nodeRet.Name == "dhRecbto")
                    {
                        // The receipt time dhRecbto is stored in dhRegEvento in the same display
                        // format as dhEvento.
                        DateTime dh = DateTime.Parse(nodeRet.InnerText);
                        dhRegEvento = dh.ToString("dd/MM/yyyy HH:mm:ss");
                    }
                    else if (nodeRet.Name == "nProt") nProt_ = nodeRet.InnerText;
                    else if (nodeRet.Name == "chNFe") chNFe_ = nodeRet.InnerText;
                };
            }
            catch (Exception e)
            {
                Config.Log.Add(e.Message, "ERROR02", Log.TipoLog.Erro);
            }
        }
    }
    /// <summary>
    /// Classe que gerencia o Ninject
    /// </summary>
    class NinjectLoc
    {
        /// <summary>
        /// Objeto que gerencia os objetos Ninject
        /// </summary>
        public static Ninject.IKernel Kernel = null;

        /// <summary>
        /// Método que registra os serviços
        /// </summary>
        /// <param name="kernel">Objeto que gerencia os objetos Ninject</param>
        private static void RegisterServices(Ninject.IKernel kernel)
        {
            kernel.Load(new ModuloNinject());
        }

        /// <summary>
        /// Método que inicializa o Ninject
        /// </summary>
        public static void IniciaKernel()
        {
            // Calling this again keeps the existing kernel and loads ModuloNinject into it a
            // second time.
            if (Kernel == null)
            {
                Kernel = new Ninject.StandardKernel();
            }
            try
            {
                RegisterServices(Kernel);
            }
            catch
            {
                // On a load failure the kernel is disposed and the exception rethrown, but the
                // static Kernel still points at the disposed instance, so a later call will not
                // create a new one.
                Kernel.Dispose();
                throw;
            }
        }
    }
    /// <summary>
    /// Classsse que gerencia as dependências para o Ninject
    /// </summary>
    public class ModuloNinject : Ninject.Modules.NinjectModule
    {
        /// <summary>
        /// Método que carrega as dependências
        /// </summary>
        public override void Load()
        {
            // IData resolves to the SQLite controller. Inutilizacao asks for DataController by its
            // concrete type, which Ninject can also build without this binding.
            Bind<MiraVia.IData>().To<MiraVia.Sqlite.DataController>();
        }
    }

    /// <summary>
    /// Classe que gerencia arqivos PDFS para envio em massa
    /// </summary>
    public class CopiaDanfe
    {
        /// <summary>
        /// Copia o arquivo para a pasta de enviar, e cria o arquivo de controle para 
        /// identificar os dados da nota e subir para controle do monitoramento de envio de danfe
        /// </summary>
        /// <param name="pArquivoOrigem">Caminho do arquivo da origem</param>
        /// <param name="pNome">Nome do arquivo que será baixado</param>
        /// <param name="camXml">Caminho do XML (opcional)</param>
        /// <param name="pEmailDestinatario">Email do Destinatario</param>
        /// <param name="pNumNota">Numero da Nota</param>
        /// <param name="pNomeCliente">Nome do Cliente</param>
        /// <param name="pData">Data de Emissão com o formatp dd/MM/yyyy</param>
        /// <param name="pIdMail">Identificador inter do email que foi enviada a nota</param>
        /// <param name="modelo">modelo da nota</param>
        /// <param name="serie">serie da nota</param>
        /// <param name="reenviar">Se vai reencia ou não</param>
        public static bool CopyDanfe(string pArquivoOrigem, string pNome, string camXml, string pEmailDestinatario, string pNumNota, string pNomeCliente, string pData, string pIdMail, string modelo, string serie, bool reenviar = false)
        {
            // Both copies are named after pNome inside the Emails\Enviar folder under the
            // executable's directory. The .proc control file that the monitor picks up uses the
            // same base name.
            string camNovoPDF = Utilitario.caminhoEXE() + "Emails\\Enviar\\" + pNome + ".pdf";
            string camNovoXML = Utilitario.caminhoEXE() + "Emails\\Enviar\\" + pNome + ".xml";
            Config.Log.Add("Gerar anexo dos documentos para emails", "EMAIL", Log.TipoLog.Processo);
            // Any value without an "@" is rejected before any file is touched, and the method
            // returns false.
            if (pEmailDestinatario == null || !pEmailDestinatario.Contains("@"))
            {
                Config.Log.Add("Destinatário cliente " + pNomeCliente + " Nota " + pNumNota + " sem e-mail, ou e-mail inválido", "EMAIL", Log.TipoLog.Processo);
                return false;
            }
            try
            {
                if (!Directory.Exists(Utilitario.caminhoEXE() + "Emails\\Enviar"))
                {
                    Directory.CreateDirectory(Utilitario.caminhoEXE() + "Emails\\Enviar");
                }
                // An existing PDF with the same name means the item is already queued. The method
                // then writes nothing, does not start the monitor, and falls through to return
                // false.
                if (!File.Exists(camNovoPDF))
                {
                    // The extension is appended only when ".pdf" does not occur anywhere in the
                    // path. The same rule is repeated for campdf below, so the two must stay in
                    // sync.
                    File.Copy(pArquivoOrigem.Contains(".pdf") ? pArquivoOrigem : pArquivoOrigem + ".pdf", camNovoPDF);
                    // An XML copy that already exists is kept, but the control file still points
                    // at camNovoXML.
                    if (File.Exists(camXml) && !File.Exists(camNovoXML))
                    {
                        File.Copy(camXml, camNovoXML);
                    }
                    // The control XML is built in memory first and written to disk only once it is
                    // complete.
                    MemoryStream mstm = new MemoryStream();
                    XmlTextWriter xmlw = new XmlTextWriter(mstm, System.Text.Encoding.UTF8);
                    xmlw.Formatting = Formatting.Indented;
                    xmlw.WriteStartElement("processar");
                    xmlw.WriteStartElement("numnota");
                    xmlw.WriteString(pNumNota);
                    xmlw.WriteEndElement();
                    xmlw.WriteStartElement("idmail");
                    xmlw.WriteString(pIdMail);
                    xmlw.WriteEndElement();
                    xmlw.WriteStartElement("pdf");
                    xmlw.WriteString(camNovoPDF);
                    xmlw.WriteEndElement();
                    if (File.Exists(camXml))
                    {
                        xmlw.WriteStartElement("xml");
                        xmlw.WriteString(camNovoXML);
                        xmlw.WriteEndElement();
                    }
                    xmlw.WriteStartElement("campdf");
                    xmlw.WriteString(pArquivoOrigem.Contains(".pdf") ?  pArquivoOrigem : pArquivoOrigem + ".pdf");
                    xmlw.WriteEndElement();
                    xmlw.WriteStartElement("camxml");
                    xmlw.WriteString(camXml);
                    xmlw.WriteEndElement();
                    xmlw.WriteStartElement("email");
                    xmlw.WriteString(pEmailDestinatario);
                    xmlw.WriteEndElement();
                    xmlw.WriteStartElement("cliente");
                    xmlw.WriteString(pNomeCliente);
                    xmlw.WriteEndElement();
                    xmlw.WriteStartElement("modelo");
                    xmlw.WriteString(modelo);
                    xmlw.WriteEndElement();
                    xmlw.WriteStartElement("serie");
                    // The series is padded to two digits, for example "1" becomes "01". A null
                    // serie throws and goes to the catch.
                    xmlw.WriteString(serie.PadLeft(2, '0'));
                    xmlw.WriteEndElement();
                    xmlw.WriteStartElement("reenviar");
                    xmlw.WriteString(reenviar ? "1" : "0");
                    xmlw.WriteEndElement();
                    xmlw.WriteStartElement("data");
                    xmlw.WriteString(pData);
                    xmlw.WriteEndElement();
                    xmlw.WriteEndElement();
                    xmlw.Flush();
                    mstm.Position = 0;
                    StreamReader leitor = new StreamReader(mstm);
                    string conteudo = leitor.ReadToEnd();
                    // The .proc file is written only after the PDF and XML copies, so the monitor
                    // never sees a control file whose attachments are still missing.
                    StreamWriter arquivoProc = new System.IO.StreamWriter(Utilitario.caminhoEXE() + "Emails\\Enviar\\" + pNome + ".proc");
                    arquivoProc.Write(conteudo);
                    arquivoProc.Flush();
                    arquivoProc.Close();
                    xmlw.Close();
                    leitor.Close();
                    Config.Log.Add("Anexo dos documentos gerado com sucesso.", "EMAIL", Log.TipoLog.Processo);
                    // The monitor is started after every successful queueing.
                    IniciaMonitor();
                    return true;
                }
            }
            catch (Exception e)
            {
                // The copied PDF goes too, so a later attempt queues the document again.
                if (File.Exists(camNovoPDF))
                    File.Delete(camNovoPDF);
                Config.Log.Add("Erro ao criar aquivo para envio ao cliente. Erro:" + e.Message, "ERROR", Log.TipoLog.Erro);
                return false;
            }
            return false;
        }
        /// <summary>
        /// Inicia o monitor de envio de emails
        /// </summary>
        public static void IniciaMonitor()
        {
            try
            {
                Config.Log.Add("Vai iniciar monitor", "Monitor", Log.TipoLog.Debug);
                string caminho = AppDomain.CurrentDomain.BaseDirectory + "DraraRo.exe";
                if (File.Exists(caminho))
                {
                    Config.Log.Add("Iniciando monitor", "Monitor", Log.TipoLog.Debug);
                    // This starts a new process on every call, with no check for one already
                    // running. When DraraRo.exe is missing, nothing is started and nothing is
                    // logged as an error.
                    System.Diagnostics.Process.Start(caminho);
                    Config.Log.Add("Monitor iniciado", "Monitor", Log.TipoLog.Debug);
                }
            }
            catch (Exception e)
            {
                Config.Log.Add(e.Message, "Monitor", Log.TipoLog.Erro);
            }
        }
        /// <summary>
        /// Función que reenvia o arquivo novamente para email
        /// </summary>
        /// <param name="pCamArq">Caminho do arquivo de processamento (.proc)</param>
        /// <param name="pCamXml">Caminho do Xml</param>
        /// <param name="pCamPDF">Caminho do PDF a ser reenviado</param>
        /// <param name="pEmail">Objeto do email</param>
        /// <param name="pIdmail">Id do email na tabela do EMAILS</param>
        /// <param name="modelo">Modelo de nota que está sendo reenviiado</param>
        /// <param name="serie">Serie da nota que está sendo reenviada</param>
        /// <returns>Verdadeiro ou falso se foi possível</returns>
        public static bool ReEnvia(string pCamArq, string pCamXml, string pCamPDF, DaldaLia.Model.EmailsEnviados pEmail, string pIdmail, string modelo, string serie)
        {
            try
            {
                // The new file's base name is the text before the first dot in the PDF's file
                // name. For example, "C:\x\123.NFe.pdf" gives "123".
                string[] nomes = pCamPDF.Split('\\');
                // The reenviar flag is passed as false even on a resend.
                if (DaldaLia.CopiaDanfe.CopyDanfe(pCamPDF, 
                    nomes[nomes.Length - 1].Split('.')[0],
                    pCamXml, 
                    pEmail.email,
                    pEmail.numero,
                    pEmail.nome,
                    pEmail.data.ToString("dd/MM/yyyy"),
                    pIdmail,
                    modelo,
                    serie,
                    false)) {
                    // The old control file and the source files are deleted only after CopyDanfe
                    // reports success. On false, everything stays in place.
                    File.Delete(pCamArq);
                    if(File.Exists(pCamPDF))
                        File.Delete(pCamPDF);
                    if (File.Exists(pCamXml))
                        File.Delete(pCamXml);
                    return true;
                } else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Config.Log.Add(e.Message, "ERROR", Log.TipoLog.Erro);
                return false;
            }
        }
    }

}
