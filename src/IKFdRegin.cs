/*
 * Declares the COM-visible interface, fixed by its GUID, through which COM clients reach the
 * non-Midas operations; the implementing class forwards each call to a WCF channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace KFdReginBD
{
    [GuidAttribute("00E71085-7185-4EBA-9A2E-A2B17A998EE3")]
    [ComVisible(true)]
    public interface IKFdRegin
    {
        /// <summary>
        /// Call this first: it creates the channel that every other method uses.
        /// </summary>
        void Set_Appserver(string server, string port);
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
