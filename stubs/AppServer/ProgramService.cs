// Stand-in for the application server, a whole host program that is not rebuilt here: it lets
// KNmPrisr's code run. It serves IProgramService over net.tcp, computes each answer from what the
// call received and from the session, and records every call in Calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPrisrBD.ServiceReference;

namespace AppServer
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class ProgramService : IProgramService
	{
		/// <summary>One line a call received: the operation and its values.</summary>
		public static readonly List<string> Calls = new List<string>();

		/// <summary>Run once by the next call, after it is recorded, in that call's context.</summary>
		public static Action Next;

		/// <summary>The last data packet applied to each provider, by provider name.</summary>
		private static readonly Dictionary<string, object> packets = new Dictionary<string, object>();

		private string user;
		private string company;

		public static void Main(string[] args)
		{
			ServiceHost host = Open(int.Parse(args[0]));
			Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
			Thread.Sleep(Timeout.Infinite);
		}

		public static ServiceHost Open(int port)
		{
			ServiceHost host = new ServiceHost(typeof(ProgramService));
			host.AddServiceEndpoint(typeof(IProgramService), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/IProgramService");
			host.Open();
			return host;
		}

		private static string Text(object value)
		{
			if (value == null) return "null";
			if (value is string) return "\"" + value + "\"";
			if (value is byte[]) return "byte[" + ((byte[])value).Length + "]";
			if (value is object[]) return "{" + string.Join(", ", ((object[])value).Select(Text)) + "}";
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>Records the call and, unless it is allowed before a login, refuses it without one.</summary>
		private void Record(bool needsLogin, string operation, params object[] values)
		{
			string line = operation + "(" + string.Join(", ", values.Select(Text)) + ")";
			lock (Calls) Calls.Add(line);
			Console.WriteLine(line);
			Action next = Interlocked.Exchange(ref Next, null);
			if (next != null) next();
			if (needsLogin && user == null)
			{
				throw new FaultException("La sesión no tiene login: llame primero a ProgramLogin");
			}
		}

		private object Owner(object ownerData)
		{
			return user + ":" + ownerData;
		}

		private object[] WithSession(object[] items)
		{
			return new object[] { user, company }.Concat(items).ToArray();
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			Record(true, "AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
			lock (packets) packets[ProviderName] = Delta;
			ErrorCount = 0;
			OwnerData = Owner(OwnerData);
			return null;
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			Record(true, "AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
			object packet;
			lock (packets) packets.TryGetValue(ProviderName, out packet);
			RecsOut = Count;
			OwnerData = Owner(OwnerData);
			return packet;
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			Record(true, "AS_DataRequest", ProviderName, Data);
			return ProviderName + ": " + Text(Data);
		}

		public object AS_GetProviderNames()
		{
			Record(true, "AS_GetProviderNames");
			lock (packets) return string.Join(";", packets.Keys);
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			Record(true, "AS_GetParams", ProviderName, OwnerData);
			string result = ProviderName + ": " + Text(OwnerData);
			OwnerData = Owner(OwnerData);
			return result;
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			Record(true, "AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
			OwnerData = Owner(OwnerData);
			return ProviderName + ": " + Text(Row) + ", " + RequestType;
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Record(true, "AS_Execute", ProviderName, CommandText, Params, OwnerData);
			OwnerData = Owner(OwnerData);
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Record(false, "ProgramLogin", (object)pDataIN);
			string name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
			if (string.IsNullOrEmpty(name))
			{
				pDataOUT = new object[0];
				pStError = "Falta el usuario";
				return 1;
			}
			user = name;
			pDataOUT = new object[] { user, OperationContext.Current.SessionId };
			pStError = "";
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			Record(true, "Generic", (object)pDataIN);
			pDataOUT = WithSession(pDataIN);
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			Record(false, "BuscarFechaServidor");
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			Record(true, "ActualizarSalidas", pStCodProg);
			if (string.IsNullOrEmpty(pStCodProg))
			{
				throw new FaultException("Falta el código del programa");
			}
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			Record(true, "BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
			pDataOUT = pArrPrograma.Select(programa => (object)(pStTipUsua + "/" + pStCodUsua + "/" + programa + "?" + pStParams)).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			Record(true, "GenerarRMT", (object)pDataIN);
			return pDataIN.Length;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			Record(true, "AsignaEmpresa", (object)pDataIN);
			company = Convert.ToString(pDataIN[0], CultureInfo.InvariantCulture);
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Record(true, "EjecutarSQL", (object)pDataIN);
			if (string.IsNullOrEmpty(pDataIN[0] as string))
			{
				pDataOUT = new object[0];
				pStError = "Falta el texto SQL";
				return 1;
			}
			pDataOUT = WithSession(pDataIN);
			pStError = "";
			return 0;
		}
	}
}
