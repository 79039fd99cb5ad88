/*
 * Wraps a WCF channel factory for contract T over unsecured net.tcp at host:port, with the type
 * name of T as the path; each read of Channel creates a new proxy.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        public ServiceWrapper(string host, string port)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
