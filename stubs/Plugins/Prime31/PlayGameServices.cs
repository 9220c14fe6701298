// Stand-in for Prime31 Play Game Services: never signed in; sign-in fails at once, achievements and scores go nowhere.
using System;

namespace Prime31
{
    public static class PlayGameServices
    {
        public static void enableDebugLog(bool shouldEnable)
        {
        }

        public static bool isSignedIn()
        {
            return false;
        }

        /// <summary>
        /// Raises GPGManager.authenticationFailedEvent: there is no Play Games account here.
        /// </summary>
        public static void authenticate()
        {
            GPGManager.RaiseAuthenticationFailed("Not signed in: Google Play Games is not available.");
        }

        public static void signOut()
        {
        }

        /// <summary>
        /// An empty player: nobody is signed in.
        /// </summary>
        public static GPGPlayerInfo getLocalPlayerInfo()
        {
            return new GPGPlayerInfo();
        }

        public static void showAchievements()
        {
        }

        public static void setAchievementSteps(string achievementId, int numSteps)
        {
        }

        public static void submitScore(string leaderboardId, long score)
        {
        }
    }

    public static class GPGManager
    {
        public static event Action<string> authenticationSucceededEvent;

        public static event Action<string> authenticationFailedEvent;

        internal static void RaiseAuthenticationFailed(string error)
        {
            if (authenticationFailedEvent != null)
            {
                authenticationFailedEvent(error);
            }
        }
    }

    public class GPGPlayerInfo
    {
        public string playerId = string.Empty;
        public string name = string.Empty;
    }
}
