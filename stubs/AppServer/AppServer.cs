// Stand-in for the application server behind IKIgHvariWCF, which is not in this repository. It
// hosts the library's own contract, answers every call from what arrived and writes one line per
// call to standard output. Start: mono AppServer.exe PORT PROVIDER...
namespace AppServer
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;
    using KIgHvariBD.ServiceReference;
    using ValreviaDiscovery;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKIgHvariWCF
    {
        static string[] providers = new string[0];
        bool loggedIn;

        static void Main(string[] args)
        {
            Start(args[0], args.Skip(1).ToArray());
            Console.WriteLine("AppServer listening on net.tcp://localhost:" + args[0] + "/IKIgHvariWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(string port, string[] providerNames)
        {
            providers = providerNames;
            ServiceHost host = new ServiceHost(typeof(AppServer));
            ObjectArrayKnownType.Apply(host.AddServiceEndpoint(typeof(IKIgHvariWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKIgHvariWCF").Contract);
            host.Open();
            return host;
        }

        static string Show(object value)
        {
            if (value is string)
                return "\"" + value + "\"";
            if (value is Array)
                return "{" + string.Join(", ", ((Array)value).Cast<object>().Select(Show)) + "}";
            return value == null ? "null" : value.ToString();
        }

        void Arrived(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
            if (!loggedIn)
                throw new FaultException("Not logged in: call ProgramLogin first");
        }

        void ArrivedAt(string provider, string operation, params object[] args)
        {
            Arrived(operation, new object[] { provider }.Concat(args).ToArray());
            if (!providers.Contains(provider))
                throw new FaultException("Unknown provider: " + provider);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + Show(pDataIN) + ")");
            string user = pDataIN == null || pDataIN.Length == 0 ? null : pDataIN[0] as string;
            loggedIn = !string.IsNullOrEmpty(user);
            pDataOUT = loggedIn ? new object[] { user } : new object[0];
            pStError = loggedIn ? "" : "No user given";
            return loggedIn ? 0 : 1;
        }

        public object AS_GetProviderNames()
        {
            Arrived("AS_GetProviderNames");
            return providers.Cast<object>().ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ArrivedAt(ProviderName, "AS_GetRecords", Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return Encoding.UTF8.GetBytes(ProviderName + "|" + CommandText + "|" + Show(Params));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ArrivedAt(ProviderName, "AS_GetParams", OwnerData);
            return new object[] { ProviderName, OwnerData };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ArrivedAt(ProviderName, "AS_RowRequest", Row, RequestType, OwnerData);
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ArrivedAt(ProviderName, "AS_DataRequest", (object)Data);
            return Data;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ArrivedAt(ProviderName, "AS_ApplyUpdates", "delta length " + (Delta is Array ? ((Array)Delta).Length : 0), MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ArrivedAt(ProviderName, "AS_Execute", CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Arrived("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Arrived("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Arrived("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Arrived("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Arrived("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Arrived("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Arrived("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
