/*
 * Tests KNmGenca through its public COM-style members against ServicioKNmGenca hosted inside the
 * test process. xUnit builds a new instance for each test, so the constructor picks a fresh
 * loopback port, opens a host on it and connects a logged-in KNmGenca, and Dispose closes that
 * host. Reiniciar drops every open session while keeping the port, which is how the reconnection
 * tests produce a lost session. Records live in a static dictionary on the server that every host
 * in the process shares, so each test writes to its own provider name.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KNmGencaBD.Tests
{
    /// <summary>
    /// Drives KNmGenca as a COM client does, against the stand-in application server opened in this
    /// process on a free loopback port.
    /// </summary>
    public class KNmGencaTests : IDisposable
    {
        /// <summary>
        /// Part of the COMException message the tests expect when a call fails because its session
        /// was dropped or its reply timed out.
        /// </summary>
        const string SesionVencida = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        int g_puerto;
        ServiceHost g_host;
        KNmGenca g_genca;
        /// <summary>
        /// OwnerData passed by ref to the AS_* calls made through Aplicar, Registros and the
        /// provider tests.
        /// </summary>
        object g_owner;

        public KNmGencaTests()
        {
            // Port 0 lets the operating system choose a free port; the listener is stopped at once
            // so the host can bind that port next.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            g_puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            g_host = KNmGencaWCF.Program.Abrir(g_puerto);
            g_genca = Conectar();
        }

        public void Dispose()
        {
            // Closing the host drops this test's sessions; stored records stay in the server's
            // static dictionary for the tests that follow.
            g_host.Close();
        }

        /// <summary>
        /// Connects and logs in as "ana" at once, as a COM client does: under Mono the server takes
        /// no other session while one that it has accepted has sent nothing.
        /// </summary>
        KNmGenca Conectar()
        {
            object datos;
            string error;
            KNmGenca genca = new KNmGenca();
            genca.Set_Appserver("localhost", g_puerto.ToString());
            Login(genca, "ana", out datos, out error);
            return genca;
        }

        int Login(KNmGenca pGenca, string pUsuario, out object pDatos, out string pError)
        {
            // The server reads only the first element as the user name; an empty one makes it
            // return 1 with "Usuario no informado".
            return pGenca.ProgramLogin(new object[] { pUsuario, "secreto" }, out pDatos, out pError);
        }

        /// <summary>
        /// Closes and reopens the server: the sessions open before it are dropped.
        /// </summary>
        void Reiniciar()
        {
            // Per-session server state (user and company) is lost; the same port is reused so the
            // address g_genca was given stays valid.
            g_host.Close();
            g_host = KNmGencaWCF.Program.Abrir(g_puerto);
        }

        object Aplicar(string pProveedor, params byte[] pDelta)
        {
            int errores;
            // pDelta is a params array, so Aplicar("Empleados", 1, 2) sends the two-byte delta {1,
            // 2}, which the server stores as one record.
            object resultado = g_genca.AS_ApplyUpdates(pProveedor, pDelta, 0, out errores, ref g_owner);
            Assert.Equal(0, errores);
            return resultado;
        }

        object Registros(string pProveedor, out int pRecibidos)
        {
            object parametros = new object[] { "p" };
            // Count -1 asks for every record; the server concatenates all stored deltas into one
            // byte array, and RecsOut counts deltas, not bytes.
            return g_genca.AS_GetRecords(pProveedor, -1, out pRecibidos, 0, "", ref parametros, ref g_owner);
        }

        static string Consola(Action pAccion)
        {
            // The server runs in this process, so its Console.WriteLine output lands in this
            // writer; the finally block restores the previous writer even when the call throws.
            TextWriter anterior = Console.Out;
            StringWriter salida = new StringWriter();
            Console.SetOut(salida);
            try
            {
                pAccion();
            }
            finally
            {
                Console.SetOut(anterior);
            }
            return salida.ToString();
        }

        [Fact]
        public void ProgramLogin_DevuelveUsuarioYFecha_YElTextoDeUnLoginRechazado()
        {
            object datos;
            string error;
            Assert.Equal(0, Login(g_genca, "ana", out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
            Assert.IsType<DateTime>(((object[])datos)[1]);

            // An empty user name is rejected with return code 1 and the server's text in the error
            // out parameter.
            Assert.Equal(1, Login(g_genca, "", out datos, out error));
            Assert.Equal("Usuario no informado", error);
        }

        [Fact]
        public void Generic_DevuelveLosDatosDelServidor()
        {
            object datos;
            Assert.Equal(0, g_genca.Generic(new object[] { "a", 7 }, out datos));
            Assert.Equal(new object[] { "a", 7 }, (object[])datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            // Both dates come from the same machine clock, so a one-second margin on each side
            // absorbs the round trip.
            DateTime antes = DateTime.Now.AddSeconds(-1);
            Assert.InRange(g_genca.BuscarFechaServidor(), antes, DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            Assert.Contains("NM001", Consola(() => g_genca.ActualizarSalidas("NM001")));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnPathPorPrograma()
        {
            object datos;
            g_genca.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-e 1", "A", "ana", out datos);
            // Each entry is "programas/" + name + ".exe " + the params string, in input order.
            Assert.Equal(new object[] { "programas/NM001.exe -e 1", "programas/NM002.exe -e 1" }, (object[])datos);
        }

        [Fact]
        public void GenerarRMT_DevuelveLaRespuestaDelServidor()
        {
            // The server answers with the array's length, here 3.
            Assert.Equal(3, g_genca.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_SeVeEnEjecutarSQL()
        {
            object datos;
            string error;
            // The company is kept per session, and EjecutarSQL returns it as its third element
            // after the statement and the user.
            g_genca.AsignaEmpresa(new object[] { "EMP01" });
            g_genca.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error);
            Assert.Equal("EMP01", ((object[])datos)[2]);
        }

        [Fact]
        public void EjecutarSQL_DevuelveLaRespuesta_OElErrorDelServidor()
        {
            object datos;
            string error;
            Assert.Equal(0, g_genca.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            // "ana" comes from Conectar's login; the company is null because this session never
            // called AsignaEmpresa.
            Assert.Equal(new object[] { "SELECT 1", "ana", null }, (object[])datos);

            Assert.Equal(1, g_genca.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("Sentencia SQL vacia", error);
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaLosRegistrosQueDevuelveAS_GetRecords()
        {
            // Two deltas, {1, 2} then {3}: AS_GetRecords joins them into {1, 2, 3} and reports 2
            // records.
            Aplicar("Empleados", 1, 2);
            Aplicar("Empleados", 3);
            int recibidos;
            Assert.Equal(new byte[] { 1, 2, 3 }, Registros("Empleados", out recibidos));
            Assert.Equal(2, recibidos);

            // The server holds the delta past the reply's timeout: it is applied once, not retried.
            object candado = typeof(KNmGencaWCF.ServicioKNmGenca).GetField("g_registros", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Reflection reaches the server's static lock object and the client's private channel
            // field, so the reply timeout can be cut to 1 second while another thread holds the
            // lock for 2 seconds.
            IContextChannel canal = (IContextChannel)typeof(KNmGenca).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g_genca);
            canal.OperationTimeout = TimeSpan.FromSeconds(1);
            ManualResetEvent tomado = new ManualResetEvent(false);
            Thread ocupado = new Thread(() => { lock (candado) { tomado.Set(); Thread.Sleep(2000); } });
            ocupado.Start();
            // Waiting for the event ensures the lock is already held when the call starts, so the
            // server blocks past the 1-second timeout.
            tomado.WaitOne();
            Assert.Contains(SesionVencida, Assert.Throws<COMException>(() => Aplicar("Empleados", 4)).Message);
            ocupado.Join();
            // Once the lock is released the server applies delta {4}; getting {1, 2, 3, 4} with no
            // second 4 shows the client did not resend it.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Registros("Empleados", out recibidos));
        }

        [Fact]
        public void AS_DataRequest_DevuelveLaRespuestaDelServidor()
        {
            Aplicar("Datos", 1);
            // The server faults for a provider with no record, hence the Aplicar first; it then
            // joins Data with commas.
            Assert.Equal("a,b", g_genca.AS_DataRequest("Datos", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_GetProviderNames_NombraLosProveedores()
        {
            Aplicar("Nombres", 1);
            // Other tests' providers share the static dictionary, so the name list is checked for
            // membership, not equality.
            Assert.Contains("Nombres", ((string)g_genca.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetParams_DevuelveLaRespuestaDelServidor()
        {
            Aplicar("Parametros", 1);
            Aplicar("Parametros", 2);
            // AS_GetParams answers with the provider's record count: two deltas give 2.
            Assert.Equal(2, g_genca.AS_GetParams("Parametros", ref g_owner));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaRespuestaDelServidor()
        {
            Aplicar("Filas", 1);
            Assert.Equal("fila", g_genca.AS_RowRequest("Filas", "fila", 0, ref g_owner));
        }

        [Fact]
        public void AS_Execute_LlegaAlServidor()
        {
            // The provider must exist or AS_Execute faults; the server prints the command text,
            // which Consola captures.
            Aplicar("Ejecutar", 1);
            object parametros = null;
            Assert.Contains("UPDATE EMPLEADOS", Consola(() => g_genca.AS_Execute("Ejecutar", "UPDATE EMPLEADOS", ref parametros, ref g_owner)));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            g_genca.Dispose();
            // After Dispose the closed channel makes any further call fail as a COMException.
            Assert.Throws<COMException>(() => g_genca.BuscarFechaServidor());
        }

        [Fact]
        public void FaultException_LlegaComoCOMExceptionConSuMensaje()
        {
            // An unknown provider makes the server throw FaultException; the client raises it as a
            // COMException carrying the fault's message unchanged.
            COMException ex = Assert.Throws<COMException>(() => g_genca.AS_GetParams("Desconocido", ref g_owner));
            Assert.Equal("Proveedor desconocido: Desconocido", ex.Message);
        }

        [Fact]
        public void Reconexion_RepiteElUltimoLoginYReintenta()
        {
            object datos;
            string error;
            int recibidos;
            // Under Mono a dropped session is a timeout: EjecutarSQL reconnects and logs in again,
            // but does not run the statement a second time.
            Reiniciar();
            // The first call after the restart fails with the expired-session text; the second
            // runs on a new session that has replayed the last login, so the user is "ana" again.
            Assert.Contains(SesionVencida, Assert.Throws<COMException>(() => g_genca.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error)).Message);
            Assert.Equal(0, g_genca.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal("ana", ((object[])datos)[1]);

            Aplicar("Reconexion", 4);
            Reiniciar();
            // Records survive the restart in the static dictionary, and AS_GetRecords is expected
            // to succeed straight after it, unlike EjecutarSQL.
            Assert.Equal(new byte[] { 4 }, Registros("Reconexion", out recibidos));

            // A rejected login still becomes the one replayed: after the next restart the replay
            // fails and its text "Usuario no informado" becomes the COMException message.
            Login(g_genca, "", out datos, out error);
            Reiniciar();
            COMException ex = Assert.Throws<COMException>(() => g_genca.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal("Usuario no informado", ex.Message);
        }

        [Fact]
        public void SesionCaida_SinReintento_DaElTextoDeSesionVencida()
        {
            object datos;
            string error;
            object nada = null;
            Action<KNmGenca>[] llamadas =
            {
                g => g.AS_DataRequest("P", new object[] { "a" }),
                g => g.AS_GetProviderNames(),
                g => g.AS_GetParams("P", ref nada),
                g => g.AS_RowRequest("P", "fila", 0, ref nada),
                g => g.AS_Execute("P", "UPDATE", ref nada, ref nada),
                g => g.Generic(new object[] { "a" }, out datos),
                g => g.BuscarFechaServidor(),
                g => g.ActualizarSalidas("NM001"),
                g => g.BuscarPathProgramaArreglo(new object[] { "NM001" }, "", "A", "ana", out datos),
                g => g.GenerarRMT(new object[] { 1 }),
                g => g.AsignaEmpresa(new object[] { "EMP01" }),
            };
            // Each call gets a new connection and a restart, so every member meets a freshly
            // dropped session rather than one already reconnected by the previous call.
            foreach (Action<KNmGenca> llamada in llamadas)
            {
                g_genca = Conectar();
                Reiniciar();
                COMException ex = Assert.Throws<COMException>(() => llamada(g_genca));
                Assert.Contains(SesionVencida, ex.Message);
            }
            g_genca = Conectar();
            Reiniciar();
            // ProgramLogin on a dropped session does not throw: it returns 1, sets pDatos to 0 and
            // fills the error text.
            Assert.Equal(1, Login(g_genca, "ana", out datos, out error));
            Assert.Equal(0, datos);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void DBNullYNull_SeEnvianComoTextoVacio()
        {
            object datos;
            int recibidos;
            // DBNull.Value in place of the input array reaches the server as the one-element array
            // {""}, which Generic echoes back.
            g_genca.Generic(DBNull.Value, out datos);
            Assert.Equal(new object[] { "" }, (object[])datos);

            // The server returns null from AS_ApplyUpdates; the client hands it on as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, Aplicar("Nulos", 5));
            // A DBNull Data likewise yields "" from the server's comma join.
            Assert.Equal("", g_genca.AS_DataRequest("Nulos", DBNull.Value));

            object parametros = DBNull.Value;
            Assert.Equal(new byte[] { 5 }, g_genca.AS_GetRecords("Nulos", -1, out recibidos, 0, null, ref parametros, ref g_owner));
            // A DBNull Params goes out as text and comes back through the ref parameter as "".
            Assert.Equal("", parametros);
        }
    }
}
