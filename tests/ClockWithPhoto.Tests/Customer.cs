using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using ClockWithPhoto.Server;
using Microsoft.AspNetCore.Builder;

namespace ClockWithPhoto.Tests
{
    /// <summary>The server stand-in on this machine, for the registration service (through the proxy setting) and the customer's server.</summary>
    static class Customer
    {
        public const string Address = "127.0.0.1:5081";
        static readonly string Database = Path.Combine(Directory.CreateTempSubdirectory("ClockWithPhoto.Server").FullName, "server.db");
        static WebApplication server;

        [ModuleInitializer]
        internal static void PointTheRegistrationHostHere()
        {
            System.Environment.SetEnvironmentVariable("http_proxy", "http://" + Address);
            System.Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1");
        }

        public static void Start() => server ??= GpsServer.Start("http://" + Address, Database);

        public static void Stop()
        {
            server?.StopAsync().Wait();
            server = null;
        }

        /// <summary>The imported customer, with sites and employees refreshed, on the Home tab.</summary>
        public static string Import(string id)
        {
            Start();
            Tablet.Start();
            return Tablet.Run($"tab 1\ntap btnImport\ntype tbID {id}\ntap btnSave\ntap btnRefresh\ntab 0");
        }

        public static List<string[]> Query(string sql) => GpsServer.Query("Data Source=" + Database, sql, new Dictionary<string, string>());
    }
}
