using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of the contract T to the application server over net.tcp with sessions.
    /// The service listens at net.tcp://{server}:{port}/{name of T}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The channel created by the constructor.
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// Creates the channel to the given application server host and TCP port.
        /// </summary>
        public ServiceWrapper(string server, string port)
        {
            var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", server, port, typeof(T).Name));
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
            Channel = factory.CreateChannel();
        }
    }
}
