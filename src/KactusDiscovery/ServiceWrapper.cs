using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Builds the channel of contract T to the application server: valueA is the server's host and
	/// valueB its port, and the address is net.tcp://{valueA}:{valueB}/{name of T}. Mono supports
	/// only SecurityMode.None; net.tcp gives the session that the contract requires.
	/// </summary>
	public class ServiceWrapper<T>
	{
		private readonly ChannelFactory<T> factory;

		public ServiceWrapper(string valueA, string valueB)
		{
			factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
		}

		public T Channel
		{
			get { return factory.CreateChannel(); }
		}
	}
}
