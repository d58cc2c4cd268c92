// Stand-in for Steamworks: start, shutdown and callback pump. Local only: it never contacts the real service.
namespace Steamworks
{
    public static class SteamAPI
    {
        static bool running;

        public static bool Init()
        {
            running = true;
            ulong user = SteamUser.GetSteamID().m_SteamID;
            string name = SteamFriends.GetPersonaName();
            SteamStore.Use(s => { s.Names[user.ToString()] = name; return true; });
            return true;
        }

        public static void Shutdown()
        {
            running = false;
            CallbackDispatcher.Clear();
        }

        public static bool IsSteamRunning() => running;

        public static void RunCallbacks() => CallbackDispatcher.Run();
    }
}
