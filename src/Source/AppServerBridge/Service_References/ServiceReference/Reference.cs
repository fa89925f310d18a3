[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPazysWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
public interface IAppServerService {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPazysWCF/AS_ApplyUpdatesResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPazysWCF/AS_GetRecordsResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPazysWCF/AS_DataRequestResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_DataRequest(string ProviderName, object[] Data);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPazysWCF/AS_GetProviderNamesResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_GetProviderNames();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPazysWCF/AS_GetParamsResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_GetParams(string ProviderName, ref object OwnerData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPazysWCF/AS_RowRequestResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/AS_Execute", ReplyAction="http://kactus/IKNmPazysWCF/AS_ExecuteResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPazysWCF/ProgramLoginResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/Generic", ReplyAction="http://kactus/IKNmPazysWCF/GenericResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    int Generic(object[] pDataIN, out object[] pDataOUT);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPazysWCF/BuscarFechaServidorResponse")]
    System.DateTime BuscarFechaServidor();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPazysWCF/ActualizarSalidasResponse")]
    void ActualizarSalidas(string pStCodProg);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPazysWCF/BuscarPathProgramaArregloResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPazysWCF/GenerarRMTResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    int GenerarRMT(object[] pDataIN);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPazysWCF/AsignaEmpresaResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    void AsignaEmpresa(object[] pDataIN);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPazysWCF/EjecutarSQLResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPazysWCF/EnviaCorreo", ReplyAction="http://kactus/IKNmPazysWCF/EnviaCorreoResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    int EnviaCorreo(object[] pDataIn, out object[] pDataOut, out string pStError);
}
