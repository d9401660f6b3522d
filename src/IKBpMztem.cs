/*
 * Declares the COM interface of KBpMztem: the same operations as the WCF service contract, with
 * arrays typed as object so COM clients can pass variants.
 */
using System;
using System.Runtime.InteropServices;

namespace KBpMztemBD
{
    [ComVisible(true)]
    [Guid("7B1F4235-5499-4497-BED3-D1506339C841")]
    public interface IKBpMztem
    {        
        /// <summary>
        /// Must be called first, because it creates the channel that every other method uses.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);        
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,
            string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
