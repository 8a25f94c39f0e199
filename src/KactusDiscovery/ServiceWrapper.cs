using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds session channels to the application server at net.tcp://{server}:{port}/, the two
    /// address values that KFdRegin.Set_Appserver passes in.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        public ServiceWrapper(string server, string port)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + server + ":" + port + "/"));
        }

        /// <summary>
        /// A new channel of T. The factory's channels implement IClientChannel, which
        /// KFdRegin.Dispose relies on.
        /// </summary>
        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
