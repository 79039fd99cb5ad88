/*
 * Exposes a COM object that clients create by ProgId and use as a remote data server. Each method
 * forwards its arguments to the WCF proxy held in com, converting COM variants such as DBNull or a
 * plain object into the object[] shapes the service contract expects. Set_Appserver must run first
 * to build the proxy, and ProgramLogin should follow, because its input is kept for later
 * reconnects. Errors from the service reach the caller as COMException with text. On a
 * CommunicationException, seven methods call InicializaServer, which rebuilds the proxy and logs
 * in again with the stored data, and then retry the call once.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KBiSeaumBD
{
    /// <summary>
    /// Fixed GUID so the interface ID stays the same across builds; it declares the operations
    /// offered beyond the Midas.IAppServer methods.
    /// </summary>
    [Guid("421C61E2-74F1-4BBC-AF6A-8BA8343610F0")]
    [ComVisible(true)]
    public interface IKBiSeaum
    {
        void Set_Appserver(string host, string port);

        [ComVisible(true)]
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        [ComVisible(true)]
        int Generic(object pDataIN, out object pDataOUT);

        [ComVisible(true)]
        System.DateTime BuscarFechaServidor();

        [ComVisible(true)]
        void ActualizarSalidas(string pStCodProg);

        [ComVisible(true)]
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        [ComVisible(true)]
        int GenerarRMT(object pDataIN);

        [ComVisible(true)]
        void AsignaEmpresa(object pDataIN);

        [ComVisible(true)]
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual generates a class interface exposing the public members for both early and late
    /// binding, and the ProgId lets COM clients create the object by name.
    /// </summary>
    [Guid("8B67C47F-D9F2-472A-8359-619BC215E0A1")]
    [ComVisible(true)]
    [ProgId("KBiSeaumBD.KBiSeaum")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KBiSeaum : IKBiSeaum, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// WCF proxy for the remote service. It is null until Set_Appserver runs and is replaced by
        /// every later call to it, including the one inside InicializaServer. Calls made while it
        /// is null throw NullReferenceException, which the final catch of each method turns into a
        /// COMException.
        /// </summary>
        private ServiceReference.IKBiSeaumWCF com;


		/// <summary>
		/// Login input saved by ProgramLogin so InicializaServer can replay it; the contract uses
		/// SessionMode.Required, so a new proxy starts a new session that needs its own login.
		/// </summary>
		private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the automatic re-login; only g_Txterror is read, as
        /// the exception message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
		
		
		/// <summary>
		/// Endpoint last passed to Set_Appserver, reused by InicializaServer to rebuild the proxy.
		/// </summary>
		private string g_host;
        private string g_port;
		
		
		/// <summary>
		/// User-facing text appended to the exception type name when a call times out, or when a
		/// method reports a lost connection instead of retrying it.
		/// </summary>
		string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
		

        /// <summary>
        /// Passes the delta through to the service; a null result is returned as DBNull.Value, so
        /// COM gets a Null variant instead of an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return obj == null ? DBNull.Value : obj;
            }
            catch (FaultException e)
            {
                // FaultException is caught before CommunicationException, its base class, so
                // errors raised by the service keep their own message and are not retried.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
				// Reconnect and log in again, then retry once. The retry runs inside the catch
				// block, so if it also fails, its exception leaves the method without being
				// wrapped.
				InicializaServer();
				object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return obj == null ? DBNull.Value : obj;
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments before forwarding: a null CommandText becomes an empty
        /// string, and Params always reaches the service as object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
			if (CommandText == null)  CommandText = "";
			// DBNull becomes an empty string, which the wrapping below turns into the one-element
			// array {""}.
			if (Params is DBNull)  Params = "";
			
            object[] arParam = null;
            // An array is forwarded as it is; any other value is wrapped, so Params = 7 becomes
            // {7}.
            if (Params is object[] && !(Params is DBNull))
                arParam = (object[])Params;
            else
            {
                arParam = new object[1];
                arParam[0] = Params;
            }
            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count,  out RecsOut,  Options,  CommandText, ref arParam,  ref OwnerData);
                // Params is reset to an empty string, so values the service writes back into
                // arParam are not returned to the caller.
                Params = "";
                return obj;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
				InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count,  out RecsOut,  Options,  CommandText, ref arParam,  ref OwnerData);
				Params = "";
                return obj;
            }
            catch (TimeoutException)
            {
				// Unlike the other provider calls, a timeout here also triggers a reconnect and
				// one retry instead of an error.
				InicializaServer();
				object obj = com.AS_GetRecords(ProviderName, Count,  out RecsOut,  Options,  CommandText, ref arParam,  ref OwnerData);
				Params = "";
                return obj;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arParam = null;
            // DBNull becomes {""}; any other value is cast to object[] before the try, so a
            // non-array argument raises an InvalidCastException that reaches the caller unwrapped.
            if (!(Data is DBNull))
                arParam = (object[])Data;
            else
            {
                arParam = new object[1];
                arParam[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arParam);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
				InicializaServer();
                return com.AS_DataRequest(ProviderName, arParam);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same pattern with no arguments: faults are rethrown, a lost connection reconnects and
        /// retries once, and a timeout reports Message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
				InicializaServer();
				return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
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
                // OwnerData is passed by reference, so a value the service returns in it reaches
                // the COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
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
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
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
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Unlike the data-reading calls, a lost connection here is reported with its own
                // message instead of being reconnected and retried.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards the login array and returns the service's result code. The input is saved first
        /// so InicializaServer can replay it. A lost connection or a timeout does not throw: the
        /// method returns 0, with the exception message in p_txtError and a boxed 0 in p_data_out.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            try
            {
                g_data_in = p_data_in;
                object[] arRetorno;
                // A non-array input throws InvalidCastException, which the last catch rewraps as a
                // COMException.
                object[] arParametros = (object[])p_data_in;


                int result = com.ProgramLogin(arParametros, out arRetorno, out p_txtError);


                p_data_out = arRetorno;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // InicializaServer fails only on a result of 1, so a re-login that loses its
                // connection here returns 0 and the caller goes on to its retry.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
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
            object[] arDataIN;
            // Same DBNull-to-{""} conversion as AS_DataRequest, done before the try. A lost
            // connection and a timeout both end in a COMException carrying Message, with no
            // reconnect.
            if (pDataIN is DBNull)
            {
                arDataIN = new object[1];
                arDataIN[0] = "";
            }
            else
            {
                arDataIN = (object[])pDataIN;
            }
            try
            {
                object[] arDataOUT;
                int result = com.Generic(arDataIN, out arDataOUT);
                pDataOUT = arDataOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's DateTime directly. This method and the four after it never
        /// reconnect, and they separate the type name from the text with two spaces.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                // The cast is inside the try, so a non-array argument becomes a COMException,
                // unlike in Generic.
                object[] arParametros = (object[])pArrPrograma;
                object[] arDataOUT;
                com.BuscarPathProgramaArreglo(arParametros, pStParams, pStTipUsua, pStCodUsua, out arDataOUT);
                pDataOUT = arDataOUT;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                object[] arDataIN = (object[])pDataIN;
                return com.GenerarRMT(arDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                object[] arDataIN = (object[])pDataIN;
                com.AsignaEmpresa(arDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
			
		
		#region METODO EJECUTAR SQL Y EDICION 05_2019
		
	/// <summary>
	/// Forwards the input array and returns the service's result together with its output array and
	/// error text; on a lost connection it reconnects and sends the same input once more.
	/// </summary>
	public int EjecutarSQL(object pDataIN,  out object pDataOUT, out string pStError )
        {
			object[] arDataIN;
                
			try
			{
				arDataIN = (object[])pDataIN;
				object[] arDataOUT;
                int result = com.EjecutarSQL(arDataIN, out arDataOUT, out pStError);
                pDataOUT = arDataOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
				// pDataIN is cast again because C# does not treat arDataIN, assigned inside the
				// try, as definitely assigned in the catch block.
				object[] arDataIN2 = (object[])pDataIN;
				object[] arDataOUT2;
                int result = com.EjecutarSQL(arDataIN2, out arDataOUT2, out pStError);
                pDataOUT = arDataOUT2;
                return result;
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
		
		
		#endregion
		

        /************* INICIALIZA MÉTODOS DE SERVICIO *************/
		#region METODO WCF INICIALIZA TIME_OUT.

        private void InicializaServer()
        {
			// Rebuilds the proxy from the stored endpoint and replays the stored login. A login
			// result of 1 abandons the reconnect with the service's error text. Without an earlier
			// Set_Appserver and ProgramLogin, the stored host, port and login data are null.
			Set_Appserver( g_host,  g_port);
			int loginResult = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
			if (loginResult == 1) throw new COMException(g_Txterror);
        }
		
		#endregion
		
        public void Set_Appserver(string host, string port)
        {

            g_host = host;
            g_port = port;
            // Each call builds a new proxy through the discovery wrapper from host and port and
            // overwrites the previous reference.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKBiSeaumWCF>(host, port).Channel;		
		}

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // Nothing to release if Set_Appserver never ran.
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // A faulted WCF channel cannot be closed normally, because Close would throw, so
                // it is aborted; otherwise Close ends the session in an orderly way.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
}
