/*
 * Tests KNmPrisr end to end against a ProgramService host opened in the same process. The
 * constructor finds a free loopback port, opens the host on it, points KNmPrisr there and logs in,
 * and Dispose aborts the host, so every test starts with a new host and a new session.
 * ProgramService.Calls and its provider packets are static and accumulate across tests, so
 * assertions check the newest line, one unique line, or membership rather than whole contents.
 * Setting ProgramService.Next just before a call makes that call's channel abort on the server
 * after the call is recorded.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmPrisrBD;
using Xunit;

namespace KNmPrisrBD.Tests
{
	/// <summary>
	/// Each test opens the stand-in on a free port and drives a KNmPrisr logged in as "ana", so that
	/// every call goes KNmPrisr, ServiceWrapper, net.tcp, stand-in.
	/// </summary>
	public class KNmPrisrTests : IDisposable
	{
		/// <summary>
		/// Kept so RestartServer can reopen on the same port, which leaves the address already
		/// given to prisr valid.
		/// </summary>
		private readonly string port;
		private ServiceHost host;
		private readonly KNmPrisr prisr = new KNmPrisr();
		private readonly int login;
		private readonly object loginOut;
		/// <summary>
		/// Each AS_ call that takes OwnerData by ref gets it back as "ana:" plus the value sent, so
		/// "c" becomes "ana:c", then "ana:ana:c".
		/// </summary>
		private object owner = "c";

		public KNmPrisrTests()
		{
			// Port 0 lets the system choose a free port; the listener is stopped so that the port
			// is released before ServiceHost binds it.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
			listener.Stop();
			host = ProgramService.Open(int.Parse(port));
			prisr.Set_Appserver("127.0.0.1", port);
			string error;
			login = prisr.ProgramLogin(new object[] { "ana", "clave" }, out loginOut, out error);
		}

		public void Dispose()
		{
			// Abort closes the host at once, without waiting for the open session to end.
			host.Abort();
		}

		private void RestartServer()
		{
			host.Abort();
			host = ProgramService.Open(int.Parse(port));
		}

		[Fact]
		public void Login()
		{
			Assert.Equal(0, login);
			Assert.Equal("ana", ((object[])loginOut)[0]);
			object dataOut;
			string error;
			// A second login with an empty user is expected to return 1 with the server's error
			// text.
			Assert.Equal(1, prisr.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
			Assert.Equal("Falta el usuario", error);
		}

		[Fact]
		public void AsignaEmpresaShowsInGeneric()
		{
			object dataOut;
			prisr.AsignaEmpresa(new object[] { "EMP01" });
			Assert.Equal(1, prisr.Generic(new object[] { "x" }, out dataOut));
			// The server puts the session's user and company ahead of the items sent, and returns
			// the item count, 1.
			Assert.Equal(new object[] { "ana", "EMP01", "x" }, dataOut);
		}

		[Fact]
		public void BuscarFechaServidor()
		{
			Assert.InRange(prisr.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void ActualizarSalidas()
		{
			prisr.ActualizarSalidas("NM001");
			Assert.Equal("ActualizarSalidas(\"NM001\")", ProgramService.Calls.Last());
		}

		[Fact]
		public void BuscarPathProgramaArreglo()
		{
			object dataOut;
			prisr.BuscarPathProgramaArreglo(new object[] { "NM001" }, "p", "A", "ana", out dataOut);
			Assert.Equal(new object[] { "A/ana/NM001?p" }, dataOut);
		}

		[Fact]
		public void GenerarRMT()
		{
			Assert.Equal(2, prisr.GenerarRMT(new object[] { "2026", "12" }));
		}

		[Fact]
		public void EjecutarSQL()
		{
			object dataOut;
			string error;
			Assert.Equal(0, prisr.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
			// The company is null because AsignaEmpresa was not called in this test's session.
			Assert.Equal(new object[] { "ana", null, "SELECT 1" }, dataOut);
			ProgramService.Next = () => OperationContext.Current.Channel.Abort();
			Assert.Throws<COMException>(() => prisr.EjecutarSQL(new object[] { "DELETE 1" }, out dataOut, out error));
			// Expects the aborted call to have reached the server exactly once, so it was not sent
			// a second time.
			Assert.Single(ProgramService.Calls, "EjecutarSQL({\"DELETE 1\"})");
		}

		[Fact]
		public void ApplyUpdatesThenGetRecordsAndProviderNames()
		{
			int count;
			object parameters = new object[] { 1 };
			// The server returns null here; KNmPrisr is expected to hand it back as DBNull.
			Assert.IsType<DBNull>(prisr.AS_ApplyUpdates("Empleados", new byte[] { 1, 2 }, 0, out count, ref owner));
			Assert.Equal(0, count);
			Assert.Equal("ana:c", owner);
			// GetRecords returns the packet stored for the same provider by ApplyUpdates, and
			// RecsOut echoes Count, 5.
			Assert.Equal(new byte[] { 1, 2 }, prisr.AS_GetRecords("Empleados", 5, out count, 0, "sel", ref parameters, ref owner));
			Assert.Equal(5, count);
			Assert.Contains("Empleados", ((string)prisr.AS_GetProviderNames()).Split(';'));
			ProgramService.Next = () => OperationContext.Current.Channel.Abort();
			Assert.Throws<COMException>(() => prisr.AS_ApplyUpdates("Pagos", new byte[] { 3 }, 0, out count, ref owner));
			Assert.Single(ProgramService.Calls, call => call.StartsWith("AS_ApplyUpdates(\"Pagos\""));
		}

		[Fact]
		public void GetParamsRowRequestDataRequestAndExecute()
		{
			object parameters = "x";
			// The returned text shows OwnerData before it is replaced: "c" here, then "ana:c"
			// after the call, and "ana:ana:c" after RowRequest.
			Assert.Equal("P: \"c\"", prisr.AS_GetParams("P", ref owner));
			Assert.Equal("P: \"fila\", 2", prisr.AS_RowRequest("P", "fila", 2, ref owner));
			Assert.Equal("P: {\"a\"}", prisr.AS_DataRequest("P", new object[] { "a" }));
			prisr.AS_Execute("P", "UPDATE", ref parameters, ref owner);
			// AS_Execute records the OwnerData it received, "ana:ana:c", and sends back
			// "ana:ana:ana:c".
			Assert.Equal("AS_Execute(\"P\", \"UPDATE\", \"x\", \"ana:ana:c\")", ProgramService.Calls.Last());
			Assert.Equal("ana:ana:ana:c", owner);
		}

		[Fact]
		public void CallAfterDisposeRaisesComException()
		{
			object dataOut;
			prisr.Dispose();
			Assert.Throws<COMException>(() => prisr.Generic(new object[] { "x" }, out dataOut));
		}

		[Fact]
		public void ServerFaultComesOutAsComExceptionWithItsText()
		{
			KNmPrisr other = new KNmPrisr();
			other.Set_Appserver("127.0.0.1", port);
			// This client never logs in, so the server refuses the call, and the test expects the
			// fault's text inside the COMException message.
			COMException ex = Assert.Throws<COMException>(() => other.GenerarRMT(new object[] { "x" }));
			Assert.Contains("llame primero a ProgramLogin", ex.Message);
		}

		[Fact]
		public void DBNullAndNullAreConverted()
		{
			object dataOut;
			object parameters = DBNull.Value;
			// DBNull.Value is expected to reach the server as a one-item array holding "", so the
			// count is 1 and that "" follows user and company.
			Assert.Equal(1, prisr.Generic(DBNull.Value, out dataOut));
			Assert.Equal("", ((object[])dataOut)[2]);
			Assert.Equal("P: {\"\"}", prisr.AS_DataRequest("P", DBNull.Value));
			int count;
			prisr.AS_GetRecords("P", 1, out count, 0, null, ref parameters, ref owner);
			// Expects the null CommandText to arrive as "" and the DBNull Params as {""}; owner is
			// still "c" because each test starts with a new instance.
			Assert.Equal("AS_GetRecords(\"P\", 1, 0, \"\", {\"\"}, \"c\")", ProgramService.Calls.Last());
			Assert.Equal("", parameters);
		}

		[Fact]
		public void ReconnectReplaysTheLogin()
		{
			int count;
			object parameters = "";
			object dataOut;
			string error;
			// After a restart the new host has no login; GetRecords still succeeds with user
			// "ana", EjecutarSQL is expected to fail once and then succeed, and DataRequest to
			// fail with the text checked below.
			RestartServer();
			prisr.AS_GetRecords("P", 1, out count, 0, "", ref parameters, ref owner);
			Assert.Equal("ana:c", owner);
			RestartServer();
			Assert.Throws<COMException>(() => prisr.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
			Assert.Equal(0, prisr.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
			Assert.Equal("ana", ((object[])dataOut)[0]);
			RestartServer();
			COMException ex = Assert.Throws<COMException>(() => prisr.AS_DataRequest("P", new object[] { "a" }));
			Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
		}
	}
}
