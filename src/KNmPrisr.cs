/*
 * Exposes a COM-callable object that forwards each call to a sessionful WCF service channel held
 * in com and turns service errors into COMException. Set_Appserver has to run before any
 * forwarding call, because it creates com; with com still null, the call fails inside the try and
 * reaches the caller as a COMException from the general catch. ProgramLogin records its input in
 * g_data_in. On a CommunicationException or TimeoutException, some methods call InicializaServer,
 * which rebuilds the channel from the stored host and port and replays that login. Read-style
 * methods then retry once, while methods that change data rethrow without resending.
 */
using System;
using System.Runtime.InteropServices;
using KNmPrisrBD.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmPrisrBD
{
	/// <summary>
	/// The class is registered for COM under the given GUID and ProgId, and AutoDual publishes its
	/// public members through a dual class interface as well as through IKNmPrisr.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("C2A7B974-900B-418B-88AF-4F866F6B2A96")]
	[ProgId("KNmPrisrBD.KNmPrisr")]
	public class KNmPrisr : IKNmPrisr, Midas.IAppServer, IDisposable
	{

		/// <summary>
		/// Set_Appserver replaces this channel, and every forwarding method reads it. Because the
		/// contract requires sessions, a new channel starts a new server session, so the login has
		/// to be replayed.
		/// </summary>
		private IProgramService com;
		/// <summary>
		/// This holds the last payload passed to ProgramLogin; InicializaServer resends it after a
		/// reconnect.
		/// </summary>
		private object g_data_in;
		/// <summary>
		/// These two fields only receive the outputs of the replayed login, and g_Txterror supplies
		/// the text of the COMException when that login returns 1.
		/// </summary>
		private object g_data_out;
		private string g_Txterror;
		/// <summary>
		/// Set_Appserver stores the host and port so that InicializaServer can reconnect to the
		/// same endpoint.
		/// </summary>
		private string g_host;
		private string g_port;

		/// <summary>
		/// This forwards a delta to the server. The call is not retried after a reconnect, so the
		/// caller decides whether to submit the delta again.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			try
			{
				object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (res == null)
				{
					// A null result becomes DBNull.Value, which a COM client receives as a null
					// variant rather than an empty object.
					return System.DBNull.Value;
				}
				else
				{
					return res;
				}
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// The server may already have applied the delta, so it is not sent again.
				InicializaServer();
				// If InicializaServer itself throws because the replayed login failed, that
				// exception surfaces instead of this one.
				throw new COMException(ex.GetType().FullName + InactivityMessage);
			}
			catch (System.TimeoutException ex)
			{
				InicializaServer();
				throw new COMException(ex.GetType().FullName + InactivityMessage);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}
		/// <summary>
		/// The message follows the exception type's full name with no separator.
		/// BuscarFechaServidor and the methods after it put two spaces between them.
		/// </summary>
		private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

		/// <summary>
		/// COM arguments are normalised first: a null CommandText becomes "", and a Params that is
		/// not an object[] is wrapped as a one-element array. For example, Params = 5 is sent as {
		/// 5 }.
		/// </summary>
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			if (CommandText == null)
			{
				CommandText = "";
			}
			// A DBNull from COM becomes "", which the next step wraps as the one-element array
			// { "" }.
			if (Params is System.DBNull)
			{
				Params = "";
			}
			object[] varParams;
			if (Params is object[])
			{
				varParams = ((object[])Params);
			}
			else
			{
				varParams = new object[1];
				varParams[0] = Params;
			}

			try
			{
				object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref OwnerData);
				// The caller's Params is set to "" after each successful call, so values the
				// service writes back into varParams are not passed back through Params.
				Params = "";
				return res;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				InicializaServer();
				// The retry runs outside any try. A second failure, or a failed login replay
				// inside InicializaServer, therefore propagates as it is and is not converted by
				// the catches below.
				object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref OwnerData);
				Params = "";
				return res;
			}
			catch (System.TimeoutException ex)
			{
				InicializaServer();
				object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref OwnerData);
				Params = "";
				return res;
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] varData;
			if (!(Data is System.DBNull))
			{
				// A value that is not DBNull must already be an object[]. The cast runs before the
				// try, so any other type escapes as InvalidCastException instead of COMException.
				varData = ((object[])Data);
			}
			else
			{
				varData = new object[1];
				varData[0] = "";
			}

			try
			{
				return com.AS_DataRequest(ProviderName, varData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				InicializaServer();
				return com.AS_DataRequest(ProviderName, varData);
			}
			catch (System.TimeoutException ex)
			{
				// Unlike a communication failure, a timeout here does not reconnect. The channel
				// is left as it is and the caller gets the inactivity message.
				throw new COMException(ex.GetType().FullName + InactivityMessage);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		/// <summary>
		/// This uses the same pattern as AS_DataRequest: reconnect and retry once on a
		/// CommunicationException, and report a timeout with no retry.
		/// </summary>
		public object AS_GetProviderNames()
		{
			try
			{
				return com.AS_GetProviderNames();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + InactivityMessage);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + InactivityMessage);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + InactivityMessage);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// AS_Execute never reconnects. Both a communication failure and a timeout are
				// reported to the caller, and com is left unchanged.
				throw new COMException(ex.Message);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + InactivityMessage);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// The payload is stored before the call, so even a failed login is what
				// InicializaServer replays later.
				g_data_in = p_data_in;
				object[] arrDataOut;
				int res = com.ProgramLogin((object[])p_data_in, out arrDataOut, out p_txtError);
				p_data_out = arrDataOut;
				return res;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// On a transport failure the method returns 1 with the exception text instead of
				// throwing. InicializaServer checks for exactly this return value.
				p_data_out = 0;
				p_txtError = ex.Message;
				return 1;
			}
			catch (System.TimeoutException ex)
			{
				p_data_out = 0;
				p_txtError = ex.Message;
				return 1;
			}
			catch (Exception ex)
			{
				throw new COMException(ex.Message);
			}
		}

		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] arrDataIn;
			if (pDataIN is System.DBNull)
			{
				arrDataIn = new object[1];
				arrDataIn[0] = "";
			}
			else
			{
				// Here too the cast happens outside the try, so a non-array input escapes as
				// InvalidCastException.
				arrDataIn = ((object[])pDataIN);
			}

			try
			{
				object[] arrDataOut;
				int res = com.Generic(arrDataIn, out arrDataOut);
				pDataOUT = arrDataOut;
				return res;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// Generic does not reconnect on either transport failure, so the caller must call
				// Set_Appserver and ProgramLogin again.
				throw new COMException(ex.GetType().FullName + InactivityMessage);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + InactivityMessage);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public System.DateTime BuscarFechaServidor()
		{
			try
			{
				return com.BuscarFechaServidor();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// From here to the end of the class, messages put two spaces between the type name
				// and the text. None of these methods reconnect.
				throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			try
			{
				com.ActualizarSalidas(pStCodProg);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
			{
				object[] arrDataOut;
				com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrDataOut);
				pDataOUT = arrDataOut;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public int GenerarRMT(object pDataIN)
		{
			try
			{
				return com.GenerarRMT((object[])pDataIN);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public void AsignaEmpresa(object pDataIN)
		{
			try
			{
				com.AsignaEmpresa((object[])pDataIN);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			try
			{
				object[] arrDataOut;
				int res = com.EjecutarSQL((object[])pDataIN, out arrDataOut, out pStError);
				pDataOUT = arrDataOut;
				return res;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// The server may already have executed the statement, so it is not sent again.
				InicializaServer();
				// The reconnect still happens, so the next call goes over a new, logged-in channel
				// even though this call reports failure.
				throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
			}
			catch (System.TimeoutException ex)
			{
				InicializaServer();
				throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		/// <summary>
		/// This is called only from catch blocks. It rebuilds com, then replays the stored login on
		/// the new session. If the login returns 1, it throws with the server's error text, and
		/// that replaces the exception that was being handled.
		/// </summary>
		private void InicializaServer()
		{
			Set_Appserver(g_host, g_port);
			if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
			{
				throw new COMException(g_Txterror);
			}
		}

		/// <summary>
		/// The values are kept so that InicializaServer can rebuild an identical channel. The
		/// previous channel is aborted, since after a dropped connection it cannot be closed.
		/// </summary>
		public void Set_Appserver(string host, string port)
		{
			g_host = host;
			g_port = port;
			if (com != null)
			{
				(com as ICommunicationObject).Abort();
			}
			// The new channel has no login yet. Anything other than InicializaServer that calls
			// Set_Appserver must call ProgramLogin afterwards.
			com = new ServiceWrapper<IProgramService>(host, port).Channel;
		}

		private void OnChannelFaulted(object sender, EventArgs e)
		{
		}

		public void Dispose()
		{
			if (com != null)
			{
				// WCF throws if Close is called on a faulted channel, so a faulted channel is
				// aborted and any other channel is closed in the normal way.
				if ((com as ICommunicationObject).State == CommunicationState.Faulted)
				{
					(com as ICommunicationObject).Abort();
				}
				else
				{
					(com as ICommunicationObject).Close();
				}
			}
		}
	}
    /// <summary>
    /// This is the COM interface for the non-AS members. Its methods take object arguments so that
    /// COM variants arrive unchanged before the class converts them to object[].
    /// </summary>
    [ComVisible(true)]
	[Guid("3F72D7F2-4274-450B-B86B-BF313A8615FB")]
	public interface IKNmPrisr
	{
		void Set_Appserver(string host, string port);
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		int Generic(object pDataIN, out object pDataOUT);
		System.DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
		int GenerarRMT(object pDataIN);
		void AsignaEmpresa(object pDataIN);
		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
	}

}
