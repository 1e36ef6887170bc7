// Stand-in for the OpenTok server SDK (not served): sessions, tokens and archives made on this machine, no video service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace OpenTokSDK
{
    public enum Role { PUBLISHER }

    public enum MediaMode { RELAYED, ROUTED }

    public enum ArchiveMode { MANUAL, ALWAYS }

    public class OpenTok
    {
        readonly int apiKey;
        readonly string apiSecret;
        readonly Dictionary<string, ArchiveList> archives = new Dictionary<string, ArchiveList>();

        public OpenTok(int apiKey, string apiSecret)
        {
            this.apiKey = apiKey;
            this.apiSecret = apiSecret;
        }

        /// <summary>A new session id; a session archived ALWAYS gets its archive at once.</summary>
        public Session CreateSession(string location, MediaMode mediaMode, ArchiveMode archiveMode)
        {
            var session = new Session(this, Guid.NewGuid().ToString("N"));
            archives[session.Id] = new ArchiveList();
            if (archiveMode == ArchiveMode.ALWAYS) archives[session.Id].Add(new Archive { Id = Guid.NewGuid() });
            return session;
        }

        /// <summary>A token naming the key, session, role, expiry and data, signed with the secret.</summary>
        public string GenerateToken(string sessionId, Role role = Role.PUBLISHER, double expireTime = 0, string data = null, List<string> initialLayoutList = null)
        {
            var layout = initialLayoutList == null ? "" : string.Join(" ", initialLayoutList);
            var text = $"{apiKey}|{sessionId}|{role}|{expireTime}|{data}|{layout}|{Guid.NewGuid():N}";
            var signature = HMACSHA256.HashData(Encoding.UTF8.GetBytes(apiSecret), Encoding.UTF8.GetBytes(text));
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) + "." + Convert.ToHexString(signature);
        }

        /// <summary>The session's archives from offset, at most count of them.</summary>
        public ArchiveList ListArchives(int offset, int count, string sessionId)
        {
            var list = new ArchiveList();
            if (archives.TryGetValue(sessionId, out var all)) list.AddRange(all.Skip(offset).Take(count));
            return list;
        }
    }

    public class Session
    {
        readonly OpenTok openTok;

        internal Session(OpenTok openTok, string id)
        {
            this.openTok = openTok;
            Id = id;
        }

        public string Id { get; }

        public string GenerateToken() => openTok.GenerateToken(Id);
    }

    public class Archive
    {
        public Guid Id { get; set; }
    }

    public class ArchiveList : List<Archive>
    {
    }
}
