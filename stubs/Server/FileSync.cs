// Local stand-in for the app's servers: the file sync of /api/filesync/{AppInstanceID} as the app's SyncService speaks it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using FoodJournal.Framework.Models;
using Newtonsoft.Json;

namespace FoodJournal.Server
{
    /// <summary>
    /// Keeps each account's files (main folder and Pictures) with the client's change time as the file time.
    /// The install's own files (AppStats, ServerFileStatus, RecentItems, Stats) are kept per install, never handed to another.
    /// </summary>
    class FileSync
    {
        static readonly string[] InstallFiles = { "AppStats", "ServerFileStatus", "RecentItems", "Stats" };
        /// <summary>
        /// A client copy written within this time of its download is the downloaded copy.
        /// </summary>
        static readonly TimeSpan DownloadWrite = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Per install and file: the exact change time of a file it was just asked to upload (the PUT's time is to the second).
        /// </summary>
        readonly Dictionary<string, DateTime> uploads = new Dictionary<string, DateTime>();
        readonly Installs installs;

        public FileSync(Installs installs)
        {
            this.installs = installs;
        }

        static bool IsInstallFile(string folder, string filename) => folder == null && InstallFiles.Any(filename.StartsWith);

        static string Key(string folder, string filename) => folder + "/" + filename;

        /// <summary>
        /// POST: the SyncStatus in, the SyncDelta out. PUT: one file (a JSON string; base64 for Pictures). GET: one file (or, without Filename, the end of the sync).
        /// </summary>
        public (int, byte[]) Answer(Install install, string method, NameValueCollection query, string body)
        {
            var account = installs.AccountFolder(install);
            if (method == "POST") return LocalServer.Json(Delta(install, account, JsonConvert.DeserializeObject<SyncStatus>(body)));
            var filename = query["Filename"];
            if (method == "GET" && filename == null) return LocalServer.Json("OK"); // the end of a sync
            var folder = string.IsNullOrEmpty(query["Folder"]) ? null : query["Folder"];
            if ((folder != null && folder != "Pictures") || string.IsNullOrEmpty(filename) || filename != Path.GetFileName(filename) || filename.StartsWith(".")) return LocalServer.NotFound;
            var path = Path.Combine(IsInstallFile(folder, filename) ? installs.InstallFolder(install) : account, folder ?? "", filename);
            var key = Key(folder, filename);

            if (method == "PUT")
            {
                var content = JsonConvert.DeserializeObject<string>(body) ?? "";
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (folder == null) File.WriteAllText(path, content);
                else File.WriteAllBytes(path, Convert.FromBase64String(content));
                if (!DateTime.TryParse(query["ClientFileTimeUTC"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var changed)) changed = DateTime.UtcNow;
                if (uploads.TryGetValue(install.ID + key, out var exact) && exact.Ticks / TimeSpan.TicksPerSecond == changed.Ticks / TimeSpan.TicksPerSecond) changed = exact;
                File.SetLastWriteTimeUtc(path, changed);
                install.Served.Remove(key);
                installs.Save();
                return LocalServer.Json("OK");
            }
            if (method != "GET" || !File.Exists(path)) return LocalServer.NotFound;
            install.Served[key] = new Served { Version = File.GetLastWriteTimeUtc(path), At = DateTime.UtcNow, Size = new FileInfo(path).Length };
            installs.Save();
            return LocalServer.Json(folder == null ? File.ReadAllText(path) : Convert.ToBase64String(File.ReadAllBytes(path)));
        }

        /// <summary>
        /// Compares change times. A copy the client wrote on downloading counts as the version it downloaded;
        /// a copy changed before the install joined an account that had files loses to the account's copy.
        /// </summary>
        SyncDelta Delta(Install install, string account, SyncStatus status)
        {
            var delta = new SyncDelta { LoggedInEmail = install.Email };
            var server = Files(account).Concat(Files(installs.InstallFolder(install))).ToDictionary(f => Key(f.Folder, f.Filename));
            foreach (var file in status.Files)
            {
                var key = Key(file.Folder, file.Filename);
                var changed = file.ChangedUTC;
                if (install.Served.TryGetValue(key, out var served) && file.Size == served.Size && (changed - served.At).Duration() < DownloadWrite) changed = served.Version;
                int order = server.TryGetValue(key, out var stored) ? changed.CompareTo(stored.ChangedUTC) : 1;
                if (stored != null && install.JoinedUTC > file.ChangedUTC && !IsInstallFile(file.Folder, file.Filename)) order = -1;
                server.Remove(key);
                if (order > 0)
                {
                    delta.NewerOnClient.Add(file);
                    uploads[install.ID + key] = file.ChangedUTC;
                }
                if (order < 0) delta.NewerOnServer.Add(stored);
            }
            delta.NewerOnServer.AddRange(server.Values);
            return delta;
        }

        static IEnumerable<SyncFileStatus> Files(string folder)
        {
            var pictures = Directory.CreateDirectory(Path.Combine(folder, "Pictures"));
            return pictures.Parent.GetFiles().Select(f => Status(null, f)).Concat(pictures.GetFiles().Select(f => Status("Pictures", f))).ToList();
        }

        static SyncFileStatus Status(string folder, FileInfo file) => new SyncFileStatus { Folder = folder, Filename = file.Name, Changed = file.LastWriteTime, ChangedUTC = file.LastWriteTimeUtc, Size = file.Length };
    }
}
