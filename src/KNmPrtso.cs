/*
 * Adapts COM callers to a session-based WCF service: each public method forwards its arguments
 * through the channel held in `com`, casting loosely typed `object` arguments to the `object[]`
 * the contract expects and turning service exceptions into `COMException`. `Set_Appserver` has to
 * run first, because it builds the channel and saves the server and port. `ProgramLogin` saves its
 * input, so `InicializaServer` can later rebuild the channel and log in again. Some methods call
 * `InicializaServer` after a `CommunicationException` and repeat the call once; the rest report
 * the failure. `Dispose` releases whichever channel is current.
 */
using Midas;
using System;
using System.Runtime.InteropServices;

namespace KNmPrtsoBD
{
    /// <summary>
    /// Documentación para KNmPrtso.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("54AE6F5C-EFD1-408B-9E63-B91CD5C312B5")]
    [ProgId("KNmPrtsoBD.KNmPrtso")]
    public class KNmPrtso : IKNmPrtso,
                            IAppServer,
                            IDisposable
    {
        /// <summary>
        /// Null until `Set_Appserver` runs; a call made before then dereferences null, and the
        /// general `Exception` handler of that method reports the resulting
        /// `NullReferenceException` as a `COMException`.
        /// </summary>
        private ServiceReference.IKNmPrtsoWCF com;

        //Métodos usados para em caso de error por falta de comunicación o inactividad la aplicación pueda 
        //reconectarse y no se tenga que cerrar por completo la aplicación
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Input of the most recent `ProgramLogin`, replayed by `InicializaServer`; `g_data_out`
        /// and `g_Txterror` only receive the outputs of that replayed login.
        /// </summary>
        object g_data_in, g_data_out;
        string g_Txterror;

        /// <summary>
        /// Kept so `InicializaServer` can rebuild the channel without the caller passing the
        /// address again.
        /// </summary>
        string g_server;
        string g_port;

        /// <summary>
        /// Envía una inicialización para reconectar con el AppServer y luego ejecuta el mismo método que se ejecutó por falta de conexión
        /// </summary>
        private void InicializaServer()
        {
            // A new channel is a new session under the contract's required session mode, so the
            // login is repeated with the data saved by the last `ProgramLogin`.
            Set_Appserver(g_server, g_port);
            // `ProgramLogin` returns 1 when it caught a communication or timeout failure; any
            // other code, including failure codes from the service itself, lets the retry go
            // ahead.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // Raised from inside the caller's catch block, so it reaches the COM client
                // directly instead of going through that method's other handlers.
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Envía el servidor y puerto donde se encuentra el servicio
        /// </summary>
        /// <param name="valueA">Servidor</param>
        /// <param name="valueB">Puerto</param>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Saved before the channel is built so that a reconnect reuses exactly these values.
            g_server = valueA;
            g_port = valueB;

            KactusDiscovery.ServiceWrapper<ServiceReference.IKNmPrtsoWCF> comm = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmPrtsoWCF>(valueA, valueB);

            // Each call aborts the previous channel, releasing its connection, and replaces it with
            // the channel the wrapper exposes. All later calls and retries go through this one field.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            com = comm.Channel;
        }

        /// <summary>
        /// Communication failures reconnect and retry the call once. Timeouts do not retry, since the
        /// server may have applied the delta; they raise the inactivity message.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object l_result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced with `DBNull.Value`, which COM interop marshals as a
                // Null variant rather than an empty one.
                return l_result != null ? l_result : DBNull.Value;
            }
            catch (System.ServiceModel.FaultException sFfex)
            {
                // Faults carry the server's own message, which is passed through without the
                // exception type name used in the other branches.
                throw new COMException(sFfex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Se reintenta restableciendo la conexión con el appserver
                InicializaServer();
                // Runs on the channel `InicializaServer` just created; an exception here is not
                // caught by the sibling handlers and propagates as thrown.
                object l_result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return l_result != null ? l_result : DBNull.Value;
            }
            catch (TimeoutException tEx)
            {
                // The type name and the inactivity text are joined with no separator between them.
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch( Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Before the call the arguments are normalized: a null `CommandText` becomes "", and
        /// `Params` is wrapped into a one-element array unless it already is an `object[]`. For
        /// example, `Params` = 5 gives {5}, and `Params` = `DBNull` first becomes "" and then {""}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull) Params = "";
            object[] l_params;
            if (Params is object[] && !(Params is System.DBNull))
                l_params = (object[])Params;
            else
            {
                l_params = new object[1];
                l_params[0] = Params;
            }

            try
            {
                object l_result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref l_params, ref OwnerData);
                // The array the service may have updated through `ref` is not handed back; the
                // caller's `Params` is set to an empty string instead.
                Params = "";
                return l_result;
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Se reintenta restableciendo la conexión con el appserver
                InicializaServer();
                object l_result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref l_params, ref OwnerData);
                Params = "";
                return l_result; 
            }
            catch (TimeoutException)
            {
                //Se reintenta restableciendo la conexión con el appserver
                InicializaServer();
                object l_result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref l_params, ref OwnerData);
                Params = "";
                return l_result; 
            }
            catch( Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] l_Data;
            // `DBNull` becomes {""}. Any other value is cast to `object[]` outside the try, so a
            // non-array argument throws `InvalidCastException` unwrapped, while null is passed
            // through as a null array.
            if (!(Data is System.DBNull))
            {
                l_Data = (object[])Data;
            }
            else
            {
                l_Data = new object[1];
                l_Data[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, l_Data);
            }
            catch (System.ServiceModel.FaultException sFfex)
            {
                throw new COMException(sFfex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Se reintenta restableciendo la conexión con el appserver
                InicializaServer();
                // Repeats the request once with the same normalized array on the rebuilt channel.
                return com.AS_DataRequest(ProviderName, l_Data);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException sFfex)
            {
                throw new COMException(sFfex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Se reintenta restableciendo la conexión con el appserver
                InicializaServer();
                // Only communication failures get this single reconnect and repeat; timeouts
                // report the inactivity message.
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException sFfex)
            {
                throw new COMException(sFfex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Se reintenta restableciendo la conexión con el appserver
                InicializaServer();
                // `OwnerData` is passed by reference again, so its value is the one left by the
                // failed attempt, if that attempt changed it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException sFfex)
            {
                throw new COMException(sFfex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Se reintenta restableciendo la conexión con el appserver
                InicializaServer();
                // Same single reconnect-and-repeat as the other read operations, with the original
                // `Row` and `RequestType`.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Has no reconnect: a communication failure is reported with its own message, and `Params`
        /// and `OwnerData` go to the service unchanged by reference.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException sFfex)
            {
                throw new COMException(sFfex.Message);
            }
            catch (System.ServiceModel.CommunicationException sCex)
            {
                throw new COMException( sCex.Message );
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's login code. Communication and timeout failures do not throw; they
        /// return 1 with the exception message in p_txtError and 0 in p_data_out.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                //Para reconexión
                g_data_in = p_data_in;

                // A non-array argument throws `InvalidCastException`, which the last handler
                // reports with its message only, without the type name.
                object[] l_datain = (object[])p_data_in;
                object[] l_dataOUT;
                int l_error = com.ProgramLogin(l_datain, out l_dataOUT, out p_txtError);
                p_data_out = l_dataOUT;
                return l_error;
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                // `p_data_out` receives a boxed integer 0 rather than an array, so callers should
                // check the return code before reading it as a list.
                p_data_out = 0;
                p_txtError = cEx.Message;
                return 1;
            }
            catch (TimeoutException tEx)
            {
                p_data_out = 0;
                p_txtError = tEx.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public Int32 Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] l_pDataIN;
            // Same `DBNull`-to-{""} conversion as `AS_DataRequest`, also done before the try, so a
            // bad cast is not wrapped into a `COMException`.
            if (!(pDataIN is System.DBNull))
                l_pDataIN = (object[])pDataIN;
            else
            {
                l_pDataIN = new object[1];
                l_pDataIN[0] = "";
            }

            try
            {
                object[] l_pDataOUT;
                int l_ret = com.Generic(l_pDataIN, out l_pDataOUT);
                pDataOUT = l_pDataOUT;
                return l_ret;
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                // No reconnect here; communication failures produce the same inactivity text as
                // timeouts.
                throw new COMException(cEx.GetType().FullName + Message);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                // From here on, the type name and the message are separated by two spaces.
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Takes a plain string, so no conversion is needed; failures are reported without
                // a retry.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array `pArrPrograma` becomes a
                // `COMException` that carries the `InvalidCastException` type name.
                object[] l_arrPrograma = (object[])pArrPrograma;
                object[] l_dataOut;
                com.BuscarPathProgramaArreglo(l_arrPrograma, pStParams, pStTipUsua, pStCodUsua, out l_dataOut);
                pDataOUT = l_dataOut;
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                // A null `pDataIN` casts to a null array and is sent as is; only non-array values
                // fail the cast.
                Object[] l_pDataIN = (object[])pDataIN;
                return com.GenerarRMT(l_pDataIN);
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Failures of every kind are reported without reconnecting, so a dropped session
                // surfaces as the inactivity message.
                object[] l_data = (object[])pDataIN;
                com.AsignaEmpresa(l_data);
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Communication failures reconnect and repeat the script once. Timeouts do not repeat it,
        /// since the server may have run it; they raise the inactivity message.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] l_data = (object[])pDataIN;
                object[] l_dataOut;
                int l_ret = com.EjecutarSQL(l_data, out l_dataOut, out pStError);
                pDataOUT = l_dataOut;

                return l_ret;
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Se reintenta restableciendo la conexión con el appserver
                InicializaServer();
                // The input is cast again and the script is sent once more on the rebuilt channel;
                // `pDataOUT` and `pStError` come from this second call.
                object[] l_data = (object[])pDataIN;
                object[] l_dataOut;
                int l_ret = com.EjecutarSQL(l_data, out l_dataOut, out pStError);
                pDataOUT = l_dataOut;

                return l_ret;
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only the current channel is released; any earlier channel was aborted when
        /// `Set_Appserver` replaced it.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                System.ServiceModel.IClientChannel l_channel = (System.ServiceModel.IClientChannel)com;
                //Matar el interno si se quedo en error
                if (l_channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    // `Close` on a faulted WCF channel throws, so a faulted channel is aborted and
                    // the method returns without trying to close it.
                    l_channel.Abort();
                    return;
                }
                //Si es diferente se cierra y se libera memoria
                l_channel.Close();
            }
        }
    }
}
