/*
 * Declares the COM-visible contract, with a fixed interface Guid, through which COM clients call
 * the server operations that KAcPrere forwards over WCF.
 */
using System;
using System.Runtime.InteropServices;

namespace KAcPrereBD
{
    [Guid("1A34A69D-5E60-4DA2-B543-B41F9D3D9EE8")]
    [ComVisible(true)]
    public interface IKAcPrere
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Arrays cross COM as plain object here, and KAcPrere casts them to object[] before
        /// forwarding.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
