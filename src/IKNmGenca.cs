/*
 * Declares the COM-visible contract, under a fixed GUID, for the proxy: server selection, login,
 * generic and SQL calls, server date lookup and company assignment. Arguments and outputs are
 * loosely typed objects that COM clients pass as variants.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmGencaBD
{
    [Guid("3884C2C9-B4F8-4EBF-A1FD-DCFFB765F11A"), ComVisible(true)]
    public interface IKNmGenca
    {
            void Set_Appserver(string pServidor, string pPuerto);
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
