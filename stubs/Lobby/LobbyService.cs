// Stand-in for the platform's lobby service (sessions, members, invitations, version tag), shared by every process on this machine through LobbyStore.
using System;
using System.Collections.Generic;

namespace Lobby
{
    public static class LobbyService
    {
        public enum JoinResult { Joined, NoSuchSession, OtherVersion, Locked, Full, AlreadyMember }

        /// <summary>The friend (by name) the user picks in the overlay's invite dialog; null or an unknown name closes the dialog.</summary>
        public static string friendToInvite;

        /// <summary>Records the user and returns the service's version tag, the newest game version seen.</summary>
        public static int SignIn(ulong user, string name, int version)
        {
            return LobbyStore.Use(s => { s.Users[user] = name; s.Version = Math.Max(s.Version, version); return s.Version; });
        }

        public static LobbySession Create(ulong owner, string name, bool isPublic, int version)
        {
            return LobbyStore.Use(s =>
            {
                var l = new LobbySession { Id = s.NextId++, Owner = owner, Public = isPublic, Version = version };
                l.Members.Add(new LobbyMember { Id = owner, Name = name, Seen = LobbyStore.Now });
                s.Sessions.Add(l);
                return l;
            });
        }

        /// <summary>
        /// The open public sessions of that version: unlocked, one slot free. A user who hosts an open
        /// session sees only the older ones, so that two hosts searching at once do not swap.
        /// </summary>
        public static List<LobbySession> Search(ulong user, int version)
        {
            return LobbyStore.Use(s =>
            {
                LobbySession own = s.Sessions.Find(l => l.Owner == user && !l.Locked);
                return s.Sessions.FindAll(l => l.Public && !l.Locked && l.Members.Count < 2 && l.Version == version && (own == null || l.Id < own.Id));
            });
        }

        public static JoinResult Join(ulong id, ulong user, string name, int version)
        {
            return LobbyStore.Use(s =>
            {
                LobbySession l = s.Find(id);
                if (l == null) return JoinResult.NoSuchSession;
                if (l.Version != version) return JoinResult.OtherVersion;
                if (l.Members.Exists(m => m.Id == user)) return JoinResult.AlreadyMember;
                if (l.Locked) return JoinResult.Locked;
                if (l.Members.Count >= 2) return JoinResult.Full;
                l.Members.Add(new LobbyMember { Id = user, Name = name, Seen = LobbyStore.Now });
                return JoinResult.Joined;
            });
        }

        /// <summary>Marks the user as still there (in session id, if any); returns that session, null when it has closed, and the session the user is invited to, 0 for none.</summary>
        public static (LobbySession session, ulong invitation) Poll(ulong user, ulong id)
        {
            return LobbyStore.Use(s =>
            {
                LobbySession l = s.Find(id);
                LobbyMember me = l == null ? null : l.Members.Find(m => m.Id == user);
                if (me != null) me.Seen = LobbyStore.Now;
                ulong invitation;
                s.Invitations.TryGetValue(user, out invitation);
                return (me == null ? null : l, invitation);
            });
        }

        /// <summary>Any member may lock; a locked session is no longer found nor joined.</summary>
        public static bool Lock(ulong id, ulong user)
        {
            return LobbyStore.Use(s =>
            {
                LobbySession l = s.Find(id);
                if (l == null || !l.Members.Exists(m => m.Id == user)) return false;
                l.Locked = true;
                return true;
            });
        }

        public static void Leave(ulong id, ulong user)
        {
            LobbyStore.Use(s =>
            {
                LobbySession l = s.Find(id);
                if (l != null) l.Members.RemoveAll(m => m.Id == user);
                if (l != null && l.Owner == user) s.Sessions.Remove(l);
                return true;
            });
        }

        /// <summary>The overlay's invite dialog: invites friendToInvite to session id; false when the user closed the dialog.</summary>
        public static bool InviteDialog(ulong id)
        {
            string friend = friendToInvite;
            return LobbyStore.Use(s =>
            {
                foreach (KeyValuePair<ulong, string> u in s.Users)
                    if (friend != null && u.Value == friend && s.Find(id) != null) { s.Invitations[u.Key] = id; return true; }
                return false;
            });
        }

        /// <summary>Removes and returns the session the user is invited to, 0 for none.</summary>
        public static ulong TakeInvitation(ulong user)
        {
            return LobbyStore.Use(s =>
            {
                ulong id;
                if (s.Invitations.TryGetValue(user, out id)) s.Invitations.Remove(user);
                return id;
            });
        }

        public static void SetPort(ulong id, int port)
        {
            LobbyStore.Use(s => { LobbySession l = s.Find(id); if (l != null) l.Port = port; return true; });
        }

        /// <summary>The host's port, 0 until it is published or when the session has closed.</summary>
        public static int GetPort(ulong id)
        {
            return LobbyStore.Use(s => { LobbySession l = s.Find(id); return l == null ? 0 : l.Port; });
        }
    }
}
