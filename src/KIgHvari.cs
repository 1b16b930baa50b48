/*
 * Exposes a COM class that forwards each call to a WCF service channel and converts failures into
 * COMException for the COM caller. The channel is null until Set_Appserver runs, which stores host
 * and port and builds the channel; ProgramLogin then stores its input in g_data_in. When a call to
 * some of the methods fails with a communication error (and, in some of them, a timeout),
 * InicializaServer rebuilds the channel from the stored address, replays the login with the stored
 * input and retries the call once. The other methods report the failure without retrying. Dispose
 * closes or aborts the channel.
 */
namespace KIgHvariBD
{
    using System;
    using System.ServiceModel;
    using System.Runtime.InteropServices;
    using ValreviaDiscovery;

    /// <summary>
    /// AutoDual exposes the class's public methods directly to COM clients under this ProgId, as
    /// well as through its interfaces.
    /// </summary>
    [ComVisible(true), Guid("7C4C80E3-9CEE-49C7-A855-9B48DF6C854C"), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KIgHvariBD.KIgHvari")]
    public class KIgHvari : IKIgHvari, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy for the remote service, replaced on every Set_Appserver call and null until the
        /// first one.
        /// </summary>
        ServiceReference.IKIgHvariWCF channel;
        /// <summary>
        /// Input of the latest ProgramLogin call, replayed by InicializaServer whenever a call
        /// reconnects.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// Receive the replayed login's output and error; g_txtError becomes the message of the
        /// COMException thrown when that login returns nonzero.
        /// </summary>
        Object g_data_out;
        String g_txtError;
        /// <summary>
        /// Address from the last Set_Appserver call, reused so that a reconnect targets the same
        /// server.
        /// </summary>
        String g_host;
        String g_port;

        /// <summary>
        /// Creates no channel, so Set_Appserver has to be called before any remote call.
        /// </summary>
        public KIgHvari()
        {
        }

        /// <summary>
        /// Builds a new channel and logs in again before a retry. A nonzero login result throws,
        /// and ProgramLogin itself throws on faults and connection errors, so a retry only runs on
        /// a channel that has just logged in successfully.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(this.g_host, this.g_port);
            if (ProgramLogin(g_data_in,out g_data_out, out g_txtError) != 0)
                throw new COMException(g_txtError);
        }

        /// <summary>
        /// Called both by COM clients and by InicializaServer, which passes the stored values back
        /// in. Each call therefore discards the previous channel.
        /// </summary>
        public void Set_Appserver(String host, String port)
        {
            g_host = host; g_port = port;
            // Only the channel is kept. The earlier channel, which may be faulted, is aborted first.
            if (channel != null)
                ((IClientChannel)channel).Abort();
            channel = new ServiceWrapper<ServiceReference.IKIgHvariWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// A null result from the service is returned as DBNull.Value on every path, so COM callers
        /// receive DBNull rather than null.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            // Start time, compared in the timeout handler with the channel's OperationTimeout.
            // With a 60 second timeout, a timeout after 20 seconds counts as a dropped connection
            // and is resent; one after 60 seconds or more becomes a COMException with the
            // inactivity message.
            DateTime sent = DateTime.UtcNow;

            try
            {
                result = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                // This handler has to stay above the CommunicationException one, because
                // FaultException derives from it. A fault reported by the server is passed on with
                // its message alone and never triggers a reconnect.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries exactly once. If the retry fails, the exception is not
                // wrapped and reaches COM as it is. The changes may already have been applied on
                // the first attempt if the connection dropped after they reached the server.
                InicializaServer();
                result = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (TimeoutException e)
            {
                // Once the call's time has run out, the changes reached the server and may have
                // been applied, so they are not sent again. An earlier timeout is a dropped
                // connection, which is retried.
                if (DateTime.UtcNow - sent >= ((IContextChannel)channel).OperationTimeout)
                    throw new COMException(e.GetType().FullName + InactivityMessage);
                InicializaServer();
                result = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (Exception e)
            {
                // Any other error, including the one raised when no channel was set, is reported
                // with the exception's type name directly followed by its message, with no
                // separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {            
            object rst;
            Object[] vParametros;
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            // Any value that is not an object array, including the empty string a DBNull became,
            // is wrapped as the only element of a new array, because the service takes object[].
            // For example, Params 5 is sent as {5}.
            if (!(Params is Object[]) || Params is DBNull)
            {
                vParametros = new Object[1];
                vParametros[0] = Params;
            }
            else
            {
                vParametros = (Object[])Params;
            }

            try
            {
                // Params is reset to an empty string after every successful call, so parameters
                // the service sends back through vParametros do not reach the caller.
                rst = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParametros, ref OwnerData);
                Params = "";
                return rst;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                rst = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParametros, ref OwnerData);
                Params = "";
                return rst;
            }
            catch (TimeoutException)
            {
                // Unlike in AS_ApplyUpdates, every timeout here is retried once after
                // reconnecting, however long the first call took.
                InicializaServer();
                rst = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParametros, ref OwnerData);
                Params = "";
                return rst;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }            
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] vArray;

            // Data must be DBNull or an object array. DBNull is sent as {""}. Any other type fails
            // this cast outside the try block, so the InvalidCastException reaches COM without
            // being wrapped.
            if (!(Data is DBNull))
                vArray = (Object[])Data;
            else
            {
                vArray = new Object[1];
                vArray[0] = "";
            }

            try
            {
                return channel.AS_DataRequest(ProviderName, vArray);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_DataRequest(ProviderName, vArray);
            }
            catch (TimeoutException e)
            {
                // Timeouts are not retried here. They are reported with the fixed inactivity
                // message instead of the exception's own text.
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }            
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return channel.AS_GetProviderNames();                
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once, as the other read calls do. An exception from the
                // reconnect or the retry is not caught by the sibling handlers.
                InicializaServer();
                return channel.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }                        
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect and retry as AS_GetProviderNames.
                InicializaServer();
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }            
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return  channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }            
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Nothing here is retried. A connection failure becomes a COMException carrying
                // its own message, so the command is sent at most once.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }            
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, even when the login then fails, so
                // InicializaServer replays whatever the latest attempt used.
                g_data_in = p_data_in;
                Object[] vDataOUT;

                // p_data_in must be an object array or null. The cast is inside the try, so any
                // other type becomes a COMException with the cast error's message.
                int r_return = channel.ProgramLogin((Object[])p_data_in, out vDataOUT, out p_txtError);
                p_data_out = vDataOUT;
                return r_return;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                if (((IClientChannel)channel).State != CommunicationState.Opened)
                {                    
                    throw new COMException(e.Message);
                }
                else
                {
                    throw new COMException(e.Message);
                }
            }
            catch (TimeoutException e)
            {
                // A timeout is reported as a failed login (-1), with the message in p_txtError and
                // the number 0 as the output, so InicializaServer throws it.
                p_data_out = 0;
                p_txtError = e.Message;
                return -1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] vDataIN;
            // Only DBNull is replaced, by a one-element array holding an empty string. Any other
            // type that is not an array fails this cast outside the try, so the
            // InvalidCastException is not wrapped.
            if (!(pDataIN is DBNull))
                vDataIN = (Object[])pDataIN;
            else
            {
                vDataIN = new Object[1];
                vDataIN[0] = "";
            }


            try
            {
                Object[] vDataOUT;
                int r_Return = channel.Generic(vDataIN, out vDataOUT);
                pDataOUT = vDataOUT;
                return r_Return;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Connection failures and timeouts both get the inactivity message and are never
                // retried, so the caller must sign in again.
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName +  e.Message);
            }            
        }

        public DateTime BuscarFechaServidor()
        {

            try
            {
                return channel.BuscarFechaServidor();                
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Messages from here on put two spaces between the type name and the text, unlike
                // the AS_ methods.
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }            
        }

        public void ActualizarSalidas(string pStCodProg)
        {            
            try
            {
                channel.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                Object[] vDataOUT;

                // pArrPrograma must be an object array or null. Because the cast is inside the
                // try, a wrong type becomes a COMException.
                channel.BuscarPathProgramaArreglo((Object[])pArrPrograma,pStParams,pStTipUsua,pStCodUsua,out vDataOUT);

                pDataOUT = vDataOUT;                
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The service's int result is returned unchanged. A pDataIN that is not an object
                // array is reported as a COMException.
                return channel.GenerarRMT((Object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {                
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }            
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // As in GenerarRMT, the cast happens inside the try, and nothing is retried.
                channel.AsignaEmpresa((Object[])pDataIN);
                
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {                
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once after a connection failure, so the same SQL can run twice if
        /// the connection dropped after the first attempt reached the server. A timeout after the
        /// call's full time is not retried. The input must be an object array; an invalid cast is
        /// reported as a COMException.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Same timing test as in AS_ApplyUpdates: a timeout that arrives before
            // OperationTimeout has elapsed is treated as a dropped connection, and the SQL is sent
            // again.
            DateTime sent = DateTime.UtcNow;
            try
            {
                Object[] vArrayStrOut;

                int r_return= channel.EjecutarSQL((Object[])pDataIN,out vArrayStrOut, out pStError);
                pDataOUT = vArrayStrOut;

                return r_return;                
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object[] vArrayStrOut;

                // An exception from the reconnect or from this retry is not caught by the other
                // handlers. A failed replayed login therefore arrives as InicializaServer's
                // COMException.
                int r_return = channel.EjecutarSQL((Object[])pDataIN, out vArrayStrOut, out pStError);
                pDataOUT = vArrayStrOut;

                return r_return;
            }
            catch (TimeoutException e)
            {
                if (DateTime.UtcNow - sent >= ((IContextChannel)channel).OperationTimeout)
                    throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
                InicializaServer();
                Object[] vArrayStrOut;

                int r_return = channel.EjecutarSQL((Object[])pDataIN, out vArrayStrOut, out pStError);
                pDataOUT = vArrayStrOut;

                return r_return;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Fixed Spanish text telling the user to sign in again. It replaces the exception's own
        /// message for timeouts and, in several methods, for connection failures.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region IDisposable Support
        /// <summary>
        /// A faulted WCF channel cannot be closed cleanly and must be aborted, as must one that
        /// faults or times out during the close.
        /// </summary>
        public void Dispose()
        {            
            // Does nothing when Set_Appserver never ran.
            if (channel != null)
            {
                if (((IClientChannel)channel).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)channel).Abort();
                }
                else
                {
                    try
                    {
                        ((IClientChannel)channel).Close();
                    }
                    catch (CommunicationException)
                    {
                        ((IClientChannel)channel).Abort();
                    }
                    catch (TimeoutException)
                    {
                        ((IClientChannel)channel).Abort();
                    }
                }
            }
        }
        #endregion        
    }
}
