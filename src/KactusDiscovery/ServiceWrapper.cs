using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre el canal hacia el servicio del contrato T en un servidor y puerto.
    /// </summary>
    /// <typeparam name="T">Contrato del servicio</typeparam>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Canal del servicio, que también es un IClientChannel
        /// </summary>
        public T Channel;

        /// <summary>
        /// Crea el canal hacia net.tcp://servidor:puerto/nombre, donde nombre es el del contrato sin la I inicial
        /// </summary>
        /// <param name="server">Servidor</param>
        /// <param name="port">Puerto</param>
        public ServiceWrapper(string server, string port)
        {
            String l_name = typeof(T).Name;
            if (l_name.StartsWith("I"))
                l_name = l_name.Substring(1);

            EndpointAddress l_address = new EndpointAddress("net.tcp://" + server + ":" + port + "/" + l_name);
            ChannelFactory<T> l_factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), l_address);
            Channel = l_factory.CreateChannel();
        }
    }
}
