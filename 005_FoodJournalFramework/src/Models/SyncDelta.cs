/*
 * Carries the result of a sync comparison: the files newer on the client and on the server, both
 * lists starting empty. It also holds the login email, premium state, expiry and an action string,
 * for which Wait is the one named value.
 */
using System;
using System.Collections.Generic;

namespace FoodJournal.Framework.Models
{
    public class SyncDelta
    {
        public const string Action_Wait = "Wait";
        public List<SyncFileStatus> NewerOnClient { get; set; } = new List<SyncFileStatus>();
        public List<SyncFileStatus> NewerOnServer { get; set; } = new List<SyncFileStatus>();
        public string LoggedInEmail;
        public bool IsPremium;
        public DateTime? Expires;
        public string Action;
    }
}
