using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Builds the channel of contract T to the application server at
	/// net.tcp://{host}:{port}/{name of T}. Mono supports only SecurityMode.None; net.tcp gives
	/// the session that the contract requires.
	/// </summary>
	public class ServiceWrapper<T>
	{
		private readonly ChannelFactory<T> factory;

		public ServiceWrapper(string host, string port)
		{
			factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
		}

		public T Channel
		{
			get { return factory.CreateChannel(); }
		}
	}
}
