// Does what a COM client does with KNmGencaBD.KNmGenca: creates it, points it at the application
// server, logs in and makes a few calls. Arguments: host port user password.
using System;
using System.Text;
using KNmGencaBD;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            KNmGenca genca = new KNmGenca();
            genca.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            int resultado = genca.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + resultado + " " + string.Join(" | ", (object[])datos));

            Console.WriteLine("BuscarFechaServidor: " + genca.BuscarFechaServidor());

            int errores;
            object owner = null;
            genca.AS_ApplyUpdates("Empleados", Encoding.UTF8.GetBytes("registro de " + args[2]), 0, out errores, ref owner);
            int recibidos;
            object parametros = DBNull.Value;
            byte[] registros = (byte[])genca.AS_GetRecords("Empleados", -1, out recibidos, 0, null, ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + recibidos + " " + Encoding.UTF8.GetString(registros));

            resultado = genca.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out datos, out error);
            Console.WriteLine("EjecutarSQL: " + resultado + " " + string.Join(" | ", (object[])datos));

            genca.Dispose();
        }
    }
}
