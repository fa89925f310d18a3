/*
 * Runs KNmPazys against an in-process ServidorAppServer over loopback net.tcp and checks both what
 * each call returns and the call lines the server logged. ServidorFixture starts one server on a
 * free port and shares it with every test in the class, so the provider store and the log are
 * shared too: tests that touch providers use their own names and check log lines with Contains or
 * Single. Tests that restart the server keep its port, so existing KNmPazys objects can reconnect.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using AppServerBridge;
using Xunit;

namespace AppServerBridge.Tests
{
    public class ServidorFixture : IDisposable
    {
        public ServidorAppServer Servidor { get; } = new ServidorAppServer();

        public ServidorFixture()
        {
            // Port 0 lets the OS pick a free port; Start then reads the real one into Puerto.
            Servidor.Start(0);
        }

        public void Dispose()
        {
            Servidor.Stop();
        }
    }

    public class KNmPazysTests : IClassFixture<ServidorFixture>
    {
        private readonly ServidorAppServer servidor;

        public KNmPazysTests(ServidorFixture pFixture)
        {
            servidor = pFixture.Servidor;
        }

        private KNmPazys Conecta(string pUsuario = "usuario")
        {
            KNmPazys pazys = new KNmPazys();
            pazys.Set_Appserver("localhost", servidor.Puerto.ToString());
            pazys.ProgramLogin(new object[] { pUsuario }, out object datosSalida, out string txtError);
            return pazys;
        }

        /// <summary>
        /// Closes every open connection and listens again on the same port. The store survives
        /// because it belongs to the server object, but each new connection gets a new
        /// ServicioAppServer that has not logged in.
        /// </summary>
        private void Reinicia()
        {
            servidor.Stop();
            servidor.Start(servidor.Puerto);
        }

        [Fact]
        public void ProgramLogin_DevuelveLaRespuestaDelServidorOSuRechazo()
        {
            KNmPazys pazys = new KNmPazys();
            pazys.Set_Appserver("localhost", servidor.Puerto.ToString());

            Assert.Equal(1, pazys.ProgramLogin(new object[] { "" }, out object datosSalida, out string txtError));
            Assert.Contains("no valido", txtError);

            Assert.Equal(0, pazys.ProgramLogin(new object[] { "usuario" }, out datosSalida, out txtError));
            // On success the server echoes the input array back as the output data.
            Assert.Equal(new object[] { "usuario" }, datosSalida);
            Assert.Equal("", txtError);
        }

        [Fact]
        public void AS_ApplyUpdatesYAS_GetRecords_GuardanYLeenElDeltaDelProveedor()
        {
            KNmPazys pazys = Conecta();
            object ownerData = null;

            // The server returns null, which reaches the caller as DBNull.Value.
            Assert.Equal(DBNull.Value, pazys.AS_ApplyUpdates("dspLectura", new byte[] { 1, 2 }, -1, out int errores, ref ownerData));

            object parametros = DBNull.Value;
            Assert.Equal(new byte[] { 1, 2 }, pazys.AS_GetRecords("dspLectura", -1, out int recsOut, 0, null, ref parametros, ref ownerData));
            // DBNull.Value params reach the server as a one-element array, so RecsOut, which the
            // server sets to the params count, is 1, and the ref value comes back as an empty
            // string.
            Assert.Equal(1, recsOut);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_GetRecords_EnviaUnValorSueltoComoArregloYUnArregloComoEs()
        {
            KNmPazys pazys = Conecta();
            object ownerData = null;

            object parametros = "p1";
            pazys.AS_GetRecords("dspParametros", -1, out int recsOut, 0, "", ref parametros, ref ownerData);
            Assert.Equal(1, recsOut);

            parametros = new object[] { "p1", 2 };
            pazys.AS_GetRecords("dspParametros", -1, out recsOut, 0, "", ref parametros, ref ownerData);
            Assert.Equal(2, recsOut);
            // The log line lists the non-out arguments in order: ProviderName, Count, Options,
            // CommandText, Params, OwnerData. The empty CommandText shows as nothing between
            // commas and the array appears in brackets.
            Assert.Contains("AS_GetRecords(dspParametros, -1, 0, , [p1, 2], null)", servidor.Llamadas);
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParams_DevuelvenLosProveedores()
        {
            KNmPazys pazys = Conecta();
            object ownerData = null;
            pazys.AS_ApplyUpdates("dspNombres", new byte[] { 3 }, -1, out int errores, ref ownerData);

            Assert.Contains("dspNombres", (object[])pazys.AS_GetProviderNames());
            Assert.Equal(new object[] { "dspNombres" }, pazys.AS_GetParams("dspNombres", ref ownerData));
        }

        [Fact]
        public void PeticionesDeProveedor_LleganAlServidor()
        {
            KNmPazys pazys = Conecta();
            object ownerData = null;

            Assert.Equal("fila", pazys.AS_RowRequest("dspPeticion", "fila", 1, ref ownerData));
            Assert.Equal(new object[] { "a", 1 }, pazys.AS_DataRequest("dspPeticion", new object[] { "a", 1 }));
            // DBNull.Value is sent as a one-element array holding an empty string, which the
            // server echoes back.
            Assert.Equal(new object[] { "" }, pazys.AS_DataRequest("dspPeticion", DBNull.Value));

            object parametros = "x";
            pazys.AS_Execute("dspPeticion", "UPDATE T", ref parametros, ref ownerData);
            // AS_Execute returns nothing, so only the server's call log shows the arguments
            // arrived.
            Assert.Contains("AS_Execute(dspPeticion, UPDATE T, x, null)", servidor.Llamadas);
        }

        [Fact]
        public void Generic_EnviaLosDatosYDevuelveLaRespuesta()
        {
            KNmPazys pazys = Conecta();

            Assert.Equal(2, pazys.Generic(new object[] { "a", "b" }, out object datosSalida));
            Assert.Equal(new object[] { "a", "b" }, datosSalida);

            // The server's Generic returns the array length, so DBNull.Value, sent as a
            // one-element array, gives 1.
            Assert.Equal(1, pazys.Generic(DBNull.Value, out datosSalida));
            Assert.Equal(new object[] { "" }, datosSalida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Assert.InRange(Conecta().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void LlamadasKactus_LleganConSusArgumentos()
        {
            KNmPazys pazys = Conecta();

            pazys.ActualizarSalidas("PROG01");
            Assert.Contains("ActualizarSalidas(PROG01)", servidor.Llamadas);

            pazys.AsignaEmpresa(new object[] { "EMP7" });
            Assert.Contains("AsignaEmpresa([EMP7])", servidor.Llamadas);

            pazys.BuscarPathProgramaArreglo(new object[] { "PROG01", "PROG02" }, "p", "T", "U", out object rutas);
            Assert.Equal(new object[] { "PROG01", "PROG02" }, rutas);

            Assert.Equal(3, pazys.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQLYEnviaCorreo_DevuelvenLaRespuesta()
        {
            KNmPazys pazys = Conecta();

            // EjecutarSQL and EnviaCorreo go through the server's Generic, so the result is the
            // number of input elements.
            Assert.Equal(1, pazys.EjecutarSQL(new object[] { "SELECT 1" }, out object datosSalida, out string txtError));
            Assert.Equal(new object[] { "SELECT 1" }, datosSalida);
            Assert.Equal("", txtError);

            Assert.Equal(2, pazys.EnviaCorreo(new object[] { "a@b", "hola" }, out datosSalida, out txtError));
            Assert.Equal(new object[] { "a@b", "hola" }, datosSalida);
        }

        [Fact]
        public void ErrorDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            // With no ProgramLogin the server throws InvalidOperationException. Its message
            // travels in the fault and is raised here as a COMException.
            KNmPazys pazys = new KNmPazys();
            pazys.Set_Appserver("localhost", servidor.Puerto.ToString());

            COMException ex = Assert.Throws<COMException>(() => pazys.BuscarFechaServidor());
            Assert.Contains("ProgramLogin", ex.Message);
        }

        [Fact]
        public void ConexionCaida_LasLlamadasQueReintentanSeReconectanYLasOtrasFallan()
        {
            KNmPazys pazys = Conecta();
            object ownerData = null;
            // Stores a delta before the restart, so a later AS_GetRecords can prove the
            // reconnected call reached the same store.
            pazys.AS_ApplyUpdates("dspReintento", new byte[] { 9 }, -1, out int errores, ref ownerData);

            Reinicia();
            object parametros = DBNull.Value;
            // The old connection is gone after Reinicia, yet this call succeeds, so it must have
            // reconnected and logged in again, since a fresh session refuses everything else.
            Assert.Equal(new byte[] { 9 }, pazys.AS_GetRecords("dspReintento", -1, out int recsOut, 0, "", ref parametros, ref ownerData));

            Reinicia();
            Assert.Equal(1, pazys.EjecutarSQL(new object[] { "SELECT 1" }, out object datosSalida, out string txtError));

            Reinicia();
            // Generic does not reconnect: after the restart it fails with the message asserted
            // below.
            COMException ex = Assert.Throws<COMException>(() => pazys.Generic(new object[] { "a" }, out datosSalida));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void TiempoAgotado_NoReenviaElSQLNiLosCambios()
        {
            KNmPazys pazysSQL = Conecta();
            KNmPazys pazysCambios = Conecta();
            foreach (KNmPazys pazys in new[] { pazysSQL, pazysCambios })
            {
                // Reads the private field com by reflection and shortens its operation timeout to
                // 200 ms, so a reply held back by the server's one-second Retardo times out.
                IContextChannel canal = (IContextChannel)typeof(KNmPazys).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pazys);
                canal.OperationTimeout = TimeSpan.FromMilliseconds(200);
            }
            servidor.Retardo = TimeSpan.FromSeconds(1);
            try
            {
                Assert.Throws<COMException>(() => pazysSQL.EjecutarSQL(new object[] { "INSERT T" }, out object datosSalida, out string txtError));
                object ownerData = null;
                Assert.Throws<COMException>(() => pazysCambios.AS_ApplyUpdates("dspTiempo", new byte[] { 5 }, -1, out int errores, ref ownerData));
            }
            finally
            {
                // Resetting the delay in finally keeps a failed assertion from slowing the other
                // tests that share this server.
                servidor.Retardo = TimeSpan.Zero;
            }
            // The server logs each call before sleeping, so a resend after the timeout would add a
            // second matching line.
            Assert.Single(servidor.Llamadas, l => l == "EjecutarSQL([INSERT T])");
            Assert.Single(servidor.Llamadas, l => l.StartsWith("AS_ApplyUpdates(dspTiempo"));
        }

        [Fact]
        public void ConexionCaida_ConElIngresoRechazado_LanzaElTextoDelServidor()
        {
            KNmPazys pazys = Conecta();
            // The rejected login's text stays in txtError. After the restart the failing call must
            // raise exactly that text, so the reconnect reuses this last, empty login.
            pazys.ProgramLogin(new object[] { "" }, out object datosSalida, out string txtError);

            Reinicia();
            object ownerData = null;
            object parametros = DBNull.Value;
            COMException ex = Assert.Throws<COMException>(() => pazys.AS_GetRecords("dspRechazo", -1, out int recsOut, 0, "", ref parametros, ref ownerData));
            Assert.Equal(txtError, ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmPazys pazys = Conecta();
            pazys.Dispose();

            Assert.Throws<COMException>(() => pazys.BuscarFechaServidor());
        }
    }
}
