// Stand-ins for what this screen only notifies (Fabric, Easy Anti-Cheat, PoolManager, other services' request
// factories, the error logger, analytics, A/B tests): each prints what it is given.
using System;
using UnityEngine;

namespace Fabric
{
    public class EventManager
    {
        public static readonly EventManager Instance = new EventManager();

        /// <summary>
        /// Only logs; in Fabric, posting an event triggers the audio it is set to play.
        /// </summary>
        public void PostEvent(string eventName) => Debug.Log("Fabric event: " + eventName);
    }
}

namespace NetworkFactory
{
    public static class NetworkManagerAsyncRequestFactory
    {
        public static void Cleanup() => Debug.Log("NetworkManagerAsyncRequestFactory.Cleanup");
    }
}

namespace ABTesting
{
    public static class ABTest
    {
        public static bool isDefined => true;
        public static string GetAbTestAnalyticsParamName() => "LoginABTest";
        public static string GetAbTestAnalyticsGroupName() => "Control";
        public static void SetIsNewUser(bool isNewUser, string publicId) => Debug.Log($"ABTest: {publicId}, new: {isNewUser}");
    }
}

public static class FriendsServicesAsyncRequestFactory
{
    public static void Cleanup() => Debug.Log("FriendsServicesAsyncRequestFactory.Cleanup");
}

public static class IAPServicesAsyncRequestFactory
{
    public static void Cleanup() => Debug.Log("IAPServicesAsyncRequestFactory.Cleanup");
}

public static class SquadServicesAsyncRequestFactory
{
    public static void Cleanup() => Debug.Log("SquadServicesAsyncRequestFactory.Cleanup");
}

public static class TutorialServicesAsyncRequestFactory
{
    public static void Cleanup() => Debug.Log("TutorialServicesAsyncRequestFactory.Cleanup");
}

public static class SpawnPool
{
    public static void CleanupStatic() => Debug.Log("SpawnPool.CleanupStatic");
}

public class EasyAntiCheatClient : MonoBehaviour
{
    public void Init() => Debug.Log("EasyAntiCheat: Init");
}

public static class ErrorLogger
{
    public static void PostErrorWithContext(string context, string message, string stackTrace) => Debug.Log("ErrorLogger: " + context + ": " + message);
}

public static class AnalyticsIvars
{
    public static void SetAndPersistUserData(string build, string publicId, bool isNewUser) => Debug.Log($"Analytics: {build}, {publicId}, new: {isNewUser}");

    public static void LogMPLoginEvent(Enum mode, Enum type, bool emailValidated, string abTest, string group) => Debug.Log($"Analytics login: {mode}, {type}, {emailValidated}, {abTest}/{group}");
}
