// Stand-in AppServer: starts the stand-in service on net.tcp://127.0.0.1:<port>/KNmPrtsoWCF under Mono,
// with its SQLite database in memory, and sends every exception of an operation back as a fault.
using KNmPrtsoBD.ServiceReference;
using Mono.Data.Sqlite;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

namespace AppServer
{
    /// <summary>
    /// Arranca el servicio en el puerto dado y lo deja escuchando hasta que se termine el proceso
    /// </summary>
    class Program : IServiceBehavior, IErrorHandler
    {
        static void Main(string[] args)
        {
            KNmPrtsoWCF.g_db = new SqliteConnection("Data Source=:memory:");
            KNmPrtsoWCF.g_db.Open();
            using (SqliteCommand l_cmd = new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.sql")), KNmPrtsoWCF.g_db))
                l_cmd.ExecuteNonQuery();

            string l_address = "net.tcp://127.0.0.1:" + args[0] + "/KNmPrtsoWCF";
            ServiceHost l_host = new ServiceHost(typeof(KNmPrtsoWCF));
            l_host.AddServiceEndpoint(typeof(IKNmPrtsoWCF), new NetTcpBinding(SecurityMode.None), l_address);
            l_host.Description.Behaviors.Add(new Program());
            // Mono admite 10 sesiones a la vez si no se dice otra cosa
            l_host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1000 });
            l_host.Open();
            Console.WriteLine("AppServer escuchando en " + l_address);
            Thread.Sleep(Timeout.Infinite);
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher l_dispatcher in serviceHostBase.ChannelDispatchers)
                l_dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

        /// <summary>
        /// Arma la falla con el mensaje de la excepción y le pone RelatesTo, que Mono omite
        /// </summary>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public bool HandleError(Exception error)
        {
            return true;
        }
    }
}
