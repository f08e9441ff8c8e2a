// Stand-in for the two servers that the app talks to and that can't be had here: the registration
// service (GetTabletSetupEx) and the customer's GPSService. Its data lives in SQLite, created from
// seed.sql on the first start. Requests and replies use the app's scheme: values AES-encrypted as
// upper-case hex, replies between ";;;" markers, rows ending ";;;" with fields joined by ":::".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ClockWithPhoto.Server
{
    public static class GpsServer
    {
        // The app's key (App.Encrypt and App.Decrypt).
        static readonly byte[] Key = Encoding.UTF8.GetBytes("AES_KEY_PLACEHOLDER_32_CHARS____");

        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
            Start(url, args.Length > 1 ? args[1] : "server.db").WaitForShutdown();
        }

        public static WebApplication Start(string url, string database)
        {
            string connection = new SqliteConnectionStringBuilder { DataSource = database }.ToString();
            if (!File.Exists(database))
                Execute(connection, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")), new Dictionary<string, string>());

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Urls.Add(url);
            string address = new Uri(url).Authority;

            app.MapPost("/RegistrationService/Customer.asmx/GetTabletSetupEx", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                return ";;;" + TabletSetup(connection, form["ID"], address) + ";;;";
            });

            app.MapPost("/GPSService/Service1.asmx/{function}", async (string function, HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var values = form.ToDictionary(f => f.Key, f => f.Key == "nProject" || f.Key == "TID" ? f.Value.ToString() : Decrypt(f.Value));
                // Any function name not listed here gets 404 Not Found. For
                // GetSQLDataIncludeProject the query runs in SQLite, which joins strings with ||
                // and reads + as addition, so each + in the query text is rewritten first.
                string reply = function switch
                {
                    "GetSQLDataIncludeProject" => Rows(connection, values["szSQL"].Replace("+", "||")),
                    "LocateWithPhotoVerifyIncludeProject" or "LocateWithPhotoVerifyAndDivisionIncludeProject" => Clock(connection, values),
                    "GetClockingInformationExIncludeProject" => ClockingInformation(connection, values),
                    "SendEnrollmentImageIncludeProject" => Enrol(connection, values, 0),
                    "CompleteEnrollmentIncludeProject" => Enrol(connection, values, 1),
                    _ => null,
                };
                return reply == null ? Results.NotFound() : Results.Text(";;;" + Encrypt(reply) + ";;;");
            });

            app.StartAsync().Wait();
            return app;
        }

        /// <summary>The customer's setup row: 41 fields, at the indexes that the app reads; empty for an unknown ID.</summary>
        static string TabletSetup(string connection, string id, string address)
        {
            var rows = Query(connection, "select Project, TimeOut, Method, Name, Colour, Image, Face, PIN, FrontBack, InColour, OutColour, Client, ClockingMethod, Sound, DirectionCheck, TextColour, GeoTimeOut from Customers where ID = $ID",
                new Dictionary<string, string> { ["$ID"] = id });
            if (rows.Count == 0)
                return "";
            string[] c = rows[0];
            var fields = Enumerable.Repeat("", 41).ToArray();
            // This stand-in is the customer's server too.
            fields[0] = address;
            (fields[1], fields[2], fields[3], fields[4], fields[5], fields[6], fields[7]) = (c[0], c[1], c[2], c[3], c[4], c[5], c[6]);
            (fields[10], fields[11], fields[12], fields[13], fields[16], fields[17]) = (c[7], c[8], c[9], c[10], c[11], c[12]);
            (fields[20], fields[21], fields[22], fields[40]) = (c[13], c[14], c[15], c[16]);
            return string.Join(":::", fields);
        }

        static bool EmployeeExists(string connection, string id) =>
            Query(connection, "select DOC_ID from TEMPLATE_1006 where DOC_ID = $ID", new Dictionary<string, string> { ["$ID"] = id }).Count > 0;

        static string Clock(string connection, Dictionary<string, string> v)
        {
            if (!EmployeeExists(connection, v["employeeID"]))
                return "Employee not found";
            // Any clocking of a known employee is stored and answered "OK". The photo is kept as
            // sent and is compared with nothing.
            Execute(connection, "insert into Clockings (EmployeeID, Unit, Direction, Latitude, Longitude, PhoneTime, GeoTime, AppID, Division, Photo) values ($employeeID, $clientSensor, $direction, $latitude, $longitude, $phonetime, $geotime, $appid, $division, $photo)",
                new Dictionary<string, string>
                {
                    ["$employeeID"] = v["employeeID"], ["$clientSensor"] = v["clientSensor"], ["$direction"] = v["direction"],
                    ["$latitude"] = v["latitude"].Trim(), ["$longitude"] = v["longitude"].Trim(), ["$phonetime"] = v["phonetime"],
                    ["$geotime"] = v["geotime"], ["$appid"] = v["appid"], ["$division"] = v.GetValueOrDefault("division", ""), ["$photo"] = v["photo"],
                });
            return "OK";
        }

        /// <summary>
        /// "OK;;;MESSAGE;;;STATUS;;;": status "no" when the asked direction follows the employee's last
        /// clocking, "repeat" with a warning when it repeats it.
        /// </summary>
        static string ClockingInformation(string connection, Dictionary<string, string> v)
        {
            var employee = Query(connection, "select DOC_ID, CARERSFIRSTNAME || ' ' || CARERSSURNAME from TEMPLATE_1006 where CARERSOnlineId = $ID",
                new Dictionary<string, string> { ["$ID"] = v["ID"] });
            if (employee.Count == 0)
                return "OK;;;Employee " + v["ID"] + " not found;;;unknown;;;";
            var last = Query(connection, "select Direction, PhoneTime from Clockings where EmployeeID = $ID order by ID desc limit 1",
                new Dictionary<string, string> { ["$ID"] = employee[0][0] });
            string name = employee[0][1];
            if (last.Count == 0)
                return "OK;;;No clockings yet for " + name + ";;;no;;;";
            if (last[0][0] == v["dirn"])
                return "OK;;;Warning: " + name + " already clocked " + last[0][0] + " at " + last[0][1] + ";;;repeat;;;";
            return "OK;;;" + name + " last clocked " + last[0][0] + " at " + last[0][1] + ";;;no;;;";
        }

        static string Enrol(string connection, Dictionary<string, string> v, int complete)
        {
            if (!EmployeeExists(connection, v["employeeID"]))
                return "Employee not found";
            Execute(connection, "insert into EnrollmentPhotos (EmployeeID, PhotoID, Photo, Complete) values ($employeeID, $photoID, $photo, $complete)",
                new Dictionary<string, string> { ["$employeeID"] = v["employeeID"], ["$photoID"] = v["photoID"], ["$photo"] = v["photo"], ["$complete"] = complete.ToString() });
            return "OK";
        }

        static string Rows(string connection, string sql) =>
            string.Concat(Query(connection, sql, new Dictionary<string, string>()).Select(row => string.Join(":::", row) + ";;;"));

        public static List<string[]> Query(string connection, string sql, Dictionary<string, string> parameters)
        {
            using var db = new SqliteConnection(connection);
            db.Open();
            using var command = db.CreateCommand();
            command.CommandText = sql;
            foreach (var p in parameters)
                command.Parameters.AddWithValue(p.Key, p.Value);
            using var reader = command.ExecuteReader();
            var rows = new List<string[]>();
            while (reader.Read())
                rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? "" : Convert.ToString(reader.GetValue(i))).ToArray());
            return rows;
        }

        static void Execute(string connection, string sql, Dictionary<string, string> parameters) => Query(connection, sql, parameters);

        /// <summary>The app's Decrypt: hex to AES-ECB blocks, zero padding dropped; characters are the bytes that App.Encrypt took.</summary>
        static string Decrypt(string hex)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            byte[] plain = aes.DecryptEcb(Convert.FromHexString(hex), PaddingMode.None);
            return Encoding.Latin1.GetString(plain).TrimEnd('\0');
        }

        /// <summary>The app's Encrypt: UTF-8, zero-padded to a multiple of 32 bytes with at least one zero, AES-ECB, upper-case hex.</summary>
        static string Encrypt(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            Array.Resize(ref bytes, bytes.Length / 32 * 32 + 32);
            using var aes = Aes.Create();
            aes.Key = Key;
            return Convert.ToHexString(aes.EncryptEcb(bytes, PaddingMode.None));
        }
    }
}
