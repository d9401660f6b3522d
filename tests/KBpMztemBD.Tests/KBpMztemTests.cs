using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KBpMztemBD.Tests
{
    /// <summary>
    /// Abre el servidor de aplicaciones sustituto, como lo hace su Main, en un puerto libre.
    /// </summary>
    public class Host : IDisposable
    {
        public readonly string Puerto;
        /// <summary>
        /// This is writable so that a test that closes the host itself can store a new one here.
        /// Dispose closes whichever host it holds at the end.
        /// </summary>
        public ServiceHost Servidor;

        public Host()
        {
            // Binding to port 0 lets the system pick an unused port, and the listener is stopped
            // right after reading it so the service host can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Servidor = AppServer.Servidor.Abrir(Puerto);
        }

        /// <summary>
        /// Cierra el host y abre otro en el mismo puerto: las sesiones abiertas se caen.
        /// </summary>
        public void Reabrir()
        {
            // Closing the host ends every server session, and the new host starts sessions that
            // have no logged-in user.
            Servidor.Close();
            Servidor = AppServer.Servidor.Abrir(Puerto);
        }

        public void Dispose()
        {
            Servidor.Close();
        }
    }

    public class KBpMztemTests : IClassFixture<Host>
    {
        readonly Host host;
        /// <summary>
        /// These fields are targets for out and ref arguments, and xUnit makes a new test instance
        /// for each test, so they start empty each time.
        /// </summary>
        object datos;
        object owner;
        string error;
        int n;

        public KBpMztemTests(Host host)
        {
            this.host = host;
        }

        /// <summary>
        /// With login true it asserts that ADMIN/ADMIN is accepted, which also overwrites datos and
        /// error.
        /// </summary>
        KBpMztem Conectado(bool login = true)
        {
            KBpMztem kb = new KBpMztem();
            kb.Set_Appserver("localhost", host.Puerto);
            if (login)
            {
                Assert.Equal(0, kb.ProgramLogin(new object[] { "ADMIN", "ADMIN" }, out datos, out error));
            }
            return kb;
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElError()
        {
            KBpMztem kb = Conectado(false);
            Assert.Equal(0, kb.ProgramLogin(new object[] { "ADMIN", "ADMIN" }, out datos, out error));
            Assert.Equal(new object[] { "ADMIN", "Administrador" }, datos);
            Assert.Equal(1, kb.ProgramLogin(new object[] { "ADMIN", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void Generic_DevuelveLosValoresYSuCantidad()
        {
            KBpMztem kb = Conectado();
            Assert.Equal(2, kb.Generic(new object[] { "a", 5 }, out datos));
            Assert.Equal(new object[] { "a", 5 }, datos);
            // DBNull.Value is passed instead of an array, and the test expects a single
            // empty-string value to arrive, so the count is 1.
            Assert.Equal(1, kb.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Assert.InRange(Conectado().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_GuardaElProgramaYElUsuario()
        {
            KBpMztem kb = Conectado();
            kb.ActualizarSalidas("CONTAB");
            Assert.Equal(0, kb.EjecutarSQL(new object[] { "SELECT PROGRAMA, USUARIO FROM SALIDAS" }, out datos, out error));
            // Contains is used rather than Equal because SALIDAS may already hold other rows in
            // the shared database, and each row comes back as its columns joined by '|'.
            Assert.Contains("CONTAB|ADMIN", (object[])datos);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLasRutas()
        {
            // NADA has no PROGRAMAS row, so its path comes back as an empty string in the same
            // position.
            Conectado().BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB", "NADA" }, "", "", "", out datos);
            Assert.Equal(new object[] { @"C:\Programas\Nomina.exe", @"C:\Programas\Contab.exe", "" }, datos);
        }

        [Fact]
        public void GenerarRMT_GuardaLaEmpresaAsignadaYLosValores()
        {
            KBpMztem kb = Conectado();
            kb.AsignaEmpresa(new object[] { "EMP01" });
            // The server stores the values joined as a|7 next to EMP01, and EjecutarSQL joins the
            // two columns with '|' again, giving EMP01|a|7.
            int id = kb.GenerarRMT(new object[] { "a", 7 });
            kb.EjecutarSQL(new object[] { "SELECT EMPRESA, DATOS FROM RMT WHERE rowid = " + id }, out datos, out error);
            Assert.Equal(new object[] { "EMP01|a|7" }, datos);
        }

        [Fact]
        public void EjecutarSQL_DevuelveLasFilasOElErrorDeLaBase()
        {
            KBpMztem kb = Conectado();
            Assert.Equal(0, kb.EjecutarSQL(new object[] { "SELECT CODIGO FROM PROGRAMAS ORDER BY CODIGO" }, out datos, out error));
            Assert.Equal(new object[] { "CONTAB", "NOMINA", "PERSON" }, datos);
            // A query on a missing table must give 1, the SQLite message in error and an empty
            // datos.
            Assert.Equal(1, kb.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out datos, out error));
            Assert.Contains("no such table: NADA", error);
            Assert.Empty((object[])datos);
        }

        [Fact]
        public void Midas_LeeLosProveedores()
        {
            KBpMztem kb = Conectado();
            Assert.Contains("EMPLEADOS", ((string)kb.AS_GetProviderNames()).Split(';'));
            object prm = DBNull.Value;
            // A null CommandText and DBNull Params are expected to read the whole table, cut to 2
            // rows, and to leave prm as an empty string.
            Assert.Equal("1|Ana Perez\n2|Luis Gomez", kb.AS_GetRecords("EMPLEADOS", 2, out n, 0, null, ref prm, ref owner));
            Assert.Equal(2, n);
            Assert.Equal("", prm);
            Assert.Equal("CODIGO;NOMBRE", kb.AS_GetParams("EMPLEADOS", ref owner));
            Assert.Equal("2|Luis Gomez", kb.AS_RowRequest("EMPLEADOS", 2, 0, ref owner));
            Assert.Equal("a|1", kb.AS_DataRequest("EMPLEADOS", new object[] { "a", 1 }));
            Assert.Equal("", kb.AS_DataRequest("EMPLEADOS", DBNull.Value));
        }

        [Fact]
        public void Midas_ApplyUpdatesYExecuteCambianLosProveedores()
        {
            KBpMztem kb = Conectado();
            // The delta holds one row per line with fields split by '|', and a run without errors
            // is expected to give DBNull.Value.
            Assert.Equal(DBNull.Value, kb.AS_ApplyUpdates("EMPLEADOS", "10|Rosa\n11|Juan", 0, out n, ref owner));
            Assert.Equal(0, n);
            // Code 10 was inserted just above, so this row breaks the key, the error names
            // EMPLEADOS.CODIGO and ErrorCount is 1.
            Assert.Contains("EMPLEADOS.CODIGO", (string)kb.AS_ApplyUpdates("EMPLEADOS", "10|Otra", 0, out n, ref owner));
            Assert.Equal(1, n);
            object prm = null;
            kb.AS_Execute("EMPLEADOS", "UPDATE EMPLEADOS SET NOMBRE = NOMBRE WHERE CODIGO IN (10, 11)", ref prm, ref owner);
            // prm receives the count of rows the UPDATE touched, which are the two inserted above.
            Assert.Equal(2, prm);
        }

        [Fact]
        public void SinProgramLogin_ElServidorRechazaLaLlamada()
        {
            // Without ProgramLogin the server rejects the call, and the test expects its message
            // inside a COMException.
            COMException ex = Assert.Throws<COMException>(() => Conectado(false).BuscarFechaServidor());
            Assert.Equal("Sesion no iniciada", ex.Message);
        }

        [Fact]
        public void SesionCaida_SeIniciaDeNuevoOSeInforma()
        {
            KBpMztem kb = Conectado();
            // After each restart the old session is gone, yet the test expects the next call to
            // succeed with no ProgramLogin of its own.
            host.Reabrir();
            Assert.Equal(0, kb.EjecutarSQL(new object[] { "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = 1" }, out datos, out error));
            Assert.Equal(new object[] { "Ana Perez" }, datos);
            host.Reabrir();
            object prm = "";
            Assert.Equal("1|Ana Perez", kb.AS_GetRecords("EMPLEADOS", 1, out n, 0, "", ref prm, ref owner));
            host.Reabrir();
            Assert.Equal(DBNull.Value, kb.AS_ApplyUpdates("EMPLEADOS", "20|Eva", 0, out n, ref owner));

            KBpMztem otro = Conectado();
            // With the host closed there is no server to log in to again. The pending call must
            // fail with the inactivity message, while a new ProgramLogin is expected to return 0
            // and fill error.
            host.Servidor.Close();
            try
            {
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => kb.Generic(new object[] { "a" }, out datos)).Message);
                Assert.Equal(0, otro.ProgramLogin(new object[] { "ADMIN", "ADMIN" }, out datos, out error));
                Assert.NotEmpty(error);
            }
            finally
            {
                // The host is reopened on the same port so that later tests and Dispose find an
                // open host.
                host.Servidor = AppServer.Servidor.Abrir(host.Puerto);
            }
        }
    }
}
