// Stand-in for the Kactus app server: starts ServidorAppServer on the port given (8090 when none is).
using System;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServidorAppServer servidor = new ServidorAppServer();
            servidor.Start(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine("Escuchando en net.tcp://localhost:" + servidor.Puerto + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
