// Does what a COM caller of KIgHvariBD.KIgHvari does: connect, log in, call each member once, close.
// Start: mono Client.exe HOST PORT USER PASSWORD
namespace Client
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using KIgHvariBD;

    static class Client
    {
        /// <summary>
        /// Byte arrays are decoded as UTF-8 so the AS_GetRecords packet prints as text. Strings are
        /// quoted, and arrays are shown recursively in braces, so new object[] { 1, "a" } prints as
        /// {1, "a"}. null and DBNull are printed by name.
        /// </summary>
        static string Show(object value)
        {
            if (value is byte[])
                return Encoding.UTF8.GetString((byte[])value);
            if (value is string)
                return "\"" + value + "\"";
            if (value is Array)
                return "{" + string.Join(", ", ((Array)value).Cast<object>().Select(Show)) + "}";
            return value == null ? "null" : value is DBNull ? "DBNull" : value.ToString();
        }

        /// <summary>
        /// A string result is printed unquoted, so lambdas that build their own text are not
        /// wrapped in quotes. Only COMException is caught; any other exception, such as one from
        /// missing args, ends the run.
        /// </summary>
        static void Call(string member, Func<object> call)
        {
            try
            {
                object result = call();
                Console.WriteLine(member + ": " + (result as string ?? Show(result)));
            }
            catch (COMException e)
            {
                Console.WriteLine(member + ": COMException: " + e.Message);
            }
        }

        static void Main(string[] args)
        {
            KIgHvari server = new KIgHvari();
            // owner and parameters are passed by ref to several members, so whatever one member
            // writes back is what the next call sends. output and error are shared out targets.
            object output = null, owner = "owner", parameters = 5;
            string error = null;
            int count = 0;
            Call("Set_Appserver", () => { server.Set_Appserver(args[0], args[1]); return args[0] + ":" + args[1]; });
            Call("ProgramLogin", () => server.ProgramLogin(new object[] { args[2], args[3] }, out output, out error) + " " + Show(output) + " " + error);
            object names = null;
            // names is assigned inside the lambda so the next line can read it. If the call
            // failed, names stays null and provider becomes "".
            Call("AS_GetProviderNames", () => names = server.AS_GetProviderNames());
            string provider = names is object[] ? (string)((object[])names)[0] : "";
            Call("AS_GetParams", () => server.AS_GetParams(provider, ref owner));
            // parameters is printed after the call so that the value written back through ref
            // shows up, not the 5 that was sent.
            Call("AS_GetRecords", () => Show(server.AS_GetRecords(provider, -1, out count, 0, null, ref parameters, ref owner)) + " RecsOut " + count + " Params " + Show(parameters));
            Call("AS_RowRequest", () => server.AS_RowRequest(provider, "row", 1, ref owner));
            // DBNull.Value exercises the empty-data case, which the tests expect to come back as
            // {""}.
            Call("AS_DataRequest", () => server.AS_DataRequest(provider, DBNull.Value));
            Call("AS_ApplyUpdates", () => Show(server.AS_ApplyUpdates(provider, new byte[] { 1, 2, 3 }, 0, out count, ref owner)) + " ErrorCount " + count);
            Call("AS_Execute", () => { server.AS_Execute(provider, "command", ref parameters, ref owner); return "done"; });
            Call("Generic", () => server.Generic(new object[] { "a", 1 }, out output) + " " + Show(output));
            Call("BuscarFechaServidor", () => server.BuscarFechaServidor());
            // The login user from args[2] is passed as pStCodUsua.
            Call("BuscarPathProgramaArreglo", () => { server.BuscarPathProgramaArreglo(new object[] { "P01" }, "params", "A", args[2], out output); return output; });
            Call("ActualizarSalidas", () => { server.ActualizarSalidas("P01"); return "done"; });
            Call("GenerarRMT", () => server.GenerarRMT(new object[] { "T1", "T2" }));
            Call("AsignaEmpresa", () => { server.AsignaEmpresa(new object[] { "E01" }); return "done"; });
            Call("EjecutarSQL", () => server.EjecutarSQL(new object[] { "SELECT 1" }, out output, out error) + " " + Show(output) + " " + error);
            // The pause lets the server be restarted, so the following EjecutarSQL shows whether
            // KIgHvari reconnects and logs in again.
            Console.WriteLine("Restart the stand-in now to see the reconnect, then press Enter");
            Console.ReadLine();
            Call("EjecutarSQL after a restart", () => server.EjecutarSQL(new object[] { "SELECT 2" }, out output, out error) + " " + Show(output) + " " + error);
            Call("AS_GetParams of an unknown provider", () => server.AS_GetParams("nothing", ref owner));
            Call("Dispose", () => { server.Dispose(); return "closed"; });
            // After Dispose, every call is expected to fail with a COMException, which Call
            // prints.
            Call("BuscarFechaServidor after Dispose", () => server.BuscarFechaServidor());
        }
    }
}
