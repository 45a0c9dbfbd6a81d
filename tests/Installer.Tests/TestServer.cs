using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Installer.Dto;
using Installer.Services;
using Xunit;

// The tests share the stand-in server, the registry and the services' static caches.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.Tests
{
    /// <summary>
    /// The stand-in server that .ci/run starts (stubs/Server), and what the tests need around it.
    /// </summary>
    static class TestServer
    {
        public const string CRM = "123456";
        public const string CRM_SEM_PLANO = "234567";

        public static string Url => Environment.GetEnvironmentVariable("INSTALLER_SERVER");

        /// <summary>
        /// Clears SettingsService's cache, so the next GetSettings asks the server again.
        /// </summary>
        public static void ResetSettings()
        {
            typeof(SettingsService).GetField("settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new SettingsDto());
        }

        /// <summary>
        /// Runs the action with INSTALLER_SERVER pointing elsewhere.
        /// </summary>
        public static void WithServer(string url, Action action)
        {
            var original = Url;
            Environment.SetEnvironmentVariable("INSTALLER_SERVER", url);
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("INSTALLER_SERVER", original);
            }
        }

        /// <summary>
        /// A one-request server on loopback answering with the given status line, as a proxy that
        /// asks for authentication does.
        /// </summary>
        public static string AnswerOnce(string statusLine)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var buffer = new byte[8192];
                    stream.Read(buffer, 0, buffer.Length);
                    var answer = Encoding.ASCII.GetBytes($"HTTP/1.1 {statusLine}\r\nProxy-Authenticate: Basic realm=\"proxy\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                }
                listener.Stop();
            });
            return $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        }
    }
}
