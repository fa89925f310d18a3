// Does the Delphi client's part: creates KNmPazys and calls it as a COM caller would, against the app server.
using System;
using System.Runtime.InteropServices;
using AppServerBridge;

namespace AppServerClient
{
    /// <summary>
    /// Runs a fixed sequence of bridge calls against the server named on the command line and
    /// prints each result.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                KNmPazys pazys = new KNmPazys();
                // args[0] is the host and args[1] the port. Fewer than three arguments throws
                // IndexOutOfRangeException, which the catch below does not handle.
                pazys.Set_Appserver(args[0], args[1]);

                int resultado = pazys.ProgramLogin(new object[] { args[2] }, out object datosSalida, out string txtError);
                Console.WriteLine("ProgramLogin: " + resultado + " " + txtError);
                // Any result other than 0 is a refused login, so no further calls are made.
                if (resultado != 0)
                {
                    return;
                }

                object ownerData = null;
                pazys.AS_ApplyUpdates("dspEjemplo", new byte[] { 1, 2, 3 }, -1, out int errores, ref ownerData);

                // Params is passed by ref and may come back changed.
                object parametros = DBNull.Value;
                object registros = pazys.AS_GetRecords("dspEjemplo", -1, out int recsOut, 0, null, ref parametros, ref ownerData);
                // The cast assumes the provider returns a byte array, such as the delta stored
                // just above.
                Console.WriteLine("AS_GetRecords: " + BitConverter.ToString((byte[])registros));

                Console.WriteLine("BuscarFechaServidor: " + pazys.BuscarFechaServidor());
                pazys.Dispose();
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
