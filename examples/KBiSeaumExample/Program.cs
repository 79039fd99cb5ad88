/*
 * Drives the KBiSeaum wrapper from the command line, with args holding host, port, user, password
 * and company in that order. A failed login ends the run early. Otherwise each remaining operation
 * is called once with fixed sample values. The locals data, owner, parameters and count are reused
 * to receive out and ref results, so each printed value is what the latest call left there.
 */
using System;
using System.Collections;
using System.Linq;
using KBiSeaumBD;

namespace KBiSeaumExample
{
    // Does the Delphi client's part: connect, log in, each call once, then Dispose.
    public class Program
    {
        /// <summary>
        /// Strings are left out because they are enumerables of chars. An array such as { "dsp",
        /// "SELECT", { "p1", 2 } } prints as [dsp, SELECT, [p1, 2]].
        /// </summary>
        private static string Show(object value)
        {
            return value is IEnumerable list && !(value is string)
                ? "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]"
                : Convert.ToString(value);
        }

        public static void Main(string[] args)
        {
            KBiSeaum server = new KBiSeaum();
            server.Set_Appserver(args[0], args[1]);
            object data, owner = "owner", parameters = new object[] { "p1", 2 };
            string error;
            int code = server.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
            Console.WriteLine("ProgramLogin: " + code + " " + Show(data) + " '" + error + "'");
            // The tests expect an unreachable server to give code 0 with the connection failure in
            // error, so the code alone would not stop the run here.
            if (code != 0 || error != "") return;
            server.AsignaEmpresa(new object[] { args[4] });
            Console.WriteLine("AsignaEmpresa: " + args[4]);
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            Console.WriteLine("Generic: " + server.Generic(new object[] { "NOMINA", 1 }, out data) + " " + Show(data));
            server.ActualizarSalidas("PRG01");
            Console.WriteLine("ActualizarSalidas: PRG01");
            server.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "params", "A", args[2], out data);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Show(data));
            Console.WriteLine("GenerarRMT: " + server.GenerarRMT(new object[] { "2026", "12" }));
            code = server.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error);
            Console.WriteLine("EjecutarSQL: " + code + " " + Show(data) + " '" + error + "'");
            int count;
            object records = server.AS_GetRecords("dspEmpleados", -1, out count, 0, "SELECT * FROM EMPLEADOS", ref parameters, ref owner);
            Console.WriteLine("AS_GetRecords: " + Show(records) + " RecsOut=" + count + " Params='" + parameters + "'");
            object result = server.AS_ApplyUpdates("dspEmpleados", "delta", 0, out count, ref owner);
            // DBNull is tested first because DBNull.Value converts to an empty string, so Show
            // alone would print nothing.
            Console.WriteLine("AS_ApplyUpdates: " + (result is DBNull ? "DBNull" : Show(result)) + " ErrorCount=" + count + " OwnerData=" + owner);
            Console.WriteLine("AS_GetParams: " + Show(server.AS_GetParams("dspCargos", ref owner)));
            Console.WriteLine("AS_RowRequest: " + Show(server.AS_RowRequest("dspCargos", "row1", 1, ref owner)));
            Console.WriteLine("AS_DataRequest: " + Show(server.AS_DataRequest("dspCargos", new object[] { "d1", "d2" })));
            parameters = "";
            server.AS_Execute("dspCargos", "UPDATE CARGOS", ref parameters, ref owner);
            Console.WriteLine("AS_Execute: Params=" + parameters);
            Console.WriteLine("AS_GetProviderNames: " + Show(server.AS_GetProviderNames()));
            server.Dispose();
            Console.WriteLine("Dispose");
        }
    }
}
