// Stand-in for the application server behind IKNmGencaWCF, which can't be had here: it hosts
// ServicioKNmGenca at net.tcp://localhost:PORT/IKNmGencaWCF, PORT being the first argument.
using System;
using System.ServiceModel;
using System.Threading;
using KNmGencaBD.ServiceReference;

namespace KNmGencaWCF
{
    public class Program
    {
        /// <summary>
        /// Opens the stand-in at the address that KactusDiscovery.ServiceWrapper builds. Closing the
        /// returned host stops it; calling again opens it anew.
        /// </summary>
        public static ServiceHost Abrir(int pPuerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServicioKNmGenca));
            host.AddServiceEndpoint(typeof(IKNmGencaWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + pPuerto + "/IKNmGencaWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("KNmGencaWCF escuchando en net.tcp://localhost:" + args[0] + "/IKNmGencaWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
