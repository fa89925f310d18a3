/*
 * Exposes a remote application service to COM clients: KNmPazys implements the IAppServer
 * data-provider members and the IKNmPazys operations by forwarding each call to a WCF channel held
 * in com. Callers must first call Set_Appserver, which builds the channel and remembers host and
 * port, and then ProgramLogin, which remembers its input. When some calls hit a
 * CommunicationException, InicializaServer rebuilds the channel from those remembered values,
 * replays the login and retries the call once. Most other failures are rethrown as COMException so
 * COM callers receive an error HRESULT with the message text. Dispose closes or aborts the current
 * channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;


namespace AppServerBridge
{
    /// <summary>
    /// COM-creatable class registered under the ProgId below; AutoDual generates a dual class
    /// interface, so late-bound and early-bound COM clients can both call its public members.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("2E4D52D6-9891-4337-87B9-D077DC4D5AAD")]
    [ProgId("KNmPazysBD.KNmPazys")]
    public class KNmPazys : IKNmPazys, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended to the exception type name when a timeout or lost connection is reported, so
        /// the COM caller sees a user-facing inactivity message instead of the raw exception text.
        /// </summary>
        private readonly string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Current service channel; it stays null until Set_Appserver runs, and every forwarding
        /// method dereferences it.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Last login input passed to ProgramLogin, kept so InicializaServer can replay the same
        /// login on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login; nothing else in this class reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from a replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        private string g_StServidor;
        private string g_StPuerto;
        /// <summary>
        /// Creates no channel; Set_Appserver has to run before any service call, or com is still
        /// null.
        /// </summary>
        public KNmPazys()
        {



        }


        /// <summary>
        /// Rebuilds the channel and logs in again. The service contract requires a session, so a
        /// fresh channel needs the login replayed before the retried call can work. A return value
        /// of 1 from ProgramLogin is treated as login failure and raised as a COMException carrying
        /// the server's error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_StServidor, g_StPuerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores host and port before building the channel so a later reconnect can rebuild it
        /// with the same values. Each call replaces com with a new channel.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_StServidor = pStServidor;
            g_StPuerto = pStPuerto;
            com = new KactusDiscovery.ServiceWrapper<IAppServerService>(pStServidor, pStPuerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IAppServer Members

        /// <summary>
        /// Forwards the update packet. A CommunicationException leads to one reconnect-and-retry;
        /// an exception raised by that retry leaves the method unwrapped rather than as a
        /// COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object r_DATA;

            try
            {
                r_DATA = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, which COM interop marshals as a null Variant
                // for the caller.
                if (r_DATA == null)
                {
                    return DBNull.Value;
                }

                return r_DATA;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object r_DATA2;

                r_DATA2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (r_DATA2 == null)
                {
                    return DBNull.Value;
                }

                return r_DATA2;

            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Normalises the COM arguments into the shapes the service expects before forwarding.
        /// Unlike the other members, a timeout here also triggers a reconnect and one retry.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull Params becomes an empty string, which the next step then wraps into a
            // one-element array.
            if (Params is DBNull)
            {
                Params = "";
            }


            object[] pDataIN = null;
            // Any non-array value is wrapped, so the service always receives an object array:
            // Params = 5 becomes {5}, and DBNull, already turned into "", becomes {""}. An
            // existing array is passed through unchanged.
            if (!(Params is object[]) || Params is DBNull)
            {
                pDataIN = new object[1];
                pDataIN[0] = Params;
            }
            else
            {
                pDataIN = (object[])Params;
            }

            object r_DATA;

            try
            {
                r_DATA = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                r_DATA = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);

            }
            catch (TimeoutException)
            {

                InicializaServer();
                r_DATA = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

            // On success the caller's Params is always reset to an empty string; any parameter
            // values the service returns through pDataIN are not passed back.
            Params = "";

            return r_DATA;

        }

        /// <summary>
        /// Data must be an object array or DBNull. The cast happens before the try block, so a
        /// non-array value raises InvalidCastException directly, not a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pDataIN = null;

            if (!(Data is DBNull))
            { pDataIN = (object[])Data; }
            else
            {
                // DBNull is replaced by a one-element array holding an empty string.
                pDataIN = new object[1];
                pDataIN[0] = "";
            }

            object r_DATA;

            try
            {
                r_DATA = com.AS_DataRequest(ProviderName, pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException)
            {
                // Reconnect, replay the login, then retry once with the same prepared array.
                InicializaServer();
                r_DATA = com.AS_DataRequest(ProviderName, pDataIN);

            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

            return r_DATA;
        }

        /// <summary>
        /// Same reconnect-and-retry pattern as the other provider calls.
        /// </summary>
        public object AS_GetProviderNames()
        {
            object r_DATA;

            try
            {
                r_DATA = com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                r_DATA = com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

            return r_DATA;
        }

        /// <summary>
        /// OwnerData is passed by ref, so any value the service sends back reaches the COM caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            object r_DATA;

            try
            {
                r_DATA = com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                r_DATA = com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

            return r_DATA;
        }

        /// <summary>
        /// Forwards a single-row request; a lost connection gets one reconnect-and-retry.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object r_DATA;

            try
            {
                r_DATA = com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                r_DATA = com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

            return r_DATA;
        }

        /// <summary>
        /// No retry here: every failure, including a dropped connection, becomes a COMException.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }
        #endregion
        /// <summary>
        /// Stores the input first, so InicializaServer can replay it even if this call fails.
        /// Connection and timeout failures do not throw; they return 0 with the message in
        /// p_txtError and p_data_out set to a boxed 0. A non-array input fails the cast and is
        /// reported as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out,
            out string p_txtError)
        {

            try
            {
                g_data_in = p_data_in;

                object[] pDataIN = (object[])p_data_in;

                object[] pDataOUT;

                int r = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);

                p_data_out = pDataOUT;

                return r;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }

        }

        /// <summary>
        /// A DBNull input becomes {""}; any other input must be an object array, and that cast is
        /// outside the try block. Lost connections are reported with the inactivity message and are
        /// not retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] pDtaIN = null;
            if (pDataIN is DBNull)
            {
                pDtaIN = new object[1];
                pDtaIN[0] = "";
            }
            else
            {
                pDtaIN = (object[])pDataIN;
            }

            try
            {


                object[] DATAOUT;

                int pIntResult = com.Generic(pDtaIN, out DATAOUT);

                pDataOUT = DATAOUT;

                return pIntResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

        /// <summary>
        /// Returns the service's DateTime. Every failure is wrapped in a COMException, with two
        /// spaces between the type name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {

                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }


        /// <summary>
        /// Forwards the code unchanged; failures are wrapped as in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + "  "  + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  "  + ex.Message);

            }
        }

        /// <summary>
        /// The input must be an object array; the array returned by the service is passed back as a
        /// plain object so COM can marshal it.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
            out object pDataOUT)
        {
            try
            {


                object[] Arrpro = (object[])pArrPrograma;


                object[] pOut;

                com.BuscarPathProgramaArreglo(Arrpro, pStParams, pStTipUsua, pStCodUsua, out pOut);

                pDataOUT = pOut;


            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }


        /// <summary>
        /// Casts the input inside the try block, so a non-array input becomes a COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {

                return com.GenerarRMT((object[])pDataIN);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }


        /// <summary>
        /// Forwards the array and returns nothing; there is no retry.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {

                object[] pArr = (object[])pDataIN;

                com.AsignaEmpresa(pArr);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }

        /// <summary>
        /// A CommunicationException reconnects and repeats the whole call. The input is cast again
        /// because the first cast's local belongs to the try block's scope.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                int pntResult;

                 object[] pDTA = (object[])pDataIN;


                object[] pDataout;

                pntResult = com.EjecutarSQL(pDTA, out pDataout, out pStError);

                pDataOUT = pDataout;

                return pntResult;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();

                int pntResult;

                object[] pDTA = (object[])pDataIN;


                object[] pDataout;

                pntResult = com.EjecutarSQL(pDTA, out pDataout, out pStError);

                pDataOUT = pDataout;

                return pntResult;

            }
            catch (TimeoutException te)
            {

                // A timeout is not retried here, unlike a connection failure.
                throw new COMException(te.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }

        /// <summary>
        /// Returns the service's integer result, with output data and error text passed back
        /// through the out parameters.
        /// </summary>
        public int EnviaCorreo(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pDtaIN = (object[])pDataIn;

                object[] pDataout;

                int entregados = com.EnviaCorreo(pDtaIN, out pDataout, out pStError);


                pDataOut = pDataout;

                return entregados;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {

                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }
        /// <summary>
        /// WCF client channels implement IClientChannel. A faulted channel cannot be closed
        /// cleanly, so it is aborted; otherwise Close ends the session. Only the channel currently
        /// held in com is released.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }

        }
    }
}
