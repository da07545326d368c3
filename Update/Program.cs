using Update;
using System.ServiceProcess;

namespace Update
{
   static class Program
    {
        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        static void Main()
        {            

            //não é mais uma aplicação e sim um serviço
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            { new srvAtualiza()};
            // ServiceBase.Run blocks until the service stops and only works when the service
            // control manager starts the process.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
