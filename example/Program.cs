// Does the COM client's part: Example.exe HOST PORT USER PASSWORD logs in, then calls every other
// member of KNmPrisr once and prints what it hands back.
using System;
using KNmPrisrBD;

namespace Example
{
	public static class Program
	{
		/// <summary>
		/// Prints object arrays one item per line with its index, byte arrays as hex pairs through
		/// BitConverter (bytes 1, 2, 3 print as "01-02-03"), DBNull by name because its ToString
		/// gives an empty string, and any other value through string concatenation.
		/// </summary>
		private static void Print(string name, object value)
		{
			if (value is object[])
			{
				object[] items = (object[])value;
				Console.WriteLine(name + ": " + items.Length + " items");
				for (int i = 0; i < items.Length; i++)
				{
					Console.WriteLine("  [" + i + "] " + items[i]);
				}
			}
			else
			{
				Console.WriteLine(name + ": " + (value is byte[] ? BitConverter.ToString((byte[])value) : value is DBNull ? "DBNull" : value));
			}
		}

		public static int Main(string[] args)
		{
			using (KNmPrisr prisr = new KNmPrisr())
			{
				object dataOut;
				string error;
				prisr.Set_Appserver(args[0], args[1]);
				// A result of 1 means the login failed: the error text is printed and the program
				// exits with code 1 before any other member is called.
				if (prisr.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
				{
					Console.WriteLine(error);
					return 1;
				}
				Print("ProgramLogin", dataOut);

				prisr.AsignaEmpresa(new object[] { "EMP01" });
				Print("Generic", prisr.Generic(new object[] { "consulta", 7 }, out dataOut));
				Print("Generic pDataOUT", dataOut);
				// Passes DBNull.Value where the previous call passed an array, to show what comes
				// back for it.
				Print("Generic of DBNull", prisr.Generic(DBNull.Value, out dataOut));
				Print("Generic of DBNull pDataOUT", dataOut);
				Print("BuscarFechaServidor", prisr.BuscarFechaServidor());
				prisr.ActualizarSalidas("NM001");
				// args[2], the login user, is passed as pStCodUsua.
				prisr.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "modo=1", "A", args[2], out dataOut);
				Print("BuscarPathProgramaArreglo", dataOut);
				Print("GenerarRMT", prisr.GenerarRMT(new object[] { "2026", "12" }));
				Print("EjecutarSQL", prisr.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
				Print("EjecutarSQL pDataOUT", dataOut);

				int count;
				// owner and parameters are passed by ref to each AS_ call below, so every call
				// receives whatever the previous one handed back in them.
				object owner = "cliente";
				object parameters = DBNull.Value;
				Print("AS_ApplyUpdates", prisr.AS_ApplyUpdates("Empleados", new byte[] { 1, 2, 3 }, 0, out count, ref owner));
				Print("AS_ApplyUpdates ErrorCount", count);
				Print("AS_ApplyUpdates OwnerData", owner);
				// CommandText is null here, and parameters still holds the DBNull.Value set above.
				Print("AS_GetRecords", prisr.AS_GetRecords("Empleados", 10, out count, 0, null, ref parameters, ref owner));
				Print("AS_GetRecords RecsOut", count);
				Print("AS_GetRecords Params", parameters);
				Print("AS_GetProviderNames", prisr.AS_GetProviderNames());
				Print("AS_GetParams", prisr.AS_GetParams("Empleados", ref owner));
				Print("AS_RowRequest", prisr.AS_RowRequest("Empleados", "fila", 1, ref owner));
				Print("AS_DataRequest", prisr.AS_DataRequest("Empleados", DBNull.Value));
				prisr.AS_Execute("Empleados", "UPDATE", ref parameters, ref owner);
				Print("AS_Execute OwnerData", owner);
			}
			// Reached only after the using block has disposed prisr, so a successful run exits
			// with 0.
			return 0;
		}
	}
}
