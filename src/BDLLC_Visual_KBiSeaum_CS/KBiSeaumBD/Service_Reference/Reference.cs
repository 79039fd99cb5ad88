namespace KBiSeaumBD.ServiceReference {
    using System;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKBiSeaumWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKBiSeaumWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBiSeaumWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/AS_GetRecords", ReplyAction="http://kactus/IKBiSeaumWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/AS_DataRequest", ReplyAction="http://kactus/IKBiSeaumWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBiSeaumWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/AS_GetParams", ReplyAction="http://kactus/IKBiSeaumWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/AS_RowRequest", ReplyAction="http://kactus/IKBiSeaumWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/AS_Execute", ReplyAction="http://kactus/IKBiSeaumWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/ProgramLogin", ReplyAction="http://kactus/IKBiSeaumWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/Generic", ReplyAction="http://kactus/IKBiSeaumWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBiSeaumWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/ActualizarSalidas", ReplyAction="http://kactus/IKBiSeaumWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKBiSeaumWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/GenerarRMT", ReplyAction="http://kactus/IKBiSeaumWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBiSeaumWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiSeaumWCF/EjecutarSQL", ReplyAction="http://kactus/IKBiSeaumWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
