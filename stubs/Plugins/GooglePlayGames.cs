// Stands in for the Google Play Games sign-in service: it never signs anyone in by itself; only a test's SignInUser does.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    // Placeholder so that `using GooglePlayGames.BasicApi;` compiles (Lobby imports it, uses nothing).
    internal static class Placeholder { }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform instance;
        static string acceptedId, acceptedName, acceptedEmail;   // the account the sign-in service will accept
        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        static PlayGamesPlatform Instance { get { return instance ?? (instance = new PlayGamesPlatform()); } }

        // Makes this the active platform, so Social.localUser is its PlayGamesLocalUser.
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        // Test control only: afterwards Authenticate answers true with this user.
        public static void SignInUser(string id, string userName, string email)
        {
            acceptedId = id; acceptedName = userName; acceptedEmail = email;
        }

        // Test control only: forgets the account and signs the local user out.
        public static void SignOut()
        {
            acceptedId = acceptedName = acceptedEmail = null;
            Instance.user.Set(string.Empty, string.Empty, string.Empty);
        }

        public ILocalUser localUser { get { return user; } }

        internal static bool TrySignIn(PlayGamesLocalUser u)
        {
            if (acceptedId == null) { u.Set(string.Empty, string.Empty, string.Empty); return false; }
            u.Set(acceptedId, acceptedName ?? string.Empty, acceptedEmail ?? string.Empty);
            return true;
        }
    }

    public class PlayGamesLocalUser : ILocalUser
    {
        string mId = string.Empty, mName = string.Empty, mEmail = string.Empty;

        public string userName { get { return mName; } }
        public string id { get { return mId; } }
        public string Email { get { return mEmail; } }

        public void Authenticate(Action<bool> callback)
        {
            bool ok = PlayGamesPlatform.TrySignIn(this);
            if (callback != null) callback(ok);
        }

        internal void Set(string id, string name, string email)
        {
            mId = id; mName = name; mEmail = email;
        }
    }
}
