/*
 * Exposes a service client to COM callers by forwarding each call to a WCF channel that requires a
 * session. Each method casts the caller's loose object arguments to the object[] shapes the
 * contract expects and passes results back. Every failure is turned into a COMException.
 * Set_Appserver must run first, because it creates the channel and stores the host and port.
 * ProgramLogin stores the login input, so that on a communication or timeout failure some methods
 * can rebuild the channel, replay that login and retry once.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using Midas;
using System.ServiceModel;
using System.Windows;


namespace KNmPalmsBD
{
    #region IKNmPalms Interface


    /// <summary>
    /// COM-visible contract that the class below implements. It carries the non-provider operations
    /// a COM client can call directly, with loosely typed object parameters that the class casts to
    /// arrays.
    /// </summary>
    [ComVisible(true),Guid("06C2329F-E9EA-4D7E-80C1-B004CC8B76F3")]
    public interface IKNmPalms
    {
        void Set_Appserver(string host, string port);


        /// <summary>
        /// Returns the service's result. It returns 1, with error text, when the service cannot be
        /// reached or the call times out.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);


        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// pArrPrograma must hold an object[], because the implementation casts it before
        /// forwarding.
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    #endregion


    /// <summary>
    /// COM clients create instances by ProgId. AutoDual exposes the class members for both early
    /// and late binding. Each instance owns one service channel and one stored login.
    /// </summary>
    [ProgId("KNmPalmsBD.KNmPalms"), ClassInterface(ClassInterfaceType.AutoDual),
       GuidAttribute("B0856060-12D9-4A5B-AF3E-E2D80EF454AD"), ComVisible(true)]
    public class KNmPalms : IKNmPalms, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so any forwarding call made before it fails and surfaces
        /// as a COMException through the general catch. It is replaced whenever the channel is
        /// rebuilt.
        /// </summary>
        ServiceReference.IKNmPalmsWCF com;
        /// <summary>
        /// Last input given to ProgramLogin. InicializaServer replays it to reopen the server
        /// session on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the outputs of a replayed login, which are not returned to any caller.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from a replayed login. It becomes the COMException message when the replay
        /// fails.
        /// </summary>
        private string g_Txterror;
        private string g_host;
        private string g_port;
        /// <summary>
        /// Appended after the exception type name in the COMException raised for communication or
        /// timeout failures that are not retried.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Does no setup. Callers must call Set_Appserver and then ProgramLogin before using the
        /// provider methods.
        /// </summary>
        public KNmPalms()
        {
        }


        /// <summary>
        /// Rebuilds the channel from the stored host and port and replays the stored login. The new
        /// session then matches the one the failed channel held. Any COMException thrown here goes
        /// straight out of the calling catch block.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            // ProgramLogin itself turns communication and timeout failures into a result of 1, so
            // the check below covers them as well as a refused login.
            int int_err = ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror);
            // A result of 1 means the replayed login was refused or did not reach the server. The
            // retry is abandoned and the error text goes to the client.
            if (int_err == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The two values are stored so that InicializaServer can rebuild the channel after a
        /// failure. Each call aborts the previous channel before replacing it.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Abort, unlike Close, does not wait on or throw from a faulted channel.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<ServiceReference.IKNmPalmsWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #region IAppServer Members

        /// <summary>
        /// Forwards the update to the server. A CommunicationException or TimeoutException triggers
        /// one rebuild and one retry. A failure inside the retry is not caught here and reaches the
        /// caller as thrown.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            object ResultDataSet;
            try
            {
                
                ResultDataSet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ResultDataSet == null)
                {
                    //Para los elementos que no retornen un dataset definir como nulo para no tener
                    //problemas con el COM
                    return DBNull.Value;
                }

                return ResultDataSet;
            }

            catch (FaultException wcf)
            {
                //manejo excepciones WCF
                throw new COMException(wcf.Message);
            }
            catch (CommunicationException commException)
            {
                // The retry sends the same Delta and OwnerData values to a fresh session.
                InicializaServer();
                ResultDataSet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ResultDataSet == null)
                {
                    //Para los elementos que no retornen un dataset definir como nulo para no tener
                    //problemas con el COM
                    return DBNull.Value;
                }

                return ResultDataSet;
            }
            catch (TimeoutException timeoutException)
            {
                InicializaServer();
                ResultDataSet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ResultDataSet == null)
                {
                    //Para los elementos que no retornen un dataset definir como nulo para no tener
                    //problemas con el COM
                    return DBNull.Value;
                }

                return ResultDataSet;               
            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.GetType().FullName + e.Message);

            }

        }

        /// <summary>
        /// Normalises Params into the object[] the contract requires. DBNull becomes a one-element
        /// array holding an empty string, an object[] is passed as is, and any other value is
        /// wrapped. For example, Params = 5 is sent as {5}. Communication and timeout failures are
        /// retried once after a rebuild.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
  
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";            
            if (Params is DBNull) Params = "";
            object[] q;
            if (Params is object[])
            {
                q = (object[])Params;
                
            }
            else
            {
                q = new object[1];
                q[0] = Params;
              
            }

           object ResultDataSet;
            
            try
            {
                ResultDataSet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref q, ref OwnerData);
                                                
                // The array the server may have changed through ref q is not copied back. The
                // caller always gets an empty string in Params.
                Params = "";
                return ResultDataSet;
            }
            catch (FaultException wcf)
            {
                throw new COMException(wcf.Message);
            }
            catch (CommunicationException commException)
            {
                // q is reused, so the retry sends the same parameter array.
                InicializaServer();
                ResultDataSet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref q, ref OwnerData);

                Params = "";
                return ResultDataSet;

            }
            catch (TimeoutException timeoutException)
            {
                InicializaServer();
                ResultDataSet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref q, ref OwnerData);

                Params = "";
                return ResultDataSet;
 
            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.GetType().FullName + e.Message);


            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. Any other value makes the cast throw
        /// InvalidCastException before the try block, so it is not wrapped in a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] q;
            if (!(Data is System.DBNull))
            {
                q = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                q = new object[1];
                q[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, q);
            }
            catch(FaultException wcf)
            {
                throw new COMException(wcf.Message);
            }
            catch (CommunicationException commException)
            {
                // Only communication failures are retried here. A timeout ends the call with the
                // inactivity message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, q);

            }
            catch (TimeoutException timeoutException)
            {                
                throw new COMException(timeoutException.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.GetType().FullName + e.Message);


            }
            
        }

        /// <summary>
        /// Same handling as AS_DataRequest: one reconnect and retry on a communication failure, and
        /// no retry on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException wcf)
            {
                throw new COMException(wcf.Message);
            }
            catch (CommunicationException commException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();

            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + Message);
                
            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.GetType().FullName + e.Message);


            }
        }

        /// <summary>
        /// OwnerData passes by ref to the server, and the retry sends the caller's current value
        /// again.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException wcf)
            {
                throw new COMException(wcf.Message);
            }
            catch (CommunicationException commException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.GetType().FullName + e.Message);

            }
        }

        /// <summary>
        /// Row is forwarded without conversion, and the retry rules match AS_GetProviderNames.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException wcf)
            {
                throw new COMException(wcf.Message);
            }
            catch (CommunicationException commException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.GetType().FullName + e.Message);

            }
        }

        /// <summary>
        /// Unlike the other provider methods, a communication failure here is not retried. It is
        /// reported with the exception's own message. Params and OwnerData come back as the server
        /// set them.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException wcf)
            {
                throw new COMException(wcf.Message);
            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.Message);

            }
            catch (TimeoutException timeoutException)
            {

                throw new COMException(timeoutException.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.GetType().FullName+e.Message);

            }



        }

        #endregion

        /// <summary>
        /// Keeps the login input for later replays, calls the server and returns its result with
        /// the output array passed back as an object. Communication and timeout failures are not
        /// thrown: they return 1, with p_data_out set to a boxed 0 and the exception message as
        /// error text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            int intRes;
            try
            {
                // Stored before the call, so the input is kept even when this login fails.
                this.g_data_in = p_data_in;

                object[] p_data_out_aux;
                // A p_data_in that is not an object[] throws InvalidCastException inside the try.
                // The general catch then reports it with its message only, without the type name.
                intRes = com.ProgramLogin((object[])p_data_in, out p_data_out_aux, out p_txtError);
                p_data_out = p_data_out_aux;
                return intRes;
            }
            catch (FaultException wcf)
            {
                throw new COMException(wcf.Message);
            }
            catch (CommunicationException commException)
            {

                p_data_out = 0;
                p_txtError = commException.Message;
                return 1;

            }
            catch (TimeoutException timeoutException)
            {
                p_data_out = 0;
                p_txtError = timeoutException.Message;
                return 1;

            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.Message);

            }

        }
        
        /// <summary>
        /// DBNull input is sent as a one-element array holding an empty string. Other input must be
        /// an object[], because the cast at the else branch runs outside the try. There is no
        /// retry: communication and timeout failures end with the type name and the inactivity
        /// message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] aParametrosExec;

            if (pDataIN is System.DBNull)
            {
                aParametrosExec = new object[1];
                aParametrosExec[0] = "";
            }
            else
            {                
                aParametrosExec = (object[])pDataIN;
            }
            try
            {
                object[] pDataOUTTemp;
                int ret= com.Generic(aParametrosExec, out pDataOUTTemp);
                pDataOUT = pDataOUTTemp;
                return ret;
                
            }
            catch (FaultException wcf)
            {
                //manejo excepciones WCF
                throw new COMException(wcf.Message);


            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.GetType().FullName + Message);


            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.GetType().FullName + e.Message);

            }

        }
        
        /// <summary>
        /// Passes the server's DateTime through. Each error message separates the type name from
        /// the text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
                
            }
            catch (FaultException wcf)
            {
              //manejo excepciones WCF
                throw new COMException(wcf.Message);


            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.GetType().FullName + "  " + Message);


            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + "  " + Message);

            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        /// <summary>
        /// Forwards the code without a retry. Every failure becomes a COMException.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {

            try
            {
                com.ActualizarSalidas(pStCodProg);

            }

            catch (FaultException wcf)
            {
                throw new COMException(wcf.Message);
            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.GetType().FullName + "  " + Message);
                
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + "  " + Message);
                
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }
                        
        }
        
        /// <summary>
        /// The cast of pArrPrograma sits inside the try, so a value that is not an object[] becomes
        /// a COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            
            try
            {
                object[] pDataOUTTemp;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTTemp);
                pDataOUT = pDataOUTTemp;

            }
            catch (FaultException wcf)
            {
                throw new COMException(wcf.Message);

            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.GetType().FullName + "  " + Message);


            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + "  " + Message);

            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        /// <summary>
        /// Returns the server's int unchanged, and as in the methods around it there is no
        /// reconnect.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {

            try
            {
                return com.GenerarRMT((object[])pDataIN);

            }

            catch (FaultException wcf)
            {
                //manejo excepciones WCF
                throw new COMException(wcf.Message);


            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.GetType().FullName + "  " + Message);


            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + "  " + Message);

            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        /// <summary>
        /// Same forwarding and error wrapping as GenerarRMT, with no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                com.AsignaEmpresa((object[])pDataIN);

            }

            catch (FaultException wcf)
            {
                //manejo excepciones WCF
                throw new COMException(wcf.Message);


            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.GetType().FullName + "  " + Message);


            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + "  " + Message);

            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        
        /// <summary>
        /// The cast runs inside the try, so bad input becomes a COMException. Communication and
        /// timeout failures rebuild the channel and retry once. The retry casts again, and any
        /// failure in it is not caught here.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            object[] aParametrosExec;
            object[] pDataOUTTemp;
            int ret;
            try
            {

                aParametrosExec = (object[])pDataIN;

               ret =  com.EjecutarSQL(aParametrosExec, out pDataOUTTemp, out pStError);
               pDataOUT = pDataOUTTemp;
               return ret;

            }
            catch (FaultException wcf)
            {
                //manejo excepciones WCF
                throw new COMException(wcf.Message);


            }
            catch (CommunicationException commException)
            {
                // If the replayed login fails, InicializaServer throws a COMException and the SQL
                // call is not resent.
                InicializaServer();
                aParametrosExec = (object[])pDataIN;

                ret = com.EjecutarSQL(aParametrosExec, out pDataOUTTemp, out pStError);
                pDataOUT = pDataOUTTemp;
                return ret;


            }
            catch (TimeoutException timeoutException)
            {
                InicializaServer();
                aParametrosExec = (object[])pDataIN;

                ret = com.EjecutarSQL(aParametrosExec, out pDataOUTTemp, out pStError);
                pDataOUT = pDataOUTTemp;
                return ret;
            }
            catch (Exception e)
            {
                //manejo excepciones WCF
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// Closes the channel. A faulted channel is aborted instead, because Close on a faulted WCF
        /// channel throws. com keeps its reference afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }

                ((IClientChannel)com).Close();
            }
        }

   }
}
