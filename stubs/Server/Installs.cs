// Local stand-in for the app's servers: the installs, their secrets and their sign-in by e-mailed PIN.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace FoodJournal.Server
{
    class Install
    {
        public string ID, Secret, Email, PinEmail, Pin;
        public DateTime PinExpiresUTC;
        /// <summary>
        /// When this install joined an account that already had files; its copies changed before then lose to the account's.
        /// </summary>
        public DateTime? JoinedUTC;
        /// <summary>
        /// Per "Folder/Filename": the server copy this install last downloaded, and when.
        /// </summary>
        public Dictionary<string, Served> Served = new Dictionary<string, Served>();
    }

    class Served
    {
        public DateTime Version, At;
        public long Size;
    }

    /// <summary>
    /// Kept in installs.json. An account is the signed-in e-mail, else the install itself.
    /// </summary>
    class Installs
    {
        readonly string root, file;
        readonly Dictionary<string, Install> all;

        public Installs(string root)
        {
            this.root = root;
            file = Path.Combine(root, "installs.json");
            all = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, Install>>(File.ReadAllText(file)) : new Dictionary<string, Install>();
        }

        public void Save() => File.WriteAllText(file, JsonConvert.SerializeObject(all, Formatting.Indented));

        public string AccountFolder(Install install) => Path.Combine(root, "accounts", install.Email == null ? install.ID : "mail-" + Safe(install.Email));

        public string InstallFolder(Install install) => Path.Combine(root, "installs", install.ID);

        static string Safe(string email) => string.Concat(email.Select(c => char.IsLetterOrDigit(c) || "@.-_".IndexOf(c) >= 0 ? c : '_'));

        /// <summary>
        /// The install, when the secret is the one it first came with; null otherwise (not authorized).
        /// </summary>
        public Install Authorize(string id, string secret)
        {
            if (!Guid.TryParse(id, out var guid) || guid == Guid.Empty || string.IsNullOrEmpty(secret)) return null;
            if (!all.TryGetValue(guid.ToString(), out var install))
            {
                all[guid.ToString()] = install = new Install { ID = guid.ToString(), Secret = secret };
                Save();
            }
            return install.Secret == secret ? install : null;
        }

        /// <summary>
        /// requestpin (body: the e-mail), validatepin (body: Email and PinCode) or logout; null for another action.
        /// </summary>
        public string SignIn(Install install, string action, bool deleteAccount, string body)
        {
            switch (action)
            {
                case "requestpin":
                    var email = JsonConvert.DeserializeObject<string>(body)?.Trim().ToLowerInvariant();
                    if (email == null || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return "Error";
                    var bytes = new byte[4];
                    using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
                    install.PinEmail = email;
                    install.Pin = (BitConverter.ToUInt32(bytes, 0) % 1000000).ToString("D6");
                    install.PinExpiresUTC = DateTime.UtcNow.AddMinutes(15);
                    File.WriteAllText(Path.Combine(root, "outbox", $"pin-{Safe(email)}.txt"), install.Pin);
                    break;
                case "validatepin":
                    var typed = JsonConvert.DeserializeAnonymousType(body, new { Email = "", PinCode = "" });
                    if (install.Pin == null || install.PinEmail != typed.Email?.Trim().ToLowerInvariant()) return "Invalid";
                    if (install.PinExpiresUTC < DateTime.UtcNow) return "Expired";
                    if (install.Pin != typed.PinCode?.Trim()) return "Invalid";
                    Link(install, install.PinEmail);
                    break;
                case "logout":
                    if (deleteAccount && install.Email != null)
                    {
                        var account = AccountFolder(install);
                        if (Directory.Exists(account)) Directory.Delete(account, true);
                        foreach (var other in all.Values.Where(i => i.Email == install.Email).ToList()) Unlink(other);
                    }
                    Unlink(install);
                    break;
                default:
                    return null;
            }
            Save();
            return "OK";
        }

        /// <summary>
        /// A new account takes over the install's files; an account with files keeps its own and the install's earlier changes lose to them.
        /// </summary>
        void Link(Install install, string email)
        {
            var own = install.Email == null ? AccountFolder(install) : null;
            install.Email = email;
            install.Pin = null;
            install.Served.Clear();
            var account = AccountFolder(install);
            install.JoinedUTC = Directory.Exists(account) && Directory.EnumerateFiles(account, "*", SearchOption.AllDirectories).Any() ? DateTime.UtcNow : (DateTime?)null;
            if (own == null || !Directory.Exists(own)) return;
            if (install.JoinedUTC != null)
            {
                Directory.Delete(own, true);
                return;
            }
            if (Directory.Exists(account)) Directory.Delete(account, true);
            Directory.Move(own, account);
        }

        static void Unlink(Install install)
        {
            install.Email = null;
            install.JoinedUTC = null;
            install.Served.Clear();
        }
    }
}
