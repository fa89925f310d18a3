/*
 * Declares the COM interface for the non-IAppServer operations of KNmPazys. These operations
 * exchange loosely typed object values, which the class casts to object arrays before calling the
 * service.
 */
using System;
using System.Runtime.InteropServices;

namespace AppServerBridge
{

    [Guid("1856A54D-F92E-48B6-B82D-F1B676CA4050")]
    [ComVisible(true)]
    public interface IKNmPazys
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel they all use.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
            out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int EnviaCorreo(object pDataIn, out object pDataOut, out string pStError);
    }
}
