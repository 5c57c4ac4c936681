using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the channel to the service contract T on the application server pServidor at port pPuerto,
    /// over net.tcp at net.tcp://pServidor:pPuerto/ followed by the contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The factory's own channel proxy, so the caller can cast it to IClientChannel.
        /// </summary>
        public T Channel { get; private set; }

        public ServiceWrapper(string pServidor, string pPuerto)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + pServidor + ":" + pPuerto + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
