// Stand-in for the application server behind IKNmGencaWCF, which can't be had here. Every answer is
// computed from the call's input; each session holds its user and company, and the records are
// byte[] data packets kept in memory per provider, shared by all sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmGencaBD.ServiceReference;

namespace KNmGencaWCF
{
    /// <summary>
    /// Under Mono a FaultException thrown here reaches the client with its own message only when
    /// exception details are included in faults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServicioKNmGenca : IKNmGencaWCF
    {
        static readonly Dictionary<string, List<byte[]>> g_registros = new Dictionary<string, List<byte[]>>();

        string g_usuario;
        object g_empresa;

        /// <summary>
        /// The provider's records; a provider is known once it holds a record. A caller that reads
        /// the list holds the lock around it.
        /// </summary>
        static List<byte[]> Registros(string pProveedor)
        {
            lock (g_registros)
            {
                if (!g_registros.ContainsKey(pProveedor))
                {
                    throw new System.ServiceModel.FaultException("Proveedor desconocido: " + pProveedor);
                }
                return g_registros[pProveedor];
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (g_registros)
            {
                if (!g_registros.ContainsKey(ProviderName))
                {
                    g_registros[ProviderName] = new List<byte[]>();
                }
                g_registros[ProviderName].Add((byte[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (g_registros)
            {
                List<byte[]> registros = Registros(ProviderName);
                List<byte[]> salida = (Count == -1) ? registros : registros.Take(Count).ToList();
                RecsOut = salida.Count;
                return salida.SelectMany(r => r).ToArray();
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registros(ProviderName);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            lock (g_registros)
            {
                return string.Join(",", g_registros.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (g_registros)
            {
                return Registros(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registros(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registros(ProviderName);
            Console.WriteLine("AS_Execute " + ProviderName + ": " + CommandText);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = (pDataIN != null && pDataIN.Length > 0) ? pDataIN[0] as string : null;
            pDataOUT = null;
            if (string.IsNullOrEmpty(usuario))
            {
                pStError = "Usuario no informado";
                return 1;
            }
            g_usuario = usuario;
            pStError = "";
            pDataOUT = new object[] { usuario, DateTime.Now };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("ActualizarSalidas " + g_usuario + ": " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)("programas/" + p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            g_empresa = pDataIN[0];
            Console.WriteLine("AsignaEmpresa " + g_usuario + ": " + g_empresa);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sql = pDataIN[0] as string;
            pDataOUT = null;
            if (string.IsNullOrEmpty(sql))
            {
                pStError = "Sentencia SQL vacia";
                return 1;
            }
            pStError = "";
            pDataOUT = new object[] { sql, g_usuario, g_empresa };
            return 0;
        }
    }
}
