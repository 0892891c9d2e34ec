// Local stand-in for the app's servers: answers the app's calls on 127.0.0.1 from one root folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FoodJournal.Database.Packer;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using Newtonsoft.Json;

namespace FoodJournal.Server
{
    /// <summary>
    /// File sync, sign-in, server settings, more food, exception reports, journal e-mails and the database downloads.
    /// The root folder holds installs.json, accounts/, installs/, outbox/, exceptions.log and db/.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        static readonly string[] Databases = { "en", "us" }; // the packed food text is English
        static readonly ServerSettings Defaults = new ServerSettings { ID = "Default", Nr = 0, LockedTop = 6, LockedBottom = 1, DBVersion = 3 };
        internal static readonly (int, byte[]) NotFound = (404, new byte[0]);

        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly string root, dataFolder, dbFolder;
        readonly Installs installs;
        readonly FileSync sync;
        readonly List<MoreFoodItem> foods;

        public string BaseAddress { get; }

        public LocalServer(string rootFolder, int port = 0)
        {
            root = rootFolder;
            dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
            dbFolder = Path.Combine(root, "db");
            Directory.CreateDirectory(Path.Combine(root, "outbox"));
            foreach (var db in Databases.Where(db => !File.Exists(Path.Combine(dbFolder, $"fooddb-{db}.mdb"))))
                DataPacker.WriteFoodDatabase(Path.Combine(dataFolder, "fooddb.txt"), dbFolder, db);
            foods = ReadFoods(Path.Combine(dataFolder, "fooddb.txt"));
            installs = new Installs(root);
            sync = new FileSync(installs);

            BaseAddress = $"http://127.0.0.1:{(port == 0 ? FreePort() : port)}";
            listener.Prefixes.Add(BaseAddress + "/");
            listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            listener.Close();
        }

        internal static (int, byte[]) Json(object value) => (200, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            (int status, byte[] content) reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                lock (gate)
                    reply = Route(context.Request, body);
            }
            catch (Exception ex)
            {
                reply = (500, Encoding.UTF8.GetBytes(ex.Message));
            }
            var response = context.Response;
            response.StatusCode = reply.status;
            if (reply.status == 499) response.StatusDescription = "Not Authorized";
            response.ContentLength64 = reply.content.Length;
            response.OutputStream.Write(reply.content, 0, reply.content.Length);
            response.Close();
        }

        (int, byte[]) Route(HttpListenerRequest request, string body)
        {
            var path = request.Url.AbsolutePath;
            var parts = path.Trim('/').Split('/');
            if (path.StartsWith("/db/") && parts.Length == 3) return Database(parts[1], parts[2]);
            if (path.StartsWith("/api/exception/")) return Exception(request, body);
            if (path == "/api/emailreport") return EmailReport(body);
            if (path == "/api/morefood/supported") return Json(true);
            if (parts.Length < 3 || parts[0] != "api") return NotFound;

            // the rest are one install's calls: /api/<service>[/<action>]/<AppInstanceID>?ClientSecret=
            var install = installs.Authorize(parts.Last(), request.QueryString["ClientSecret"]);
            if (install == null) return (499, new byte[0]);
            switch (parts[1])
            {
                case "filesync": return sync.Answer(install, request.HttpMethod, request.QueryString, body);
                case "signin":
                    var answer = installs.SignIn(install, parts[2], request.QueryString["DeleteAccount"] == "True", body);
                    return answer == null ? NotFound : Json(answer);
                case "settings": return Json(Defaults);
                case "morefood": return Json(FindFoods(request.QueryString["Query"], int.TryParse(request.QueryString["Page"], out int page) ? page : 0));
            }
            return NotFound;
        }

        (int, byte[]) Exception(HttpListenerRequest request, string body)
        {
            File.AppendAllText(Path.Combine(root, "exceptions.log"), $"{DateTime.UtcNow:o} {WebUtility.UrlDecode(request.Url.Query)} {body}{Environment.NewLine}");
            return Json("OK");
        }

        (int, byte[]) EmailReport(string body)
        {
            var report = JsonConvert.DeserializeObject<EmailReportData>(body);
            if (string.IsNullOrEmpty(report?.ToEmail)) return Json("No recipient");
            File.WriteAllText(Path.Combine(root, "outbox", $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid()}.json"), body);
            return Json("SUCCESS");
        }

        /// <summary>
        /// /db/v3/fooddb-&lt;db&gt;[-short].mdb or /db/vision/fooddb-&lt;db&gt;-&lt;platform&gt;.vdb; a vision file is packed on its first request.
        /// </summary>
        (int, byte[]) Database(string kind, string filename)
        {
            var extension = kind == "v3" ? ".mdb" : kind == "vision" ? ".vdb" : null;
            if (extension == null || !filename.EndsWith(extension)) return NotFound;
            var file = Path.Combine(dbFolder, filename);
            var vision = Regex.Match(filename, $"^fooddb-({string.Join("|", Databases)})-(\\w+)\\.vdb$");
            if (vision.Success && !File.Exists(file))
                DataPacker.WriteVisionDatabase(Path.Combine(dataFolder, "visiondb.txt"), dbFolder, vision.Groups[1].Value, vision.Groups[2].Value);
            return File.Exists(file) ? (200, File.ReadAllBytes(file)) : NotFound;
        }

        /// <summary>
        /// The foods whose names hold every word of the query, ten to a page.
        /// </summary>
        MoreFood FindFoods(string query, int page)
        {
            var words = Regex.Split((query ?? "").ToLowerInvariant(), @"\P{L}+").Where(w => w.Length > 0).ToList();
            var found = new MoreFood();
            if (words.Count > 0)
                found.FoodItems.AddRange(foods.Where(f => words.All(w => f.Name.ToLowerInvariant().Contains(w))).Skip(page * 10).Take(10));
            return found;
        }

        /// <summary>
        /// The food and full lines of the database text, all the foods the server has (Name, Brand, RatingKey, Image, SourceID, ServingSizes, Nutrition in the keys' order).
        /// </summary>
        static List<MoreFoodItem> ReadFoods(string textFile)
        {
            var lines = File.ReadAllLines(textFile).Where(l => l.Length > 0 && l[0] != '#').Select(l => l.Split('\t')).ToList();
            var keys = lines.First(l => l[0] == "keys")[1].Split('|');
            return lines.Where(l => l[0] == "food" || l[0] == "full").Select(f => new MoreFoodItem
            {
                ItemID = f[5],
                Name = f[1],
                QualityRating = (QualityRating)int.Parse(f[3]),
                Image = f[4],
                ServingSizes = f[6],
                Nutrition = string.Join("|", keys.Zip(f[7].Split('|'), (key, value) => key.Length == 2 ? key + value : key + "=" + value))
            }).ToList();
        }
    }
}
