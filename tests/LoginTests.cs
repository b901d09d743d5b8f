/*
 * Drives the login scene through text commands and checks either the printed screen or the
 * captured Unity log. Each test gets a fresh instance: the constructor clears saved prefs and
 * environment overrides, subscribes to the log and rebuilds the scene, and Dispose unsubscribes
 * and deletes Build.txt. State such as PlayerPrefs, environment variables, the scene and the auth
 * stub's failure counts is static and shared, so the assembly attribute turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Login;
using Newtonsoft.Json.Linq;
using Svelto.ServiceLayer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LoginTests : IDisposable
{
    private const string kNextLevel = "LoadLevel: Lobby";
    /// <summary>
    /// Only Errors_FromTheServer writes this file, with 1234, and expects "Version 1234". Start
    /// expects "dev" when the file is absent, so Dispose deletes it after every test.
    /// </summary>
    private static readonly string kBuild = Path.Combine(AppContext.BaseDirectory, "Resources", "Build.txt");
    private readonly List<string> _log = new List<string>();

    public LoginTests()
    {
        PlayerPrefs.DeleteAll();
        Environment.SetEnvironmentVariable("SteamUser", null);
        Environment.SetEnvironmentVariable("GAME_SERVER_DATA", null);
        // The handler is subscribed before Build so that messages logged while the scene is built
        // are captured too.
        Application.logMessageReceived += OnLog;
        LoginScene.Build();
    }

    public void Dispose()
    {
        // The log event is static, so without this each earlier test instance would keep
        // collecting messages.
        Application.logMessageReceived -= OnLog;
        File.Delete(kBuild);
    }

    /// <summary>
    /// Only the message text is kept, so assertions match whole messages such as kNextLevel.
    /// </summary>
    private void OnLog(string condition, string stackTrace, LogType type) => _log.Add(condition);

    private static string Run(params string[] commands)
    {
        Array.ForEach(commands, c => LoginScene.Run(c));
        // The screen is read only after all commands have run, so Run() with no arguments simply
        // returns the current screen.
        return LoginScene.Run("look");
    }

    private static string LogIn(string identifier, string password) => Run("type identifier " + identifier, "type password " + password, "send LoginButton OnClick");

    [Fact]
    public void Start()
    {
        var screen = Run();
        Assert.Contains("Login/version: dev", screen);
        // An empty field prints as "name = " followed by a newline, which is how later tests check
        // that a field was cleared.
        Assert.Contains("Login/Panel/identifier = \n", screen);
        Assert.DoesNotContain("loadingScreen", screen);
        Assert.DoesNotContain("Steam", screen);
    }

    [Fact]
    public void LogIn_ReachesTheNextLevel()
    {
        LogIn("alice", "secret1");
        Assert.Contains("Logged in as RC user: alice, with display name: alice", _log);
        Assert.Contains(kNextLevel, _log);
    }

    [Fact]
    public void LogIn_AsksForAnEmailWhenTheUserHasNone()
    {
        // carol's account yields an access token without an e-mail, so the capture page appears
        // and the next level only loads once an address is submitted.
        Assert.Contains("Login/EmailCapture", LogIn("carol", "secret3"));
        Assert.DoesNotContain(kNextLevel, _log);
        Run("type emailInput carol@example.com", "send EmailCapture OnSubmitEmail");
        Assert.Contains(kNextLevel, _log);
    }

    [Fact]
    public void RememberMe()
    {
        Run("type rememberMe true", "send Login OnValueChangeRememberMe");
        LogIn("alice", "secret1");
        LoginScene.Build();
        // After the rebuild, identifier, password and the toggle come back from PlayerPrefs; the
        // second round turns the toggle off, logs in again, and expects the password to be empty
        // after the next rebuild.
        Assert.Contains("identifier = alice\nLogin/Panel/password = secret1\nLogin/Panel/rememberMe [True]", Run());
        Run("type rememberMe false", "send Login OnValueChangeRememberMe");
        LogIn("alice", "secret1");
        LoginScene.Build();
        Assert.Contains("password = \n", Run());
    }

    [Fact]
    public void Errors_ShowTheDialogWhoseOkClosesIt()
    {
        // An empty identifier is caught before the auth service is asked, and its message differs
        // from the service's wrong-password message.
        Assert.Contains("errorDialog/description: Please enter your name or e-mail address.", LogIn("", "secret1"));
        var screen = Run("send errorDialog OnButtonClick", "type identifier alice", "type password nope", "send LoginButton OnClick");
        Assert.Contains("description: Wrong name, e-mail or password.\nLogin/errorDialog/button: OK", screen);
        Assert.DoesNotContain("errorDialog", Run("send errorDialog OnButtonClick"));
        LogIn("alice", "secret1");
        Assert.Contains(kNextLevel, _log);
    }

    [Fact]
    public void Errors_TooManyAttemptsOpenTheirDialog()
    {
        LogIn("dave", "1");
        // The typed fields keep "dave" and "1", so each click repeats the failed login. The first
        // LogIn makes the count 1, the two clicks make it 2 and then 3, and at 3 the
        // too-many-attempts dialog opens.
        var screen = Run("send errorDialog OnButtonClick", "send LoginButton OnClick", "send errorDialog OnButtonClick", "send LoginButton OnClick");
        Assert.Contains("Login/accountUnverifiedDialog", screen);
        Run("send accountUnverifiedDialog OnContactSupport");
        Assert.Contains("OpenURL: https://robocraftgame.com/support", _log);
        // A success resets dave's shared failure count to 0, so later tests start clean.
        LogIn("dave", "secret4");
        Assert.Contains(kNextLevel, _log);
    }

    [Theory]
    [InlineData("ConfigAssetMaintenanceModeRequest.maintenanceMode", "true", false, "(error 105)")]
    [InlineData("MaintenanceModeCheckRequest.inMaintainenceMode", "true", true, "(error 105)")]
    [InlineData("Config.latestBuild", "1300", false, "(error 104)")]
    [InlineData("CheckSavegameVersionRequest", "1300", true, "(error 104)")]
    [InlineData("ValidateUserRequest", null, true, "no answer for ValidateUserRequest.")]
    public void Errors_FromTheServer(string entry, string value, bool logIn, string error)
    {
        var data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameServer.json")));
        if (value == null)
        {
            data.Remove(entry);
        }
        else
        {
            data.SelectToken(entry).Replace(JToken.Parse(value));
        }
        var file = Path.Combine(AppContext.BaseDirectory, "Edited.json");
        File.WriteAllText(file, data.ToString());
        // The server stub rereads the named file on every Ask, so the override takes effect right
        // away; the next test's constructor clears it again.
        Environment.SetEnvironmentVariable("GAME_SERVER_DATA", file);
        File.WriteAllText(kBuild, "1234");
        // The scene is rebuilt after the file and build number change, so its startup requests see
        // the new data.
        LoginScene.Build();
        var screen = logIn ? LogIn("alice", "secret1") : Run();
        Assert.Contains("Login/version: Version 1234", screen);
        Assert.Contains(error + "\nLogin/errorDialog/button: " + (value == null ? "OK" : "Quit"), screen);
        Run("send errorDialog OnButtonClick");
        Assert.Equal(value != null, _log.Contains("Application.Quit"));
    }

    [Fact]
    public void DisplayName_FlaggedUserChoosesAFreeOne()
    {
        Assert.Contains("Login/_displayNameDialog/names: bob (bob)", LogIn("bob", "secret2"));
        // "alice" is refused because the stub compares it, ignoring case, with every other
        // account's display name or, where none is set, its name.
        var screen = Run("type nameInput alice", "send _displayNameDialog OnConfirm");
        Assert.Contains("Login/_displayNameDialog/prefix: The display name alice is taken.", screen);
        Run("type nameInput Robert", "send _displayNameDialog OnConfirm");
        Assert.Contains("Logged in as RC user: bob, with display name: Robert", _log);
        Assert.Contains(kNextLevel, _log);
    }

    [Fact]
    public void Steam()
    {
        Assert.Contains("Login/SteamLogin", Run("send Login OnSwapToSteamLoginClicked"));
        Environment.SetEnvironmentVariable("SteamUser", "dave_steam");
        LoginScene.Build();
        // With SteamUser set before the rebuild, the name and password panel is not shown at all.
        Assert.DoesNotContain("Login/Panel", Run());
        Run("send SteamLogin OnLoginWithSteamClicked");
        Assert.Contains("Logged in as RC user: dave, with display name: dave_steam", _log);
        Assert.Contains(kNextLevel, _log);
    }

    [Fact]
    public void Pages_PauseMenuAndClosing()
    {
        Run("send Login OnClickRegisterButton", "send Login OnClickRecoverPassword");
        // The URLs come from the format strings in StringTableRobots with {0} filled by the
        // language code "en".
        Assert.Contains("OpenURL: robocraftgame.com/register?lang=en", _log);
        Assert.Contains("OpenURL: robocraftgame.com/forgot-password?lang=en", _log);
        Assert.Contains("PauseMenu/menu", Run("key Escape"));
        UnityEngine.Object.Destroy(GameObject.Find("Login"));
        // Destroying the scene's root object has to trigger the pool cleanup, which the stub makes
        // visible as a log line.
        Assert.Contains("SpawnPool.CleanupStatic", _log);
    }

    [Fact]
    public void Factory_CreatesEachRequestAndEachAnswers()
    {
        Answers<ConfigAssetMaintenanceModeRequest, ConfigAssetMaintenanceMode>();
        Answers<LoadQualityLevelsDataRequest, QualityLevelDataVO>();
        Answers<ValidateUserRequest, BaseUser>();
        Answers<CheckSavegameVersionRequest, int>();
        Answers<MultiProfileRequest, object>();
        Answers<AnnouncementRequest, AnnouncementVO>();
        Answers<MaintenanceModeCheckRequest, MaintenanceModeCheckVO>();
        Answers<LoadAssetBundlesRequest, List<string>>();
        Answers<ValidatePlayerLevelRequest, object>();
        Answers<AssetBundleHashRequest, Dictionary<string, string>>();
    }

    private static void Answers<R, T>() where R : IServiceRequest<T>
    {
        object answer = null;
        // A new factory is made for each request, so no request shares state with another through
        // its factory.
        var request = new LoginWebservicesRequestFactory().Create<R>();
        // Only the success callback is given; failed stays null, so a failing request leaves
        // answer null and the assertion fails.
        request.SetAnswer(new ServiceAnswer<T>(a => answer = a));
        request.Execute();
        // One Engine.Frame call is allowed before the check, so a request may answer during that
        // frame and not only inside Execute.
        Engine.Frame();
        Assert.NotNull(answer);
    }
}
