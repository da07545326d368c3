/*
 * Windows service that periodically checks for a newer published version and installs it. The
 * constructor reads the target folder from a configuration file. OnStart creates a thread-pool
 * timer whose tick calls Atualizacao.VerificaVersao; on a positive answer, the tick closes the
 * running applications and calls Atualizacao.Atualiza for that folder. The ematualizacao flag and
 * the timer rescheduling keep checks from overlapping. The remaining public members wrap
 * ControleServico to install, start, stop and query the service.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.IO;

namespace Update
{
    public partial class srvAtualiza : ServiceBase
    {
        Timer tmrUpdate;
        static string pathConfig = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"PriteTo\AtualizaDaldaLia\AtualizaSrv.conf");
        bool ematualizacao;
        string caminhoArquivos = "";
        public srvAtualiza()
        {
            InitializeComponent();
            _carregaConfig();
        }

        //carrega as configurações a partir do arquivo AtualizaSrv.conf
        private void _carregaConfig()
        {    
            //verifica se o arquivo de configuração existe; o seu conteúdo
            //é o caminho dos arquivos do DaldaLia
            if (File.Exists(pathConfig))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(pathConfig))
                    {
                        // The file's entire content, unmodified, is used as the folder path; if
                        // the file is missing or can't be read, the path stays empty.
                        caminhoArquivos = sr.ReadToEnd();
                        sr.Close();
                    }
                    _Log.Add("Arquivo de configuração:" + caminhoArquivos);
                }
                catch(Exception ex)
                {
                    _Log.Add("ERRO _carregaConfig " + ex.Message);
                }
            }
            else
            {
                _Log.Add("Arquivo de configuração não existe");
            }
        }

        protected override void OnStart(string[] args)
        {
            _Log.Add(string.Format("Iniciando inicio timer {0} duração {1}", 1000, 6000));
            // The first check runs 60 000 ms (one minute) after start, then every 3 600 000 ms
            // (one hour) until a tick reschedules the timer.
            tmrUpdate = new Timer(new TimerCallback(tick), null, 60000, 3600000);
            ematualizacao = false;
        }

        public void Start()
        {
            OnStart(null);
        }

        protected override void OnStop()
        {
            _Log.Add("Parando");
            if (tmrUpdate != null)
                tmrUpdate.Dispose();
        }

        private void tick(object sender)
        {
            if (ematualizacao == false)
            {
                // Pushes the next tick about 2.8 hours out, so it can't fire again during a long
                // download.
                tmrUpdate.Change(9999999, 9999999);
                _Log.Add("Iniciando verificação de atualização");
                ematualizacao = true;

                if (Atualizacao.VerificaVersao(caminhoArquivos))
                {
                        // The applications are closed first so the download can overwrite their
                        // files.
                        FecharPrograma("DaldaLia");
                        FecharPrograma("unidanfe");
                        FecharPrograma("DraraRo");                                                                
                        Atualizacao.Atualiza(caminhoArquivos);                    
                }
                ematualizacao = false;
                // After every check the timer's due time and period are both set to 60 000 ms, so
                // later checks run each minute instead of hourly.
                tmrUpdate.Change(60000, 60000);
                _Log.Add("Finalizando atualização");
            }
        }

        public bool IniciarServico()
        {
            if (ControleServico.Instalado())
            {
                // When the service is installed and already running, this falls through and
                // returns false.
                if (!ControleServico.Rodando()) return ControleServico.Start();
            }
            else
                if (ControleServico.Instalar()) return ControleServico.Start();
            return false;
        }

        public bool PararServico()
        {
            if (ControleServico.Instalado()) return ControleServico.Stop();
            return false;
        }
        public bool ServicoInstalado() => ControleServico.Instalado();
        public bool StatusServico() => ControleServico.Rodando();

            /// <summary>
            /// Asks each matching process to close its main window and waits up to 5 seconds. If
            /// the process hasn't exited, or had no window, it is killed. An error on one process
            /// is logged and the loop moves on to the next.
            /// </summary>
            private void FecharPrograma(string nomeprog)
            {
                Process[] processes = Process.GetProcessesByName(nomeprog);
                foreach (Process process in processes)
                {
                    try
                    {
                        if (process.CloseMainWindow()) process.WaitForExit(5000);
                        if(!process.HasExited) process.Kill();
                    }
                    catch (Exception ex)
                    {
                        _Log.Add("ERRO: " + ex.Message);
                    }
                }
            }
        }
    }
