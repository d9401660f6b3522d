/*
 * Exposes a session-based WCF service to COM clients: each public method casts its object
 * arguments to the arrays the contract needs, forwards the call over the channel in com and turns
 * WCF errors into COMException. A caller runs Set_Appserver to build the channel, then
 * ProgramLogin, whose input is kept so that InicializaServer can rebuild the channel and log in
 * again. EjecutarSQL and every IAppServer method except AS_Execute use that path to retry once
 * after a lost connection. ProgramLogin instead returns a lost connection as a 0 result with error
 * text, and the remaining methods only convert the error.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KactusDiscovery;
using KBpMztemBD.ServiceReference;

namespace KBpMztemBD
{
    /// <summary>
    /// AutoDual publishes the public methods of this class as a dual COM interface, and the ProgId
    /// lets COM clients create it by name; clients registered against this Guid or ProgId stop
    /// working if either changes.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A7E79A6D-3826-41AF-BC8F-BC24EEFD030F")]
    [ProgId("KBpMztemBD.KBpMztem")]
    public class KBpMztem : IKBpMztem, IAppServer, IDisposable
    {
        #region Variables
        /// <summary>
        /// The one channel shared by every method, replaced on each Set_Appserver. It is null until
        /// Set_Appserver runs, so an earlier call hits a NullReferenceException, which the general
        /// catch turns into a COMException. The code casts it to IClientChannel for Abort, Close,
        /// State and OperationTimeout.
        /// </summary>
        private IKBpMztemWCF com;
        #endregion

        /// <summary>
        /// Text appended to the exception type name after a timeout or lost connection: Generic and
        /// the IAppServer methods append it directly, and the other methods put two spaces between
        /// them.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Metodos constructor
        /// <summary>
        /// COM activation needs this public parameterless constructor; it builds no channel, so
        /// Set_Appserver has to be called before anything else.
        /// </summary>
        public KBpMztem() { }
        #endregion

        #region Metodos Privados
        /// <summary>
        /// Rebuilds the WCF channel from the endpoint values stored by Set_Appserver and replays
        /// the login input stored by ProgramLogin. The service contract requires a session, so a
        /// new channel needs a fresh login before any other call. Set_Appserver aborts the old
        /// channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // A login result of 1 counts as failure here, and so does a 0 with error text, which is
            // how ProgramLogin reports a dropped connection. The error text becomes the
            // COMException message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || !String.IsNullOrEmpty(g_Txterror))
            {
                // Thrown inside a caller's catch block, so it ends that method at once: the
                // pending retry never runs, and no other catch of that method sees it.
                throw new COMException(g_Txterror);
            }                       
        }

        #endregion
        #region Implementacion de metodos IKBpMztem

        /// <summary>
        /// Metodo que crea el cliente del WCF.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Kept so that InicializaServer can later build a channel from the same two values.
            g_valueA = valueA;
            g_valueB = valueB;
            // Abort releases the old channel without waiting for the server and also works on a
            // faulted channel, where Close would throw.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IKBpMztemWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Metodo de inicio de sesion segun el programa y el tipo de usuario.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so InicializaServer replays this input even when the
                // call below fails.
                g_data_in = p_data_in;
                // Accepts an object array or null; any other value raises InvalidCastException,
                // which the last catch reports as a COMException.
                Object[] pDataIN = (Object[])p_data_in;
                Object[] pDataOUT;
                int x = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return x;
            }
            catch (FaultException ex)
            {
                // Caught before CommunicationException because FaultException derives from it; in
                // the other order a server fault would be handled as a lost connection.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // A lost connection is returned, not thrown: result 0, the exception text in
                // p_txtError and a boxed 0 instead of an array in p_data_out. No reconnect is
                // tried here.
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
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Metodo generico
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] parametros;
            // DBNull becomes a one-element array holding an empty string, so the service always
            // gets an array. The cast sits before the try, so any other non-array value raises
            // InvalidCastException directly, not as a COMException.
            if (pDataIN is DBNull) { parametros = new Object[1] { "" }; }
            else { parametros = (Object[])pDataIN; }
            try
            {
                Object[] datoscom;
                int x = com.Generic(parametros, out datoscom);
                pDataOUT = datoscom;
                return x;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect here; a lost connection or timeout ends the call.
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                // Any other error, such as a null channel, carries its type name directly before
                // its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Metodo que busca la fecha actual del servidor
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Not retried: a lost connection or timeout reaches the caller as a COMException
                // with the type name, two spaces and Message.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo que actualiza las salidas de un programa dado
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
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo que busca las rutas de un arreglo de programas
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,
            string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array pArrPrograma comes back as a
                // COMException naming InvalidCastException; the service's array is returned
                // through pDataOUT.
                Object[] pDataIN = (Object[])pArrPrograma;
                Object[] pDataOUT1;
                com.BuscarPathProgramaArreglo(pDataIN, pStParams, pStTipUsua, pStCodUsua, out pDataOUT1);
                pDataOUT = pDataOUT1;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo que genera RMT en el servidor
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same cast rule as BuscarPathProgramaArreglo; the service's integer is returned
                // unchanged. AsignaEmpresa below works the same way, with no result.
                Object[] parametros = (Object[])pDataIN;
                return com.GenerarRMT(parametros);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo que asigna la empresa en el servidor
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] parametros = (Object[])pDataIN;
                com.AsignaEmpresa(parametros);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo que ejecuta un SQL en el servidor
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Taken before the first attempt so the timeout branch can measure how long that
            // attempt ran.
            DateTime inicio = DateTime.UtcNow;
            try
            {
                Object[] datosin = (Object[])pDataIN;
                Object[] datosout;
                int x = com.EjecutarSQL(datosin, out datosout, out pStError);
                pDataOUT = datosout;
                return x;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // If the fresh login fails, its COMException leaves here and the statement is not
                // sent again.
                InicializaServer();

                Object[] datosin = (Object[])pDataIN;
                Object[] datosout;
                // This second attempt runs inside the catch block, outside the try, so an
                // exception from it reaches the caller unconverted, not as a COMException. The
                // same input is sent once more, and only once.
                int x = com.EjecutarSQL(datosin, out datosout, out pStError);
                pDataOUT = datosout;
                return x;
            }
            catch (TimeoutException e)
            {
                // Example: with an OperationTimeout of 60 s, a timeout after 5 s is retried, while
                // one after 60 s or more is not.
                TimeSpan espera = DateTime.UtcNow - inicio;
                // Runs before the comparison, so OperationTimeout is read from the new channel. A
                // failed login here ends the call before any elapsed-time check.
                InicializaServer();
                // After a full OperationTimeout the server may already have run the statement, so
                // it is not sent again. A timeout that comes sooner is a dropped connection (Mono
                // reports one so) and is retried like one.
                if (espera >= ((IClientChannel)com).OperationTimeout)
                {
                    throw new COMException(e.GetType().FullName + "  " + this.Message);
                }

                Object[] datosin = (Object[])pDataIN;
                Object[] datosout;
                int x = com.EjecutarSQL(datosin, out datosout, out pStError);
                pDataOUT = datosout;
                return x;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        #region Implementacion de metodos Midas IAppServer

        /// <summary>
        /// Forwards Delta, MaxErrors and OwnerData unchanged, with the same reconnect-and-resend
        /// rules as EjecutarSQL.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DateTime inicio = DateTime.UtcNow;
            try
            {
                Object x = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller gets a null variant
                // instead of an empty one; both retries apply the same rule.
                return (x == null) ? DBNull.Value : x;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();

                Object x = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (x == null) ? DBNull.Value : x;
            }
            catch (TimeoutException e)
            {
                TimeSpan espera = DateTime.UtcNow - inicio;
                InicializaServer();
                // As in EjecutarSQL: a delta the server may already have applied is not sent again.
                if (espera >= ((IClientChannel)com).OperationTimeout)
                {
                    throw new COMException(e.GetType().FullName + this.Message);
                }

                Object x = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (x == null) ? DBNull.Value : x;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments, fetches records and clears Params. Unlike AS_ApplyUpdates,
        /// it retries after any timeout, however long the first attempt ran.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) { CommandText = ""; }
            // With the wrapping below, DBNull reaches the service as a one-element array holding
            // an empty string.
            if (Params is DBNull) { Params = ""; }
            Object[] parametros;
            // A single non-array value is wrapped in a one-element array.
            if (Params is Object[]) { parametros = (Object[])Params; }
            else { parametros = new Object[1]; parametros[0] = Params; }

            try
            {
                // parametros goes by ref, but any values the service writes back are dropped,
                // because every successful path sets Params to an empty string.
                Object x = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return x;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();

                Object x = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return x;
            }
            catch (TimeoutException e)
            {
                // No elapsed-time check: every timeout leads to a reconnect and one more attempt.
                InicializaServer();

                Object x = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return x;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        public object AS_DataRequest(string ProviderName, object Data)
        {            
            Object[] parametros;
            // The cast is before the try, so a non-array value escapes as InvalidCastException.
            if (!(Data is DBNull)) { parametros = (Object[])Data; }
            else { parametros = new Object[1] { "" }; }
            
            try
            {                
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, parametros);               
            }
            catch (TimeoutException e)
            {
                // Timeouts are not retried here; only a lost connection is. AS_GetProviderNames,
                // AS_GetParams and AS_RowRequest follow the same rule.
                throw new COMException(e.GetType().FullName + this.Message);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // The one IAppServer method with no retry. A lost connection becomes a
                // COMException with only the exception text, without type name or Message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region Miembros de IDisposable
        /// <summary>
        /// Close throws on a faulted channel, so a faulted one is aborted instead. Nothing happens
        /// if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
        #endregion
        #region Implementacion de variables 
        /// <summary>
        /// Values from the last Set_Appserver, which InicializaServer replays.
        /// </summary>
        string g_valueA;
        string g_valueB;
        /// <summary>
        /// Input of the last ProgramLogin, replayed on reconnect; it stays null until ProgramLogin
        /// runs.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// These receive the outputs of the replayed login; a non-empty g_Txterror makes
        /// InicializaServer throw.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
