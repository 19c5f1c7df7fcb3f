/*
 * Exposes a COM object that forwards each IKAcPrere and IAppServer call to a WCF service channel
 * and turns WCF errors into COMException for the COM caller. Set_Appserver must run first, since
 * it builds the channel that every other method uses. ProgramLogin keeps its input so that
 * InicializaServer can rebuild the channel from the stored host and port and send the same login
 * again. On a CommunicationException several methods reconnect this way and retry once, others
 * rethrow, and ProgramLogin reports it through its out values; timeout handling differs per
 * method. Dispose closes or aborts the channel.
 */
using Midas;
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KAcPrereBD
{
    /// <summary>
    /// The fixed Guid and ProgId give COM clients a stable identity to create this class by.
    /// AutoDual also publishes the public members through a generated dual class interface, so
    /// adding, removing or reordering public members changes that interface.
    /// </summary>
    [Guid("3551065A-A543-4937-88BB-88CD945775CE")]
    [ProgId("KAcPrereBD.KAcPrere")]
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KAcPrere : IKAcPrere, IAppServer, IDisposable
    {
        /// <summary>
        /// The WCF channel that every forwarding method calls; it stays null until Set_Appserver
        /// runs and is cast to IClientChannel to abort or close it.
        /// </summary>
        ServiceReference.IKAcPrereWCF com;
        /// <summary>
        /// Login input from the most recent ProgramLogin call, which InicializaServer sends again
        /// after rebuilding the channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the login output and error text during InicializaServer; g_Txterror
        /// becomes the COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        private string g_server;
        private string g_port;

        /// <summary>
        /// Appended to the exception type name when a timeout, or in several methods a
        /// communication failure, is reported to the COM caller instead of the underlying message.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region IAppServer Members

        #region Recursos de inicializacion
        /// <summary>
        /// COM creates the object through this parameterless constructor, so no channel exists yet.
        /// Until Set_Appserver runs, each forwarding call hits a null com and the resulting
        /// NullReferenceException reaches the caller as a COMException.
        /// </summary>
        public KAcPrere()
        {
        }


        /// <summary>
        /// Rebuilds the channel from the stored host and port and sends the stored login again, so
        /// the retry that follows runs on a new session that has received the login data. Only a
        /// ProgramLogin result of 1 throws. A communication failure or timeout during this login
        /// makes ProgramLogin return 0, so nothing is thrown here and the caller's retry still goes
        /// ahead.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(this.g_server, this.g_port);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// This keeps both values so a later reconnect can build the same channel again. Each call
        /// aborts the previous channel and replaces it.
        /// </summary>
        /// <param name="valueA">Host name of the application server.</param>
        /// <param name="valueB">TCP port of the application server.</param>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_server = valueA;
            g_port = valueB;
            // Aborting drops the old channel at once without a graceful shutdown, which also works
            // when that channel is already faulted.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKAcPrereWCF>(valueA, valueB).Channel;
        }


        #endregion

        #region Apply_Updates
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            // FaultException derives from CommunicationException, so its catch must stay first: a
            // service-side fault is passed on with its own message instead of triggering a
            // reconnect. TimeoutException is not a CommunicationException and needs its own catch.
            try
            {

                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a null
                // VARIANT rather than an empty one.
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and retry once. The retry sits outside the try, so a second failure
                // reaches the COM caller as the WCF exception itself instead of a COMException.
                InicializaServer();
                object result1 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result1 == null)
                    return DBNull.Value;
                return result1;
            }
            catch (TimeoutException et)
            {
                // The server may already have applied the delta, so it is not sent again.
                InicializaServer();
                throw new COMException(et.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        #endregion

        #region Get_Records
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // The inputs are normalized for the contract: a null CommandText becomes an empty
            // string and Params always ends up as an object[].
            if (CommandText == null)
                CommandText = "";

            // DBNull first becomes an empty string and is then wrapped like any other scalar, so
            // DBNull gives { "" } and 5 gives { 5 }; an object[] is passed as is.
            if (Params is DBNull)
                Params = "";

            object[] parameters;
            if (Params is object[])
                parameters = (object[])Params;
            else
            {
                parameters = new object[1];
                parameters[0] = Params;
            }

            object result;
            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                // After every successful call the caller's Params is reset to an empty string, so
                // values the service writes back into parameters do not reach the COM caller.
                Params = "";
                return result;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result1 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return result1;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and repeats the read instead
                // of failing.
                InicializaServer();
                object result2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return result2;
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        #endregion

        #region Data_Request
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] parameters;
            // DBNull becomes { "" }; anything else is cast straight to object[]. The cast is
            // outside the try, so a scalar fails with InvalidCastException rather than a
            // COMException.
            if (!(Data is DBNull))
                parameters = (object[])Data;
            else
            {
                parameters = new object[1];
                parameters[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, parameters);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parameters);
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        #endregion

        #region Get_ProviderNames
        /// <summary>
        /// Same pattern as AS_DataRequest: a channel failure reconnects and retries once, while a
        /// timeout is reported with the Message text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region Get_Params
        /// <summary>
        /// OwnerData is passed by reference, so the value the service sends back replaces the
        /// caller's value.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        #endregion

        #region Row_Request
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + Message);
            }


            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        #endregion

        #region Execute
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException comm)
            {
                // Unlike the other IAppServer methods, a channel failure here is not retried; only
                // its message is rethrown.
                throw new COMException(comm.Message);
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        #endregion

        #endregion

        #region IKAcPrere Members

        #region ProgramLogin
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so InicializaServer can send this same login later; input
                // that then fails the cast is still stored.
                g_data_in = p_data_in;
                object[] pDataIn = (object[])p_data_in;
                object[] objOut;
                int intResult = com.ProgramLogin(pDataIn, out objOut, out p_txtError);
                p_data_out = objOut;
                return intResult;

            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException comm)
            {
                // Channel failures and timeouts come back as data instead of an exception: the
                // result is 0, p_data_out is the boxed integer 0 and p_txtError holds the
                // exception message.
                p_data_out = 0;
                p_txtError = comm.Message;
                return 0;
            }
            catch (TimeoutException et)
            {
                p_data_out = 0;
                p_txtError = et.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }

        }
        #endregion

        #region Generic
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parameters;
            // DBNull becomes { "" }; anything else is cast to object[] before the try, so a
            // non-array input fails with InvalidCastException rather than a COMException.
            if (pDataIN is DBNull)
            {
                parameters = new object[1];
                parameters[0] = "";
            }
            else
                parameters = (object[])pDataIN;

            try
            {
                object[] objOut;
                int result = com.Generic(parameters, out objOut);
                pDataOUT = objOut;
                return result;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException comm)
            {
                // No reconnect here: a channel failure is reported with the Message text, just
                // like a timeout.
                throw new COMException(comm.GetType().FullName + Message);
            }
            catch (TimeoutException tt)
            {
                throw new COMException(tt.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        #endregion

        #region BuscarFechaServidor
        public DateTime BuscarFechaServidor()//Devuelve la fecha del servidor
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // From here through AsignaEmpresa, errors join the exception type name and text
                // with two spaces, and no method reconnects.
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        #region ActualizarSalidas
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        #region BuscarPathProgramaArreglo
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument reaches the caller as a
                // COMException built from the InvalidCastException by the last catch.
                object[] arrParam = (object[])pArrPrograma;
                object[] outObject;
                com.BuscarPathProgramaArreglo(arrParam, pStParams, pStTipUsua, pStCodUsua, out outObject);
                pDataOUT = outObject;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        #region GenerarRMT
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrParam = (object[])pDataIN;
                return com.GenerarRMT(arrParam);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        #region AsignaEmpresa
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrParam = (object[])pDataIN;
                com.AsignaEmpresa(arrParam);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        #region EjecutarSQL
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrParam = (object[])pDataIN;
                object[] objOut;
                int rpta = com.EjecutarSQL(arrParam, out objOut, out pStError);
                pDataOUT = objOut;
                return rpta;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // arrParam is scoped to the try block, so the input is cast again for the retry
                // after reconnecting. Failures of this retried call are not wrapped and escape as
                // WCF exceptions.
                object[] arrParam1 = (object[])pDataIN;
                object[] objOut1;
                int rpta1 = com.EjecutarSQL(arrParam1, out objOut1, out pStError);
                pDataOUT = objOut1;
                return rpta1;
            }
            catch (TimeoutException et)
            {
                // The server may already have run the statement, so it is not run again.
                InicializaServer();
                throw new COMException(et.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        #endregion

        #region IDisposable Members
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close on a faulted WCF channel throws;
                // otherwise Close ends the session gracefully. com keeps its reference afterwards,
                // so a later call fails on the closed channel.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }

                ((IClientChannel)com).Close();
            }
        }
        #endregion

    }
}
