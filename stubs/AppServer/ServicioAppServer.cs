// Stand-in for the Kactus app server: the answers of IAppServerService for one session. Each answer comes from
// what the call brought or what an earlier call kept; providers' data are kept in a store shared by the server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AppServer
{
    public class ServicioAppServer : IAppServerService
    {
        private readonly Dictionary<string, object> almacen;
        private bool logueado;

        public ServicioAppServer(Dictionary<string, object> pAlmacen)
        {
            almacen = pAlmacen;
        }

        public object Invoca(MethodInfo pMetodo, object[] pArgs)
        {
            if (!logueado && pMetodo.Name != nameof(ProgramLogin))
            {
                throw new InvalidOperationException("La sesion no ha ingresado: llame primero a ProgramLogin");
            }
            try
            {
                return pMetodo.Invoke(this, pArgs);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length == 0 || pDataIN[0] == null || pDataIN[0].Equals(""))
            {
                pStError = "Usuario no valido: los datos de ingreso estan vacios";
                return 1;
            }
            logueado = true;
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        /// <summary>
        /// A MIDAS provider applies the delta to its dataset and returns a packet of the records
        /// that failed. Here AS_ApplyUpdates only stores the delta, and AS_GetRecords returns that
        /// delta whole, with RecsOut set to the number of Params rather than the number of records
        /// sent.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (almacen)
            {
                almacen[ProviderName] = Delta;
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Params == null ? 0 : Params.Length;
            lock (almacen)
            {
                return almacen.GetValueOrDefault(ProviderName);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            lock (almacen)
            {
                return almacen.Keys.Cast<object>().ToArray();
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return new object[] { ProviderName };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            return Generic(pDataIN, out pDataOUT);
        }

        public int EnviaCorreo(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pStError = "";
            return Generic(pDataIn, out pDataOut);
        }
    }
}
