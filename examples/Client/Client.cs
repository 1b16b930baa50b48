// Does what a COM caller of KIgHvariBD.KIgHvari does: connect, log in, call each job once, close.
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

        static void Job(string job, Func<object> call)
        {
            try
            {
                object result = call();
                Console.WriteLine(job + ": " + (result as string ?? Show(result)));
            }
            catch (COMException e)
            {
                Console.WriteLine(job + ": COMException: " + e.Message);
            }
        }

        static void Main(string[] args)
        {
            KIgHvari server = new KIgHvari();
            object output = null, owner = "owner", parameters = 5;
            string error = null;
            int count = 0;
            Job("J1 Set_Appserver", () => { server.Set_Appserver(args[0], args[1]); return args[0] + ":" + args[1]; });
            Job("J2 ProgramLogin", () => server.ProgramLogin(new object[] { args[2], args[3] }, out output, out error) + " " + Show(output) + " " + error);
            object names = null;
            Job("J3 AS_GetProviderNames", () => names = server.AS_GetProviderNames());
            string provider = names is object[] ? (string)((object[])names)[0] : "";
            Job("J3 AS_GetParams", () => server.AS_GetParams(provider, ref owner));
            Job("J3 AS_GetRecords", () => Show(server.AS_GetRecords(provider, -1, out count, 0, null, ref parameters, ref owner)) + " RecsOut " + count + " Params " + Show(parameters));
            Job("J3 AS_RowRequest", () => server.AS_RowRequest(provider, "row", 1, ref owner));
            Job("J3 AS_DataRequest", () => server.AS_DataRequest(provider, DBNull.Value));
            Job("J4 AS_ApplyUpdates", () => Show(server.AS_ApplyUpdates(provider, new byte[] { 1, 2, 3 }, 0, out count, ref owner)) + " ErrorCount " + count);
            Job("J4 AS_Execute", () => { server.AS_Execute(provider, "command", ref parameters, ref owner); return "done"; });
            Job("J5 Generic", () => server.Generic(new object[] { "a", 1 }, out output) + " " + Show(output));
            Job("J6 BuscarFechaServidor", () => server.BuscarFechaServidor());
            Job("J7 BuscarPathProgramaArreglo", () => { server.BuscarPathProgramaArreglo(new object[] { "P01" }, "params", "A", args[2], out output); return output; });
            Job("J8 ActualizarSalidas", () => { server.ActualizarSalidas("P01"); return "done"; });
            Job("J9 GenerarRMT", () => server.GenerarRMT(new object[] { "T1", "T2" }));
            Job("J10 AsignaEmpresa", () => { server.AsignaEmpresa(new object[] { "E01" }); return "done"; });
            Job("J11 EjecutarSQL", () => server.EjecutarSQL(new object[] { "SELECT 1" }, out output, out error) + " " + Show(output) + " " + error);
            Console.WriteLine("J12: restart the stand-in now to see the reconnect, then press Enter");
            Console.ReadLine();
            Job("J12 EjecutarSQL after a restart", () => server.EjecutarSQL(new object[] { "SELECT 2" }, out output, out error) + " " + Show(output) + " " + error);
            Job("J13 AS_GetParams of an unknown provider", () => server.AS_GetParams("nothing", ref owner));
            Job("J14 Dispose", () => { server.Dispose(); return "closed"; });
            Job("J14 BuscarFechaServidor after Dispose", () => server.BuscarFechaServidor());
        }
    }
}
