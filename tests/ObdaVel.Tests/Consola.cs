/*
 * Acts as a fixture: it finds a free loopback port, starts the built MercadoPagoApi.dll on it
 * through dotnet, and blocks until the server reports that it is listening. Dispose kills that
 * process. Ejecutar runs ObdaVel.TestConsole.dll the same way and returns its exit code with its
 * whole standard output. Only the console process is given the server address, through
 * MERCADOPAGO_API_URL.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ObdaVel.Tests
{
    /// <summary>
    /// Runs the built console through dotnet as its user does; as a fixture, it starts the
    /// stand-in of stubs/ on a free loopback port.
    /// </summary>
    public sealed class Consola : IDisposable
    {
        private readonly Process stub;

        public Consola()
        {
            // Port 0 makes the OS choose a free port, and the listener is stopped at once so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Raising only Microsoft.AspNetCore to Warning still lets the Now listening startup
            // line through for the loop below.
            stub = Iniciar(null, "MercadoPagoApi.dll", "--urls=" + Url, "--Logging:LogLevel:Microsoft.AspNetCore=Warning");
            // If the server exits before printing that line, ReadLine returns null and this
            // throws.
            while (!stub.StandardOutput.ReadLine().Contains("Now listening"))
            {
            }
        }

        public string Url { get; }

        public void Dispose()
        {
            stub.Kill();
            stub.Dispose();
        }

        internal static (int Codigo, string Salida) Ejecutar(string apiUrl, params string[] args)
        {
            using (var process = Iniciar(apiUrl, "ObdaVel.TestConsole.dll", args))
            {
                // Standard output is read to the end before waiting, so a full pipe cannot stall
                // the child process.
                var salida = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, salida);
            }
        }

        private static Process Iniciar(string apiUrl, string dll, params string[] args)
        {
            var info = new ProcessStartInfo("dotnet", args) { RedirectStandardOutput = true };
            // The dll path goes first, so dotnet runs it and passes the remaining arguments on to
            // it.
            info.ArgumentList.Insert(0, Path.Combine(AppContext.BaseDirectory, dll));
            if (apiUrl != null)
            {
                info.Environment["MERCADOPAGO_API_URL"] = apiUrl;
            }

            return Process.Start(info);
        }
    }
}
