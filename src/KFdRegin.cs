/*
 * Exposes a WCF service to COM callers as a Midas application server plus a set of extra
 * operations, converting COM variants into the object arrays the contract expects. Every call goes
 * through the channel in com, which Set_Appserver creates from a server and port, so Set_Appserver
 * must come first and ProgramLogin should follow, because its input is kept for later reconnects.
 * Service faults, transport failures and timeouts become COMException. Several methods instead
 * react to a CommunicationException by rebuilding the channel and logging in again through
 * InicializaServer, using the stored g_server, g_port and g_data_in, and then retry the call once.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.InteropServices;

namespace KFdReginBD
{
    [Guid("E7E48FB0-B0E6-45C7-9B52-FBBC4E68582A")]
    [ProgId("KFdReginBD.KFdRegin")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KFdRegin : IKFdRegin, Midas.IAppServer, IDisposable
    {
        
        /// <summary>
        /// Session channel to the server. It is replaced on each reconnect, and the old instance is
        /// aborted.
        /// </summary>
        private ServiceReference.IKFdReginWCF com;
        /// <summary>
        /// Text placed after the exception type name when a call times out, and in the methods that
        /// do not retry, also when the transport fails; it replaces the underlying exception
        /// message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";                
        /// <summary>
        /// Login input from the last ProgramLogin call, which InicializaServer sends again after a
        /// reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// These receive the output and error text of the replayed login; only g_Txterror is read,
        /// as the message of the exception raised when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, which InicializaServer reuses to
        /// rebuild the channel.
        /// </summary>
        string g_server;
        string g_port;

        /// <summary>
        /// Leaves com null, so a forwarding call made before Set_Appserver fails with a
        /// NullReferenceException, which the general handlers wrap in a COMException.
        /// </summary>
        public KFdRegin()
        {            
        }

        #region Midas.IAppServer Members

        /// <summary>
        /// Rebuilds the channel from the stored server and port, aborting the current one, then
        /// logs in again with the stored login input. Only a login result of 1 raises an exception,
        /// carrying the error text the server returned. Any other result, including the 0 that
        /// ProgramLogin returns on its own transport failure or timeout, lets the caller go on to
        /// its retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_port);
            if(ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        
        /// <summary>
        /// On a transport fault, this reconnects, logs in again and retries once. A failure during
        /// the retry is not caught and reaches the COM caller unwrapped. A timeout is reported with
        /// the inactivity message.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {          
            try
            {
                object sDataOUT;
                sDataOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned to COM as DBNull, so the caller sees a Null variant
                // rather than an empty one.
                if(sDataOUT==null)
                    return DBNull.Value;
                else
                    return sDataOUT;                                    
            }          
            catch (System.ServiceModel.FaultException e)
            {
                // Faults sent by the service keep only their own message, without the exception
                // type name.
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object sDataOUT;
                sDataOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (sDataOUT == null)
                    return DBNull.Value;
                else
                    return sDataOUT;
            }
            catch (System.TimeoutException e)
            {
                // The server may already have applied the delta, so it is not sent again.
                throw new COMException(e.GetType().FullName + Message);
            }            
            catch (Exception e)
            {                
                // Any other exception, such as a failed cast or a missing channel, is reported as
                // its full type name followed directly by its message with no separator, for
                // example System.NullReferenceException immediately followed by the message text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
          
        /// <summary>
        /// Reads records after converting the COM arguments to the contract's types. Unlike the
        /// other Midas methods, it reconnects and retries once on a timeout as well as on a
        /// transport fault.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object sDataOUT;
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // The contract takes Params as object[]. A DBNull first becomes an empty string, and
            // any non-array value is then wrapped in a one-element array, so DBNull ends up as
            // {""} and an integer 5 as {5}.
            if (Params is DBNull)
                Params = "";
            object[] sParams;
            if (Params is object[] && !(Params is DBNull))
                sParams = (object[])Params;
            else
            {
                sParams = new object[1];
                sParams[0] = Params;
            }
            try
            {               
                sDataOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref sParams, ref OwnerData);
                // The caller's Params is reset to an empty string after every successful call; any
                // parameter values the service returns in sParams are not passed back.
                Params="";
                return sDataOUT;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();                               
                sDataOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref sParams, ref OwnerData);
                Params = "";
                return sDataOUT;
            }
            catch (System.TimeoutException)
            {
                // A timeout is handled like a transport fault here: a fresh channel and login come
                // before the single retry.
                InicializaServer();                               
                sDataOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref sParams, ref OwnerData);
                Params = "";
                return sDataOUT;                 
            }                                           
            catch (Exception e)
            {                
                throw new COMException(e.GetType().FullName + e.Message);
            }           
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _Data;
            // Only DBNull is replaced, by the one-element array {""}. Any other Data is cast to
            // object[] before the try block, so a non-array value raises InvalidCastException
            // directly instead of a COMException.
            if (!(Data is DBNull))
                _Data = (object[])Data;
            else
            {
                _Data = new object[1];
                _Data[0] = "";
            }
            try
            {                                
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A transport fault leads to a reconnect and one retry; a timeout is not retried.
                InicializaServer();                
                return com.AS_DataRequest(ProviderName, _Data);                 
            }
            catch (System.TimeoutException e)
            {
                // A timeout reports the inactivity text rather than the exception's own message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {                 
                throw new COMException(e.GetType().FullName + e.Message);
            }                                               
        }

        /// <summary>
        /// Same handling as AS_DataRequest: one reconnect and retry on a transport fault, and no
        /// retry on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {                                
                return com.AS_GetProviderNames();                
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }                        
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();                
                return com.AS_GetProviderNames(); 
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }                               
        }

        /// <summary>
        /// OwnerData is passed by reference straight to the service, and the same variable is sent
        /// again on the retry after a reconnect.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {                         
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }        
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();                
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {                
                throw new COMException(e.GetType().FullName + e.Message);
            }                       
        }

        /// <summary>
        /// Row and RequestType are passed to the service unchanged; error handling matches
        /// AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {                                
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);                
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }           
             catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();                                
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);                
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {                
                throw new COMException(e.GetType().FullName + e.Message);
            }                       
        }

        /// <summary>
        /// Unlike the other Midas methods, a transport fault here is not retried. It surfaces as a
        /// COMException that holds only the transport message, without the type name.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {                                
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);                
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);                              
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {                
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion        

        /// <summary>
        /// g_data_in is stored before the call, so even a failed login leaves its input ready for
        /// InicializaServer to replay.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {            
            try
            {
                
                g_data_in = p_data_in;
               
                object[] sDataOUT;
                // The cast needs p_data_in to be an object array. A DBNull or scalar value gives
                // an InvalidCastException, which the last handler reports as a COMException with
                // the message only.
                var xResult = com.ProgramLogin((object[])p_data_in, out sDataOUT, out p_txtError);

                p_data_out = sDataOUT;
                return xResult;                                
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Transport failures and timeouts do not throw here. The method returns 0, sets
                // p_data_out to the boxed integer 0 and passes back the exception message in
                // p_txtError for the caller to inspect.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {                
                throw new COMException(e.Message);
            }                       
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] nDataIN;
            // A DBNull input is sent as {""}. Any other value is cast outside the try block, so a
            // non-array value raises InvalidCastException without being wrapped.
            if (pDataIN is DBNull)
            {
                nDataIN = new object[1];
                nDataIN[0] = "";
            }
            else
                nDataIN = (object[])pDataIN;
            try
            {
                object[] sDataOUT;
                var xResult = com.Generic(nDataIN, out sDataOUT);

                pDataOUT = sDataOUT;
                return xResult;
                                
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Transport faults are not retried here. Like timeouts, they are reported as the
                // exception type name followed directly by the inactivity text.
                throw new COMException(e.GetType().FullName + Message);                
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {                
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's DateTime as received. This method and the next four put two spaces
        /// between the exception type name and the text, and none of them reconnects.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {           
            try
            {                
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }        

        /// <summary>
        /// The program code is sent as given, with no check for null or empty.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {            
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }            
        }

        /// <summary>
        /// pArrPrograma must be an object array. The cast is inside the try block, so a mismatch is
        /// reported as a COMException that carries the InvalidCastException type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {            
            try
            {
            object[] sDataOUT;
            com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out sDataOUT);
                                
            pDataOUT = sDataOUT;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }            
        }

        /// <summary>
        /// Returns the service's integer result unchanged; the same cast rule as in
        /// BuscarPathProgramaArreglo applies to pDataIN.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {            
            try
            {
            return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }            
        }

        /// <summary>
        /// Same cast rule and error mapping as GenerarRMT, but with no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
            com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, this reconnects and retries once on a transport fault, and reports a
        /// timeout. The SQL can therefore run twice if the first attempt reached the server before
        /// the connection dropped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {            
            try
            {
            object[] sDataOUT;
            var xResult = com.EjecutarSQL((object[])pDataIN, out sDataOUT, out pStError);
                
            pDataOUT = sDataOUT;                
            return xResult;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After the reconnect, pDataIN is cast and sent again. A cast failure on the first
                // attempt is not a transport fault, so the general handler reports it instead.
                InicializaServer();
                object[] sDataOUT;
                var xResult = com.EjecutarSQL((object[])pDataIN, out sDataOUT, out pStError);

                pDataOUT = sDataOUT;
                return xResult;
            }
            catch (System.TimeoutException e)
            {
                // The server may already have run the SQL, so it is not sent again.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Remembers the server and port for InicializaServer, then aborts any existing channel
        /// before creating a new one. Abort is used because Close can throw on a channel that has
        /// already faulted.
        /// </summary>
        public void Set_Appserver(string server, string port)
        {
            g_server = server;
            g_port = port;
            if (com != null)
                ((IClientChannel)com).Abort();
            // The casts to IClientChannel here and in Dispose rely on Channel returning an object
            // that implements that interface.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKFdReginWCF>(server, port).Channel;            
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Closes the channel normally when it is usable and aborts it when it has faulted, because
        /// Close on a faulted channel throws; with no channel it does nothing.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                var channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }        

        #endregion
    }
}
