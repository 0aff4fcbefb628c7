using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace KNmPalmsBD.Tests
{
    /// <summary>Starts the built stand-in server under mono on a free loopback port.</summary>
    public sealed class ServidorFixture : IDisposable
    {
        public readonly string Puerto;
        Process proceso;

        public ServidorFixture()
        {
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/KNmPalmsServer/bin/Debug/net48/KNmPalmsServer.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Puerto) { RedirectStandardOutput = true });
            Assert.StartsWith("KNmPalmsServer escuchando", proceso.StandardOutput.ReadLine());
        }

        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        public void Dispose()
        {
            proceso.Kill();
            // Waiting makes sure the old process is gone before Iniciar reuses the port.
            proceso.WaitForExit();
        }
    }
}
