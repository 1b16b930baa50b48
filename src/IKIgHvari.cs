/*
 * Declares the COM-visible contract that COM clients use to set the server address, log in and
 * call the remote operations; KIgHvari implements it by forwarding each call over WCF.
 */
namespace KIgHvariBD
{
    using System;
    using System.Runtime.InteropServices;


    [ComVisible(true), Guid("3A5740A1-C9D5-4A2C-9FBA-EE9BCAC0DF9C")]
    public interface IKIgHvari
    {
        void Set_Appserver(String host,String port);
        /// <summary>
        /// The int result is a status: KIgHvari's reconnect path treats any value other than 0 as a
        /// failed login and throws p_txtError.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);        
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg );
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
