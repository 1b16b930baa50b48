namespace KIgHvariBD.ServiceReference
{
    using System;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://valrevia", ConfigurationName="ServiceReference.IKIgHvariWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKIgHvariWCF
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/AS_ApplyUpdates", ReplyAction="http://valrevia/IKIgHvariWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/AS_GetRecords", ReplyAction="http://valrevia/IKIgHvariWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/AS_DataRequest", ReplyAction="http://valrevia/IKIgHvariWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/AS_GetProviderNames", ReplyAction="http://valrevia/IKIgHvariWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/AS_GetParams", ReplyAction="http://valrevia/IKIgHvariWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/AS_RowRequest", ReplyAction="http://valrevia/IKIgHvariWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/AS_Execute", ReplyAction="http://valrevia/IKIgHvariWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/ProgramLogin", ReplyAction="http://valrevia/IKIgHvariWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/Generic", ReplyAction="http://valrevia/IKIgHvariWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/BuscarFechaServidor", ReplyAction="http://valrevia/IKIgHvariWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/ActualizarSalidas", ReplyAction="http://valrevia/IKIgHvariWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/BuscarPathProgramaArreglo", ReplyAction="http://valrevia/IKIgHvariWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/GenerarRMT", ReplyAction="http://valrevia/IKIgHvariWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/AsignaEmpresa", ReplyAction="http://valrevia/IKIgHvariWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKIgHvariWCF/EjecutarSQL", ReplyAction="http://valrevia/IKIgHvariWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
