/*
 * Starts one API server on a free loopback port the first time Server is read and publishes its
 * base URL in an environment variable.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace BrateLin.Tests
{
    /// <summary>
    /// Стенд-ин сервера разработчика на 127.0.0.1; ApiClient направлен на него переменной среды до первого запроса
    /// </summary>
    public static class VendorApi
    {
        private static readonly Lazy<ApiServer.ApiServer> _server = new Lazy<ApiServer.ApiServer>(() =>
        {
            // Port 0 lets the OS pick a free port, which is read and released so the server can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new ApiServer.ApiServer(port, "1.0.0");
            server.Start();
            Environment.SetEnvironmentVariable("BRATELIN_API_URL", server.BaseUrl);
            return server;
        });

        public static ApiServer.ApiServer Server => _server.Value;
    }
}
