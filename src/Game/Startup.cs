/*
 * Runs the startup steps that come before and around login. It loads the server config into a
 * shared dictionary, then runs a maintenance check that either reports a fatal error to the login
 * or hides its loading screen. A build check compares the embedded build with the latest one,
 * taken from the config or from a request. It picks a quality level from memory or a device
 * override, and it walks the asset bundle list before loading the next level. The parameterless
 * build check depends on the config having been loaded first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Login;
using Svelto.ServiceLayer;
using Svelto.Tasks;
using UnityEngine;

public static class ConfigAssetProcessor
{
    public static Dictionary<string, object> config;

    /// <summary>
    /// Yields once first, so loading happens on the routine's second step; on an error body it
    /// throws and onLoaded is never called.
    /// </summary>
    public static IEnumerator LoadConfigAsset(Action onLoaded)
    {
        yield return null;
        if (!GameServer.Ask("Config", null, out var body))
        {
            throw new Exception(body);
        }
        config = JsonUtility.FromJson<Dictionary<string, object>>(body);
        onLoaded();
    }
}

public class ConfigAssetMaintenanceMode
{
    public bool maintenanceMode;
    public string maintenanceMessage;

    // In maintenance the login gets a must-quit error (its text after the prefix), else the start's loading screen ends.
    internal static T CALL_CONFIG_ASSET<T>(string messagePrefix, Login.Login login) where T : ConfigAssetMaintenanceMode, new()
    {
        // Returned at once with defaults (false, null); its fields fill only when the answer
        // arrives.
        var result = new T();
        var request = new LoginWebservicesRequestFactory().Create<ConfigAssetMaintenanceModeRequest>();
        // No failure callback is given, so a server error surfaces as the request's thrown
        // exception.
        request.SetAnswer(new ServiceAnswer<ConfigAssetMaintenanceMode>(mode =>
        {
            (result.maintenanceMode, result.maintenanceMessage) = (mode.maintenanceMode, mode.maintenanceMessage);
            if (mode.maintenanceMode)
            {
                // A prefix "Down: " and message "back soon" give "Down: back soon (error 105)".
                login.OnFatalLoginError(new WebServices.QuitDueToMaintenanceException(messagePrefix + mode.maintenanceMessage));
            }
            else
            {
                login.ShowLoadingScreen(false);
            }
        }));
        request.Execute();
        return result;
    }
}

public class CheckGameVersion
{
    public static readonly CheckGameVersion instance = new CheckGameVersion();

    // -1: a development client, never checked.
    public static int EmbeddedVersion()
    {
        var build = Resources.Load("Build") as TextAsset;
        // Trims the text, so "1234\n" gives 1234; text that is not an integer throws
        // FormatException.
        return build == null ? -1 : int.Parse(build.text.Trim());
    }

    /// <summary>
    /// Convert.ToInt32 takes whatever numeric type the JSON value arrives as; a missing
    /// "latestBuild" key throws KeyNotFoundException.
    /// </summary>
    public void CheckLatestBuild() => Check(Convert.ToInt32(ConfigAssetProcessor.config["latestBuild"]));

    public void CheckLatestBuild(ServiceRequestFactory factory, Action<int> onClientVersion)
    {
        var request = factory.Create<CheckSavegameVersionRequest>();
        request.SetAnswer(new ServiceAnswer<int>(serverBuild =>
        {
            Check(serverBuild);
            // Reached only when Check does not throw.
            onClientVersion(EmbeddedVersion());
        }));
        request.Execute();
    }

    private static void Check(int latestBuild)
    {
        var build = EmbeddedVersion();
        // Build 100 against a latest of 101 throws; 101 or newer passes, and -1 is never checked.
        if (build != -1 && build < latestBuild)
        {
            throw new CheckGameVersionException("This client is build " + build + ", the latest is " + latestBuild + ": please update Robocraft.");
        }
    }
}

public class AutoQualityChooser
{
    // performanceData: the least memory (MB) of each level; overrideTable: a level by graphics device.
    public void CalculateQualityLevels(int[] performanceData, Dictionary<string, int> overrideTable)
    {
        if (!overrideTable.TryGetValue(SystemInfo.graphicsDeviceName, out var level))
        {
            // Takes the last threshold the memory meets, so thresholds are read as ascending:
            // {1024, 4096, 8192} with 6000 MB gives level 1, and memory below all of them gives
            // -1.
            level = Array.FindLastIndex(performanceData, memory => SystemInfo.systemMemorySize >= memory);
        }
        QualitySettings.SetQualityLevel(level);
    }
}

public static class AssetDependencies
{
    private const string kNextLevel = "Lobby";

    public static ITaskRoutine StartAssetBundleDownload(bool skipHashCheck, GenericLoadingScreen loadingScreen) => TaskRunner.Instance.Run(Download(skipHashCheck, loadingScreen));

    private static IEnumerator Download(bool skipHashCheck, GenericLoadingScreen loadingScreen)
    {
        var factory = new LoginWebservicesRequestFactory();
        List<string> bundles = null;
        // Skipping the hash check starts with an empty table, so the wait below waits for the
        // bundle list alone.
        var hashes = skipHashCheck ? new Dictionary<string, string>() : null;
        var bundlesRequest = factory.Create<LoadAssetBundlesRequest>();
        bundlesRequest.SetAnswer(new ServiceAnswer<List<string>>(list => bundles = list));
        bundlesRequest.Execute();
        if (!skipHashCheck)
        {
            var hashRequest = factory.Create<AssetBundleHashRequest>();
            hashRequest.SetAnswer(new ServiceAnswer<Dictionary<string, string>>(answer => hashes = answer));
            hashRequest.Execute();
        }
        // Polls once per step until both answers have set their variables.
        while (bundles == null || hashes == null)
        {
            yield return null;
        }
        for (var i = 0; i < bundles.Count; i++)
        {
            // Shows progress such as "2/5" in place of {0} in the string.
            loadingScreen.text = StringTableBase<StringTable>.Instance.GetReplaceString("Lang_LoginDownloading", null, (i + 1) + "/" + bundles.Count);
            // A bundle with no hash logs an empty hash.
            Debug.Log("Asset bundle " + bundles[i] + " " + hashes.GetValueOrDefault(bundles[i]));
            yield return null;
        }
        Application.LoadLevel(kNextLevel);
    }
}
