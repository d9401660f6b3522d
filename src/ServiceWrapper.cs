using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF net.tcp hacia el servidor de aplicaciones.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Construye la fabrica de canales para net.tcp://server:port/T.
        /// </summary>
        public ServiceWrapper(string server, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + server + ":" + port + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// Canal creado por la fabrica; tambien es un IClientChannel.
        /// </summary>
        public T Channel { get; private set; }
    }
}
