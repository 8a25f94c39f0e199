/*
 * Declares the WCF service contract that the COM wrapper calls through its channel. It has one
 * operation for each Midas application-server call and each extra operation, with matching names
 * and parameters, except that variant arrays are typed object[]. The contract requires a session,
 * so each channel is one session and a reconnect starts a new one, after which the wrapper logs in
 * again. Each operation's Action and ReplyAction must equal the ones the service uses, or the
 * message is not dispatched.
 */
namespace KFdReginBD.ServiceReference {
    
    
    /// <summary>
    /// Marked as generated from service metadata. ConfigurationName is the name a client endpoint
    /// configuration entry would use for this contract.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKFdReginWCF", SessionMode=global::System.ServiceModel.SessionMode.Required)]
    public interface IKFdReginWCF {
        
        /// <summary>
        /// ServiceKnownType(object[]) lets parameters and results typed object carry arrays of
        /// objects, as Delta and OwnerData may. The serializer accepts only declared types inside
        /// an object-typed value.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKFdReginWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is object[] here, while the COM side passes a single object, so the wrapper wraps
        /// non-array values before calling.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/AS_GetRecords", ReplyAction="http://kactus/IKFdReginWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/AS_DataRequest", ReplyAction="http://kactus/IKFdReginWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKFdReginWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/AS_GetParams", ReplyAction="http://kactus/IKFdReginWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/AS_RowRequest", ReplyAction="http://kactus/IKFdReginWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/AS_Execute", ReplyAction="http://kactus/IKFdReginWCF/AS_ExecuteResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// Returns an int together with an output array and error text. The wrapper treats a result
        /// of 1 as failure when it logs in again after a reconnect.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/ProgramLogin", ReplyAction="http://kactus/IKFdReginWCF/ProgramLoginResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        /// <summary>
        /// Passes an arbitrary object array in both directions; the contract fixes only the array
        /// type, not its contents.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/Generic", ReplyAction="http://kactus/IKFdReginWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// The server's date travels as a DateTime and is returned to COM unchanged.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKFdReginWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/ActualizarSalidas", ReplyAction="http://kactus/IKFdReginWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        /// <summary>
        /// Returns nothing directly; the result comes back in the pDataOUT array.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKFdReginWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/GenerarRMT", ReplyAction="http://kactus/IKFdReginWCF/GenerarRMTResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/AsignaEmpresa", ReplyAction="http://kactus/IKFdReginWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// Returns an int plus an output array and an error string. Because a session is required,
        /// it runs on the same session as the preceding login on that channel.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdReginWCF/EjecutarSQL", ReplyAction="http://kactus/IKFdReginWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
