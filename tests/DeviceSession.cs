using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Headless;
using IntranetStub;
using Microsoft.AspNetCore.Builder;

namespace myOrder.Tests
{
    /// <summary>
    /// The server replacement in-process on a free port and the headless device with the app on a
    /// fresh data folder, as each job's test starts them.
    /// </summary>
    public sealed class DeviceSession : IDisposable
    {
        private readonly string address;

        public WebApplication Server { get; }
        public State State { get; }
        public HeadlessDevice Device { get; private set; }
        public string DataDir { get; }
        public string Screen { get; private set; }

        public DeviceSession()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            address = "127.0.0.1:" + port;
            Server = IntranetServer.Create("http://" + address);
            Server.StartAsync().GetAwaiter().GetResult();
            State = IntranetServer.StateOf(Server);
            DataDir = Path.Combine(Path.GetTempPath(), "myOrder-test-" + Guid.NewGuid().ToString("N"));
            Restart();
        }

        public string Run(string command) => Device.Run(command);

        /// <summary>What the server answers to a GET of path, as text.</summary>
        public string Get(string path)
        {
            using (var client = new HttpClient())
                return client.GetStringAsync("http://" + address + path).GetAwaiter().GetResult();
        }

        /// <summary>Starts the device again on the same data folder, as a person restarts the app.</summary>
        public string Restart(string server = null)
        {
            Device?.Dispose();
            Device = new HeadlessDevice();
            return Screen = Device.Start(server ?? address, null, DataDir);
        }

        public string Login(string user = "ANA", string password = "clave")
        {
            Run("type Usuario " + user);
            Run("type Clave " + password);
            return Run("tap Ingresar");
        }

        /// <summary>Makes a hidden menu option visible through the setup page, then restarts and logs in.</summary>
        public void ShowOption(string option)
        {
            Login("setupadmin", "<SETUP_PASSWORD>");
            Run("menu Configuración");
            Run("pick 1 " + option);
            Run("toggle 2");
            Run("tap Grabar");
            Restart();
            Login();
        }

        public void Dispose()
        {
            Device?.Dispose();
            Server.StopAsync().GetAwaiter().GetResult();
        }
    }
}
