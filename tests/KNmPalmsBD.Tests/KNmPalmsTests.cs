using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmPalmsBD.Tests
{
    public class KNmPalmsTests : IClassFixture<ServidorFixture>
    {
        readonly ServidorFixture servidor;
        /// <summary>
        /// OwnerData is passed by ref to every provider call, and the tests never read it back.
        /// </summary>
        object owner;

        public KNmPalmsTests(ServidorFixture servidor) => this.servidor = servidor;

        KNmPalms Nuevo()
        {
            var palms = new KNmPalms();
            palms.Set_Appserver("127.0.0.1", servidor.Puerto);
            return palms;
        }

        KNmPalms Conectado()
        {
            var palms = Nuevo();
            // Asserting here makes a broken login fail the calling test at once.
            Assert.Equal(0, palms.ProgramLogin(new object[] { "admin", "admin123" }, out _, out _));
            return palms;
        }

        object[] Empleados(KNmPalms palms)
        {
            object parametros = DBNull.Value;
            // Null command text and a count of -1 ask for the whole EMPLEADOS table. The
            // reconnection test counts these rows.
            return (object[])palms.AS_GetRecords("EMPLEADOS", -1, out _, 0, null, ref parametros, ref owner);
        }

        [Fact]
        public void ProgramLogin_AceptaAlUsuarioSembradoYRechazaLaClaveMala()
        {
            var palms = Nuevo();
            // Before any login, every call is expected to be refused with the server's session
            // message.
            Assert.Contains("Sesion no iniciada", Assert.Throws<COMException>(() => palms.AS_GetProviderNames()).Message);
            Assert.Equal(1, palms.ProgramLogin(new object[] { "admin", "mala" }, out object datos, out string error));
            Assert.Equal("Usuario o clave incorrectos", error);
            Assert.Equal(0, palms.ProgramLogin(new object[] { "admin", "admin123" }, out datos, out error));
            Assert.Equal(new object[] { "admin" }, datos);
        }

        [Fact]
        public void ApplyUpdatesYGetRecords_GuardanYDevuelvenLasFilas()
        {
            var palms = Conectado();
            var delta = new object[] { new object[] { 10L, "Eva Paz", "Auxiliar" }, new object[] { 11L, "Raul Diaz", "Auxiliar" } };
            // A batch with no failed row comes back as DBNull.Value, not null.
            Assert.Equal(DBNull.Value, palms.AS_ApplyUpdates("EMPLEADOS", delta, 0, out int errores, ref owner));
            Assert.Equal(0, errores);
            // Code 10 was just stored, so this single row is expected to fail, giving a non-DBNull
            // result and one error.
            Assert.NotEqual(DBNull.Value, palms.AS_ApplyUpdates("EMPLEADOS", new object[] { new object[] { 10L, "Otro", "" } }, 0, out errores, ref owner));
            Assert.Equal(1, errores);

            object parametros = DBNull.Value;
            var filas = (object[])palms.AS_GetRecords("EMPLEADOS", -1, out int cuantas, 0, null, ref parametros, ref owner);
            Assert.Equal(filas.Length, cuantas);
            Assert.Contains(filas, f => "Eva Paz".Equals(((object[])f)[1]));
            Assert.Contains(filas, f => "Raul Diaz".Equals(((object[])f)[1]));
            Assert.Equal("", parametros);

            parametros = "Auxiliar";
            // A count of 1 keeps only the first of the Auxiliar rows, and parametros supplies the
            // single ? value.
            filas = (object[])palms.AS_GetRecords("EMPLEADOS", 1, out cuantas, 0, "SELECT NOMBRE FROM EMPLEADOS WHERE CARGO = ?", ref parametros, ref owner);
            Assert.Equal(1, cuantas);
            Assert.Equal(new object[] { "Eva Paz" }, filas[0]);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void LlamadasDeProveedor_ProviderNamesParamsRowDataRequestYExecute()
        {
            var palms = Conectado();
            // The names are the database's tables, sorted and joined with commas.
            Assert.Equal("EMPLEADOS,PROGRAMAS,RMT,USUARIOS", palms.AS_GetProviderNames());
            Assert.Equal(new object[] { "CODIGO", "NOMBRE", "CARGO" }, palms.AS_GetParams("EMPLEADOS", ref owner));
            Assert.Equal("Luis Rojas", ((object[])palms.AS_RowRequest("EMPLEADOS", 2, 0, ref owner))[1]);
            // Keys 1 and 3 match two seeded rows, while DBNull.Value as the key list matches none.
            Assert.Equal(2, ((object[])palms.AS_DataRequest("EMPLEADOS", new object[] { 1, 3 })).Length);
            Assert.Empty((object[])palms.AS_DataRequest("EMPLEADOS", DBNull.Value));
            object parametros = new object[] { "Jefe", 2 };
            palms.AS_Execute("EMPLEADOS", "UPDATE EMPLEADOS SET CARGO = ? WHERE CODIGO <= ?", ref parametros, ref owner);
            // On return parametros holds the number of rows the update changed, here codes 1 and
            // 2.
            Assert.Equal(2, parametros);
        }

        [Fact]
        public void LlamadasAlServidor_SqlFechaSalidasRutasEmpresaYRmt()
        {
            var palms = Conectado();
            // Generic returns the row count: the three seeded codes up to 3. Codes 10 and 11,
            // added by another test, fall outside the bound.
            Assert.Equal(3, palms.Generic(new object[] { "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO <= ?", 3 }, out object filas));
            Assert.Equal(new object[] { "Ana Torres" }, ((object[])filas)[0]);
            Assert.Equal(0, palms.EjecutarSQL(new object[] { "UPDATE EMPLEADOS SET CARGO = ? WHERE CODIGO = 3", "Director" }, out filas, out string error));
            Assert.Equal("", error);
            // A bad statement gives 1 and the database's own message instead of an exception.
            Assert.Equal(1, palms.EjecutarSQL(new object[] { "SELEC mal" }, out filas, out error));
            Assert.Contains("syntax error", error);
            // Server and test run on one machine, so the minute either side is only tolerance.
            Assert.InRange(palms.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            palms.ActualizarSalidas("NM002");
            palms.Generic(new object[] { "SELECT SALIDAS FROM PROGRAMAS ORDER BY CODIGO" }, out filas);
            // Ordered by code, NM002 is the second program and the only one counted. The zeros
            // hold because no other test calls ActualizarSalidas.
            Assert.Equal(new object[] { new object[] { 0L }, new object[] { 1L } }, filas);
            palms.BuscarPathProgramaArreglo(new object[] { "NM002", "NADA" }, "/a", "A", "admin", out object rutas);
            // A known code gives its path, a space and the parameters, and an unknown code gives
            // null.
            Assert.Equal(new object[] { "C:\\Nomina\\Reportes.exe /a", null }, rutas);

            palms.AsignaEmpresa(new object[] { "EMP01" });
            // The returned count covers every RMT row since the last server start, so the newest
            // row is expected at index cuantas - 1.
            int cuantas = palms.GenerarRMT(new object[] { "datos" });
            palms.Generic(new object[] { "SELECT EMPRESA, USUARIO, DATOS FROM RMT" }, out filas);
            Assert.Equal(cuantas, ((object[])filas).Length);
            Assert.Equal(new object[] { "EMP01", "admin", "datos" }, ((object[])filas)[cuantas - 1]);
        }

        [Fact]
        public void Reconexion_ReconstruyeElCanalRepiteElLoginYReintenta()
        {
            var palms = Conectado();
            // The restart reloads the seed data, so only the three seeded employees are expected.
            servidor.Reiniciar();
            Assert.Equal(3, Empleados(palms).Length);

            // The test expects this failed login to be the one replayed after the next restart, so
            // the retried call is refused with the login error.
            palms.ProgramLogin(new object[] { "admin", "mala" }, out _, out _);
            servidor.Reiniciar();
            Assert.Equal("Usuario o clave incorrectos", Assert.Throws<COMException>(() => Empleados(palms)).Message);

            // A replayed login that cannot reach the server stops the retry.
            palms = Conectado();
            // With the server stopped, the replayed login cannot connect. The finally block
            // restarts the server so later tests in the class still have one.
            servidor.Dispose();
            try { Assert.Contains("Could not connect", Assert.Throws<COMException>(() => Empleados(palms)).Message); }
            finally { servidor.Iniciar(); }
        }

        [Fact]
        public void Errores_LleganComoComExceptionYDisposeCierraOAborta()
        {
            var palms = Conectado();
            // The database's error text comes through in the COMException message.
            Assert.Contains("no such table", Assert.Throws<COMException>(() => palms.AS_GetParams("NADA", ref owner)).Message);
            palms.Dispose();
            // After Dispose, a call is expected to fail with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => palms.BuscarFechaServidor()).Message);

            palms = Conectado();
            servidor.Reiniciar();
            // The first call finds the session shut down; the second faults the channel.
            for (int i = 0; i < 2; i++)
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => palms.BuscarFechaServidor()).Message);
            palms.Dispose();
        }
    }
}
