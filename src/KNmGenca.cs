/*
 * Exposes a COM-creatable, dual-interface object that forwards every IAppServer call and each
 * extra operation to a WCF channel whose contract requires a session. Set_Appserver must run first
 * to build the channel. ProgramLogin should follow, because its input is kept so InicializaServer
 * can reconnect and replay that login when a session drops. Each method turns COM variants such as
 * DBNull or scalars into the object arrays the channel expects. It then maps WCF failures to
 * COMException: service faults carry their own message, timeouts and communication errors mostly
 * carry a fixed inactivity text, and several methods reconnect and retry once. Dispose closes or
 * aborts the channel depending on its state.
 */
using System;
using KNmGencaBD.ServiceReference;
using System.Runtime.InteropServices;

namespace KNmGencaBD
{
    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients can bind early through the type
    /// library or late through IDispatch. The ProgId lets late-bound callers create the object by
    /// that name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("76C45AD6-5F21-4783-8DF3-186A2EF137D3")]
    [ProgId("KNmGencaBD.KNmGenca")]
    public class KNmGenca:IKNmGenca, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended directly after an exception's full type name. The IAppServer methods use no
        /// separator and the later methods use two spaces, so a timeout in AS_GetParams reaches the
        /// client as "System.TimeoutException" followed immediately by this text.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Built only by Set_Appserver. If a forwarding method runs before that, dereferencing the
        /// null channel throws inside the try, and the general handler wraps the error as a
        /// COMException.
        /// </summary>
        IKNmGencaWCF com;

        /// <summary>
        /// Saved by ProgramLogin before it calls the service, so InicializaServer can replay the
        /// same login after reconnecting.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login, and g_Txterror receives its error text, which
        /// InicializaServer uses as the COMException message.
        /// </summary>
        object g_data_out;

        string g_Txterror;
        /// <summary>
        /// Last server and port given to Set_Appserver, reused by InicializaServer to rebuild the
        /// channel against the same endpoint.
        /// </summary>
        string g_servidor, g_puerto;

        /// <summary>
        /// Leaves the channel null. COM creates the object through this parameterless constructor,
        /// and the caller must then call Set_Appserver.
        /// </summary>
        public KNmGenca()
        { }

        /// <summary>
        /// Rebuilds the channel and replays the last login. A return of 1 is raised as a COM error;
        /// ProgramLogin also returns 1, with the error's text, when its own communication or
        /// timeout error is caught. If ProgramLogin has never run, g_data_in is null and the login
        /// cast receives null.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the broken channel before creating a new one, so the login
            // below runs on a fresh session.
            Set_Appserver(g_servidor, g_puerto);
            // A fault or unexpected error during the replay is thrown by ProgramLogin as a
            // COMException. It passes straight through to the method that asked for the reconnect.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Each call aborts the previous channel before it replaces the channel field.
        /// </summary>
        public void Set_Appserver(string pServidor, string pPuerto)
        {
            // Abort is used instead of Close, so a faulted channel is dropped at once and does not
            // throw during a graceful shutdown.
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }
            g_servidor = pServidor;
            g_puerto = pPuerto;
            // Only the wrapper's Channel is kept. Elsewhere it is cast to IClientChannel for
            // Abort, Close and State.
            com = new KactusDiscovery.ServiceWrapper<IKNmGencaWCF>(pServidor, pPuerto).Channel;
        }

        #region IAppServer Members

        /// <summary>
        /// A communication error reconnects and retries once. A second failure inside the catch
        /// escapes as the raw exception and is not wrapped in a COMException. A timeout reconnects
        /// but is not retried, because the first attempt may have reached the server and applied
        /// the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var Response = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a database-null
                // variant rather than an empty reference.
                return (Response == null) ? System.DBNull.Value : Response;
            }
            catch (System.ServiceModel.FaultException e)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // above the communication handler. Otherwise server faults would trigger a
                // reconnect and retry. Only the server's message is passed on.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                var Response = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (Response == null) ? System.DBNull.Value : Response;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                // The reconnect runs before the error is raised, so the client's next call finds a
                // fresh, logged-in channel.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Any other error, such as a null channel, is reported as its full type name
                // followed immediately by its message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText and a DBNull Params are both turned into an empty string before
            // sending.
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            object[] data_in_vb;

           
            // A scalar Params, including the "" substitute, is sent as a one-element array.
            if (Params is object[])
            {
                data_in_vb = (object[])Params;
            }
            else
            {
                data_in_vb = new object[1];
                data_in_vb[0] = Params;
            }

            try
            {
                var Response = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data_in_vb, ref OwnerData);
                // On each successful path the caller's Params is reset to an empty string, so
                // values the server writes back into data_in_vb never reach the COM client.
                Params = "";
                return Response;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException )
            {
                InicializaServer();
                var Response = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data_in_vb, ref OwnerData);
                Params = "";
                return Response;
            }
            catch (System.TimeoutException )
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and repeats the read. An
                // exception from either retry escapes without COMException wrapping.
                InicializaServer();
                var Response = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data_in_vb, ref OwnerData);
                Params = "";
                return Response;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data_in_vb;

            // Any Data that is not DBNull must already be an object array. The cast runs before
            // the try, so an InvalidCastException reaches the caller unwrapped.
            if (!(Data is DBNull))
            {
                data_in_vb = (object[])Data;
            }
            else
            {
                data_in_vb = new object[1];
                data_in_vb[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, data_in_vb);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException )
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, data_in_vb);
            }
            catch (System.TimeoutException ex)
            {
                // A timeout is raised without reconnecting or retrying.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException )
            {
                InicializaServer();
                // The retry has no handler around it, so a second failure escapes as the raw WCF
                // exception.
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The retry sends the same provider name and OwnerData on the new session, after
                // the replayed login.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row and OwnerData pass through unchanged. No DBNull substitution is applied, unlike
        /// AS_GetRecords and AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // A communication error is not retried. It is raised with only the exception's
                // message, without the type name or the inactivity text.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        #region Propios

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so even a failed login leaves this input as the one
                // InicializaServer will replay.
                g_data_in = p_data_in;

                object[] pDataOUT;

                // A non-null p_data_in that is not an object array fails this cast inside the try.
                // The general handler then raises it as a COMException with the cast's message
                // only.
                var Response = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return Response;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // A communication error returns 1 instead of throwing, with its text in p_txtError
                // and the output set to the boxed integer 0. InicializaServer turns that 1 into a
                // COMException.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] DataIN;

            // DBNull becomes a one-element array holding an empty string. Any other value must be
            // an object array, and that cast runs before the try, so a mismatch is not wrapped.
            if (pDataIN is System.DBNull)
            {
                DataIN = new object[1];
                DataIN[0] = "";
            }
            else
                DataIN = (object[])pDataIN;

            try
            {
                object[] l_pDataOUT;
                var Response = com.Generic(DataIN, out l_pDataOUT);
                pDataOUT = l_pDataOUT;
                return Response;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic never reconnects. Communication errors and timeouts both become the
                // caught exception's full type name followed directly by the inactivity text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // From this method on, the type name and the text are separated by two spaces. No
                // method below reconnects except EjecutarSQL.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Only the code string is sent and nothing comes back, so the caller learns of a
                // failure only through a COMException.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUTCont;
                // The cast runs inside the try, so a non-null argument that is not an object array
                // is reported with InvalidCastException's type name and message. The result array
                // is handed back boxed as an object.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTCont);
                pDataOUT = pDataOUTCont;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The service's integer is returned unchanged. No DBNull substitution is done, so
                // a non-array value fails the cast and the general handler wraps it.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Uses the same cast and error mapping as GenerarRMT, but returns no result.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Retries once after a reconnect on a communication error. The input is cast again, which
        /// has no effect on the result because the same object is cast. An error from the retry
        /// escapes unwrapped. A timeout reconnects but is not retried, because the first attempt
        /// may have run the statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] DataOUT;
                // The return code and pStError are passed through exactly as the service gives
                // them. Only transport errors, faults and casts raise exceptions here.
                var Response = com.EjecutarSQL((object[])pDataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return Response;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException )
            {
                InicializaServer();
                object[] DataOUT;
                var Response = com.EjecutarSQL((object[])pDataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return Response;
            }
            catch (System.TimeoutException e)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // Does nothing when Set_Appserver was never called.
            if (com != null)
            {
                // Close throws on a faulted channel, so a faulted channel is aborted instead. In
                // any other state, Close shuts the session down gracefully.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
        }

        #endregion
    }
}
