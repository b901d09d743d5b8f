/*
 * Drives the login screen from startup to asset download. Awake loads config and then checks
 * maintenance mode, Start restores remembered credentials and picks the Steam or identifier panel,
 * and the login button starts authentication. A successful authentication decodes the access
 * token, may ask for a new display name, initializes the user and then chains service requests
 * (version check, maintenance check, quality data with user validation, multi-profile, email
 * capture, player level), each starting the next from its callback. Every stage reports failure by
 * writing _errorMessage, and Update turns a non-empty message into a dialog, disables the
 * component and lets the dialog's callback enable it again or quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Services;
using Fabric;
using JWT;
using RoboAuthService;
using RoboAuthService.Steam;
using UnityEngine;
using UnityEngine.Serialization;
using Utility;
using Svelto.ServiceLayer;
using Svelto.Tasks;
using Console = Utility.Console;

namespace Login
{
    internal class Login : MonoBehaviour
    {
        /// <summary>
        /// Remembered-login keys; Username and Password values go through StringUtil.Encrypt when
        /// saved and Decrypt when read in Start, and Email is only ever read.
        /// </summary>
        private const string kPlayerPrefsRememberMe = "RememberMe";
        private const string kPlayerPrefsUsername = "Username";
        private const string kPlayerPrefsEmail = "Email";
        private const string kPlayerPrefsPassword = "Password";

        /// <summary>
        /// Shared error channel: callbacks, the log hook and field validation write here, and
        /// Update shows the message once and resets it to empty, so empty means no error is
        /// pending.
        /// </summary>
        private string _errorMessage = string.Empty;
        private string _stackTrace = string.Empty;

        /// <summary>
        /// FormerlySerializedAs keeps values serialized under the old name username attached to
        /// this field.
        /// </summary>
        [FormerlySerializedAs("username")]
        [SerializeField]
        private UIInput identifier;

        [SerializeField]
        private UIInput password;

        [SerializeField]
        private UIToggle rememberMe;

        [SerializeField]
        private GenericErrorDialogue errorDialog;
        [SerializeField]
        private UIPanel Panel;
        [SerializeField]
        private UIButton LoginWithSteam;
        [SerializeField]
        private EmailCapture EmailCapture;
        [SerializeField]
        private UISprite PanelDark;
        [SerializeField]
        private TooManyEmailConfirmationDialog accountUnverifiedDialog;
        [SerializeField]
        private EasyAntiCheatClient antiCheat;

        [SerializeField]
        private UILabel version;
        [SerializeField]
        private UITable collapsibleUITable;

        public GenericLoadingScreen loadingScreen;
        /// <summary>
        /// Mirrors the toggle through OnValueChangeRememberMe; HandleOnLoginSuccess reads it to
        /// decide what to persist.
        /// </summary>
        public bool RememberMe;

        /// <summary>
        /// Routine returned by the asset-bundle download that ValidatePlayerLevel starts; it stays
        /// null until then, and LogLoginError stops it when set.
        /// </summary>
        private ITaskRoutine _loadingRoutine;

        private LoginWebservicesRequestFactory _loginWebservicesRequestFactory;

        private SetupSplashScreenPauseMenu _pauseMenu;
        /// <summary>
        /// Stays Launcher unless InitialiseSteamLogin finds Steam connected; sent with the login
        /// analytics event.
        /// </summary>
        private AnalyticsLaunchMode _analyticsLaunchMode = AnalyticsLaunchMode.Launcher;
        private AnalyticsLoginType _analyticsLoginType;
        private bool _errorLogReady;
        /// <summary>
        /// Only ever ORed to true in this class, so after one fatal error every later error dialog
        /// offers Quit.
        /// </summary>
        private bool _errorMustQuit;
        /// <summary>
        /// Starts true so Show removes the Steam button and shrinks the backdrop at most once.
        /// </summary>
        private bool _steamLoginShowing = true;
        /// <summary>
        /// Kept from the last successful login so the display-name dialog can re-enter
        /// HandleOnLoginSuccess with the same login method.
        /// </summary>
        private bool _steamLogin;
        public GameObject steamLogo;
        public SteamLogin SteamLogin;
        public InputDialogController displayNameDialog;
        [SerializeField]
        private InputDialog _displayNameDialog;
        private string _emailFromAuth;
        private string _password;
        private string _identifier;

        /// <summary>
        /// Filled from the decoded token; used by the display-name dialog, remember-me storage,
        /// user initialization and analytics.
        /// </summary>
        private string _publicIDFromAuth;
        private string _displayNameFromAuth;

        #region Login

        public void OnSubmitPassword()
        {
            // UIInput.current is the input that raised the submit event, so its text becomes the
            // stored password.
            SubmitPassword(UIInput.current.value);
        }

        public void OnSubmitUsername()
        {
            SubmitIdentifier(UIInput.current.value);
        }

        public void OnValueChangeRememberMe()
        {
            RememberMe = rememberMe.value;
        }

        public void OnClickRegisterButton()
        {
            Application.OpenURL(string.Format(StringTableRobots.RegisterUrl, StringTableBase<StringTable>.Instance.GetString("Lang_Code")));
        }

        /// <summary>
        /// The user is reset before the guards, so even a click ignored because of the loading
        /// screen or an open error dialog clears the current user.
        /// </summary>
        public void OnClickLoginButton()
        {
            Console.Log("Login Button Clicked");
            Authentication.User.Reset();

            if (loadingScreen.gameObject.activeInHierarchy)
            {
                return;
            }
            if (errorDialog.isOpen)
            {
                return; // stop the user being able to try logging in if an error dialog is still displayed
            }
            // On an empty field IdentifierPreAuthentication writes an error message instead, and
            // Update then shows it as a dialog.
            if (IdentifierPreAuthentication())
            {
                PreAuthentication(LoginWithIdentifierCallback);
            }
        }

        /// <summary>
        /// Showing the loading screen first also makes later login clicks and identifier submits
        /// return early while authentication runs.
        /// </summary>
        public void PreAuthentication(Action authenticate)
        {
            ShowLoadingScreen(true);
            Console.Log("PreAuthentication");
            authenticate();
        }

        public void ShowLoadingScreen(bool show)
        {
            loadingScreen.gameObject.SetActive(show);
        }

        public void Show(bool show)
        {
            if (Panel != null)
            {
                Panel.enabled = show;
                Panel.gameObject.SetActive(show);
                // When Steam is not connected, the first call hides the Steam button and takes 36
                // units off the dark panel's height; clearing _steamLoginShowing sends every later
                // call to the else branch.
                if (!SteamConnector.Instance.HasConnected() && _steamLoginShowing)
                {
                    PanelDark.height -= 36;
                    LoginWithSteam.enabled = false;
                    LoginWithSteam.gameObject.SetActive(false);
                    _steamLoginShowing = false;
                }
                else
                {
                    LoginWithSteam.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Swaps panels: hides the identifier panel and shows the Steam login panel.
        /// </summary>
        public void OnSwapToSteamLoginClicked()
        {
            Show(false);
            SteamLogin.Show(true);
        }

        public void OnClickRecoverPassword()
        {
            Application.OpenURL(string.Format(StringTableRobots.ForgotUrl, StringTableBase<StringTable>.Instance.GetString("Lang_Code")));
        }
        #endregion


        /// <summary>
        /// Records the login type for analytics, then shares the success path with Steam logins.
        /// </summary>
        public void OnEmailLoginSuccess(Dictionary<string, object> jsonData)
        {
            _analyticsLoginType = AnalyticsLoginType.Username;
            HandleOnLoginSuccess(jsonData, false);
        }

        public void OnSteamLoginSuccess(Dictionary<string, object> jsonData, string steamId)
        {
            _analyticsLoginType = AnalyticsLoginType.Steam;
            HandleOnLoginSuccess(jsonData, true, steamId);
        }

        /// <summary>
        /// This login error indicates the game should be terminated. You should be instructed what to do
        /// if this is the case.
        /// </summary>
        public void OnFatalLoginError(Exception e)
        {
            OnLoginError(e, true);
        }

        public void OnLoginError(Exception e)
        {
            OnLoginError(e, false);
        }

        /// <summary>
        /// Only records the failure; the closing sound plays now, while the dialog appears on the
        /// next Update that sees the non-empty message.
        /// </summary>
        private void OnLoginError(Exception e, bool permanentFatalError)
        {
            EventManager.Instance.PostEvent(AudioFabricEvent.Name(AudioFabricGameEvents.UIMenuClosed));
            _errorMessage = e.Message;
            _stackTrace = e.StackTrace;
            _errorMustQuit |= permanentFatalError;
        }


        private void Awake()
        {
            InitializeStaticClasses();
            // Routes logged exceptions and asserts into OnGenericError so they surface as login
            // errors; OnDestroy removes this hook.
            UnityLoggerCallback.AddLogger(OnGenericError);
         
            // The player keeps running while unfocused and is capped at 60 frames per second.
            Application.runInBackground = true;
            Application.targetFrameRate = 60;
            
            Console.Log("Time: " + DateTime.Now);
            Console.Log("Time: " + DateTime.UtcNow);
            Console.Log("SystemMemorySize: " + SystemInfo.systemMemorySize);
            Console.Log("ProcessorType: " + SystemInfo.processorType);
            Console.Log("OperatingSystem: " + SystemInfo.operatingSystem);
            Console.Log("Unity Version: " + Application.unityVersion);
            Console.Log("Platform: " + Application.platform);
            Console.Log("GraphicsShaderLevel: " + SystemInfo.graphicsShaderLevel);
            Console.Log("GraphicsDeviceName: " + SystemInfo.graphicsDeviceName);
            Console.Log("GraphicsDeviceType: " + SystemInfo.graphicsDeviceType);
            Console.Log("GraphicsDeviceID: " + SystemInfo.graphicsDeviceID);
            
            // Update enables this pause menu when Escape is held and no loading screen is showing.
            _pauseMenu = FindObjectOfType<SetupSplashScreenPauseMenu>(); 

            // Starts the config coroutine, which ends by calling CheckMaintenanceMode; this runs
            // before Start creates the request factory.
            LoadConfigData();
            
            // A Build text asset in Resources supplies the version number for the label; without
            // it the dev version string is shown.
            var versionFile = Resources.Load("Build") as TextAsset;
            if (versionFile != null)
            {
                version.text = StringTableBase<StringTable>.Instance.GetReplaceString("Lang_Version",
                    StringTableBase<StringTable>.Instance.GetString("Lang_Version"), versionFile.text);
            }
            else
            {
                version.text = StringTableBase<StringTable>.Instance.GetString("Lang_Version_Dev");
            }

            // The error dialog starts inactive; Update opens it when an error is pending.
            EntityCommunicationUtility.DeactivateEntity(errorDialog.gameObject);
            antiCheat.Init();

            _displayNameDialog.gameObject.SetActive(true);
            // The controller wraps the serialized dialog; DisplayNameDialogAfterAuth opens it
            // through this field.
            displayNameDialog = new InputDialogController(_displayNameDialog, this);

        }

        /// <summary>
        /// Shows the loading screen with the config message before the coroutine starts, so no
        /// login can begin while config loads.
        /// </summary>
        private void LoadConfigData()
        {
            ShowLoadingScreen(true);
            ChangeLoginState("Lang_LoginLoadingConfig");
            TaskRunner.Instance.Run(LoadConfigDataAndContinueExecution(CheckMaintenanceMode));
        }

        void CheckMaintenanceMode()
        {
            ConfigAssetMaintenanceMode.CALL_CONFIG_ASSET<ConfigAssetMaintenanceMode>("", this);
        }

        /// <summary>
        /// Initialize Static c# classes that are not automatically initialized
        /// before the MonoBehaviour is created
        /// </summary>
        private static void InitializeStaticClasses()
        {
            UnityLoggerCallback.Init();
            MainThreadCaller.Init();
        }

        /// <summary>
        /// Undoes Awake's log hook and cleans up static service factories and the spawn pool so
        /// none outlive this screen.
        /// </summary>
        private void OnDestroy()
        {
            UnityLoggerCallback.RemoveLogger(OnGenericError);
            ClearUpServiceLayer();
            SpawnPool.CleanupStatic();
        }

        private static void ClearUpServiceLayer()
        {
            NetworkFactory.NetworkManagerAsyncRequestFactory.Cleanup();
            FriendsServicesAsyncRequestFactory.Cleanup();
            IAPServicesAsyncRequestFactory.Cleanup();
            SquadServicesAsyncRequestFactory.Cleanup();
            TutorialServicesAsyncRequestFactory.Cleanup();
        }

        /// <summary>
        /// Only Exception and Assert entries are recorded; a recorded message replaces any pending
        /// one and is displayed by Update.
        /// </summary>
        private void OnGenericError(string condition, string stackTrace, LogType type, System.Threading.Thread thread)
        {
            if (type == LogType.Exception || type == LogType.Assert)
            {
                _errorMessage = condition;
                _stackTrace = stackTrace;
            }
        }

        private void Start()
        {
            // Picks the visible panel first, from whether Steam has connected.
            InitialiseSteamLogin(SteamConnector.Instance.HasConnected());

            collapsibleUITable.repositionNow = true;

            // Pass in empty data to the UITextMessenges which are bound to the screen
            // Otherwise MissingReferences show which will screw up prefab references in the scene
            identifier.value = string.Empty;
            password.value = string.Empty;


            // A stored Username is preferred; the Email key is read only when no Username has been
            // saved.
            if (PlayerPrefs.HasKey(kPlayerPrefsUsername))
            {
                _identifier = StringUtil.Decrypt(PlayerPrefs.GetString(kPlayerPrefsUsername));
            }else
            {
                _identifier = StringUtil.Decrypt(PlayerPrefs.GetString(kPlayerPrefsEmail));
            }
            _password = StringUtil.Decrypt(PlayerPrefs.GetString(kPlayerPrefsPassword));
            // RememberMe is true only when the stored value is exactly 1.
            RememberMe = PlayerPrefs.GetInt(kPlayerPrefsRememberMe) == 1;

            identifier.isSelected = true;
            // Restored values are written into the fields, which the login button later validates
            // and copies back.
            identifier.value = _identifier;
            password.value = _password;
            rememberMe.value = RememberMe;

            // Created here, after Awake, and used by every request from the version check onward.
            _loginWebservicesRequestFactory = new LoginWebservicesRequestFactory();
        }

        /// <summary>
        /// Example: Steam connected with remember-me 0 shows the Steam panel; Steam connected with
        /// remember-me 1 shows the identifier panel; Steam not connected always shows the
        /// identifier panel.
        /// </summary>
        private void InitialiseSteamLogin(bool enabled)
        {
            if (enabled)
            {
                _analyticsLaunchMode = AnalyticsLaunchMode.Steam;
            }
            steamLogo.SetActive(enabled);

            // A saved remember-me choice turns the Steam panel off even when Steam is connected.
            enabled &= (PlayerPrefs.GetInt(kPlayerPrefsRememberMe, 0) == 0);
            Show(!enabled);
            SteamLogin.Show(enabled);
        }

        private void SubmitPassword(string password)
        {
            _password = password;
        }

        /// <summary>
        /// Keeps the identifier captured at login time from changing while authentication is
        /// running.
        /// </summary>
        private void SubmitIdentifier(string identifier)
        {
            //If we are doing the loading screen which comes after the pre-auth, the field should still be disabled
            if (loadingScreen.gameObject.activeInHierarchy)
            {
                return;
            }

            _identifier = identifier;
        }

        /// <summary>
        /// Asks a flagged user for a new display name; called with a null error first and again
        /// with each error that the rename request returns.
        /// </summary>
        private void DisplayNameDialogAfterAuth(AuthError? error, Dictionary<string, object> jsonData, string displayName, string publicId)
        {
            ShowLoadingScreen(false);

            // Errors that do not allow another rename attempt end the login as fatal, so the
            // dialog closes with Quit.
            if(error != null && !error.Value.CanResetDisplayName())
            {
                ShowLoadingScreen(false);
                OnFatalLoginError(new Exception("unable to proceed with login " + error.Value));
                return;
            }

            displayNameDialog.OpenDialog(
                newName =>
                {
                    ShowLoadingScreen(true);
                    // Success re-enters HandleOnLoginSuccess with newName as its third argument,
                    // which skips the needs_new_display_name check so the dialog does not reopen;
                    // an auth error reopens the dialog with that error's prefix.
                    RoboAuthService.RoboAuthService.ChangeDisplayNameForFlaggedUser(jsonData["access_token"] as string, newName, () =>
                        {
                            //we can find the login method based on _steamLogin
                            HandleOnLoginSuccess(jsonData, _steamLogin, newName);
                        },
                        (authError, errorMessage) => DisplayNameDialogAfterAuth(authError, jsonData, displayName, publicId),
                        e =>
                        {
                            ShowLoadingScreen(false);
                            OnFatalLoginError(e);
                        });
                },
                error.HasValue ? error.Value.GetDialogPrefix() : null,
                displayName,
                publicId 
                );
        }
        /// <summary>
        /// NOTE: Can't just use the auth response from the email/password, as the authentication model
        /// for steam stops us being able to do that. So we parse the username from the access_token for now.
        /// </summary>
        private void HandleOnLoginSuccess(Dictionary<string, object> jsonData, bool steam, string steamId = null)
        {
            var accessToken = jsonData["access_token"] as string;
            var refreshToken = jsonData["refresh_token"] as string;
            // The serializer is set before Decode so the token payload is parsed with it.
            JsonWebToken.JsonSerializer = new RoboJwtJsonSerializer();

            // The access token's payload supplies ids, display name, email, verification state and
            // flags, instead of the login response itself.
            var tokenPayload = JsonUtility.FromJson<TokenPayload>(JsonWebToken.Decode(accessToken, string.Empty, false));
            var userFlags = tokenPayload.Flags;

            Console.Log("Login success");

            _steamLogin = steam;
            // A non-null third argument wins as the display name; it is the Steam id for Steam
            // logins or the chosen name from the rename dialog.
            _displayNameFromAuth = steamId != null ? steamId : tokenPayload.DisplayName;
            _publicIDFromAuth = tokenPayload.RobocraftName;
            
            // Only a call without that argument checks the flag, then returns before the user is
            // initialized; the rename dialog resumes the flow.
            if (steamId == null && userFlags.Contains("needs_new_display_name"))
            {
                DisplayNameDialogAfterAuth(null, jsonData, _displayNameFromAuth, _publicIDFromAuth);
                return;
            }

            _emailFromAuth = tokenPayload.EmailAddress;

            // The user must be initialized here because the version check and later requests run
            // after this point.
            Authentication.User.Initialize(tokenPayload.PublicId, _publicIDFromAuth, _displayNameFromAuth, accessToken, refreshToken, _emailFromAuth, tokenPayload.EmailVerified, userFlags);

            ChangeLoginState("Lang_LoginLogin");
            ShowLoadingScreen(true);

            // With remember-me on, the next Start restores the saved name into the identifier
            // field and the saved password into the password field.
            if (RememberMe)
            {
                PlayerPrefs.SetInt(kPlayerPrefsRememberMe, 1);
                // Saves the display name or Steam id under the Username key, not the typed
                // identifier.
                PlayerPrefs.SetString(kPlayerPrefsUsername, StringUtil.Encrypt(_displayNameFromAuth));
                // A password exists only for identifier logins, so Steam logins delete any saved
                // one.
                if (!_steamLogin)
                {
                    PlayerPrefs.SetString(kPlayerPrefsPassword, StringUtil.Encrypt(_password));
                }
                else
                {
                    PlayerPrefs.DeleteKey(kPlayerPrefsPassword);
                }
            }
            else
            {
                // Turning remember-me off keeps the stored name but removes the password.
                PlayerPrefs.SetInt(kPlayerPrefsRememberMe, 0);
                PlayerPrefs.DeleteKey(kPlayerPrefsPassword);
            }

            Console.Log("Logged in as RC user: " + _publicIDFromAuth + ", with display name: " + _displayNameFromAuth);
            ChangeLoginState("Lang_LoginGameVersion");
            // The version check starts the chain of service requests that ends with the asset
            // download.
            CheckClientGameVersion();
        }

        //Load configuration and continue with execution
        IEnumerator LoadConfigDataAndContinueExecution(Action action)
        {
            yield return ConfigAssetProcessor.LoadConfigAsset(()=>
                {
                    _errorLogReady = true; 
                } );
            CheckGameVersion.instance.CheckLatestBuild();
            action();
        }

        // Update the text of the loading panel
        private void ChangeLoginState(string stringTableEntry)
        {
            // The loading screen text is looked up from the string table on each stage change.
            loadingScreen.text = StringTableBase<StringTable>.Instance.GetString(stringTableEntry);
        }

        /// <summary>
        /// Checks the live field values rather than _identifier and _password, then copies both
        /// fields into them; an empty identifier is reported before an empty password.
        /// </summary>
        private bool IdentifierPreAuthentication()
        {
            if (identifier.value == string.Empty)
            {
                _errorMessage = StringTableBase<StringTable>.Instance.GetString("Lang_UsernameMustBeSet");
                return false;
            }
            if (password.value == string.Empty)
            {
                _errorMessage = StringTableBase<StringTable>.Instance.GetString("Lang_PasswordMustBeSet");
                return false;
            }

            SubmitIdentifier(identifier.value);
            SubmitPassword(password.value);

            return true;
        }

        private void LoginWithIdentifierCallback()
        {
            ChangeLoginState("Lang_LoginLoggingIn");
            ShowLoadingScreen(true);
            
            // Success goes to OnEmailLoginSuccess; failure goes to OnLoginError, which only
            // records the message for Update.
            RoboAuthService.RoboAuthService.AuthenticateWithIdentifier(_identifier, _password, OnEmailLoginSuccess, OnLoginError);
        }

        #region Version Check

        private void CheckClientGameVersion()
        {
            ChangeLoginState("Lang_LoginCheckingVersion");
            // The received client version is not read; its arrival is what moves the flow on.
            CheckGameVersion.instance.CheckLatestBuild(_loginWebservicesRequestFactory, clientVersion =>
            {
                Console.Log("OnClientVersion Received");
                OnClientVersionVerified();
            });
        }
        /// <summary>
        /// Shown as the build string when EmbeddedVersion returns -1.
        /// </summary>
        const string Launcher_Version_InEditor = "Launcher not supported in editor";

        private void OnClientVersionVerified()
        {
            EventManager.Instance.PostEvent(AudioFabricEvent.Name(AudioFabricGameEvents.UIMenuOpen));

            ChangeLoginState("Lang_LoginLoadingLevels");
            var request = _loginWebservicesRequestFactory.Create<MaintenanceModeCheckRequest>();
            // Service errors here and in later requests only record a message through
            // OnServiceError, so the chain stops and Update shows it.
            request.SetAnswer(new ServiceAnswer<MaintenanceModeCheckVO>(HandleMaintenanceModeRequestComplete, OnServiceError));
            request.Execute();
        }

        private void HandleMaintenanceModeRequestComplete(MaintenanceModeCheckVO maintenanceModeInfo)
        {
            // In maintenance the maintenance text becomes the error message; whether the dialog
            // offers Quit depends on the error codes that text contains.
            if (maintenanceModeInfo.inMaintainenceMode)
            {
                _errorMessage = maintenanceModeInfo.maintenanceMode;
            }
            else
            {
                var announcementRequest = _loginWebservicesRequestFactory.Create<AnnouncementRequest>();
                // The announcement's result is ignored; only its error is reported.
                announcementRequest.SetAnswer(new ServiceAnswer<AnnouncementVO>(delegate(AnnouncementVO data) { }, OnServiceError));
                announcementRequest.Execute();
                // Continues without waiting for the announcement.
                LoadQualityDataAndRequestUserValidation();
                ShowLoadingScreen(true);
            }
        }
        #endregion

        #region PlayerValidation

        //load quality settings from the server, then start validation from there
        private void LoadQualityDataAndRequestUserValidation()
        {
            ShowLoadingScreen(true);
            ChangeLoginState("Lang_LoginLoadingQuality");
            var request = _loginWebservicesRequestFactory.Create<LoadQualityLevelsDataRequest>();
            // The quality request has no error handler, and ValidateUser starts at once without
            // waiting for it.
            request.SetAnswer(new ServiceAnswer<QualityLevelDataVO>(OnLoadQualityLevelDataComplete));
            request.Execute();
            ValidateUser();
        }

        private void LogLoginError(string context, string errorMessage, string stackTrace = null)
        {
            if (_errorLogReady) // if something goes wrong in OnPreStartup() this object might not have been init yet
            {
                ErrorLogger.PostErrorWithContext(context, errorMessage, stackTrace);
            }

            // Stops a running asset download so nothing loads behind the error dialog.
            if (_loadingRoutine != null)
            {
                _loadingRoutine.Stop();
            }
        }

        //displays a login error
        private void OnServiceError(ServiceBehaviour behaviour)
        {
            // Prefers the thrown exception's message over the error body.
            _errorMessage = behaviour.exceptionThrown != null ? behaviour.exceptionThrown.Message : behaviour.errorBody;
        }

        //handles recieving the completed quality level data
        private void OnLoadQualityLevelDataComplete(QualityLevelDataVO vo)
        {
            // Computes quality levels from the server's performance data and override table.
            var qualityChooser = new AutoQualityChooser();
            qualityChooser.CalculateQualityLevels(vo.PerformanceData, vo.OverrideTable);
        }

        /// <summary>
        /// Starts the multi-profile request, then runs the rest of this method at once; the next
        /// stage begins only in that request's callback.
        /// </summary>
        private void OnValidateUserSuccessful(BaseUser user)
        {
            Console.Log(
                "-------------------------Login Successful-------------------------");
            Console.Log("============================= Loading Game =============================");
            loadingScreen.text = StringTableBase<StringTable>.Instance.GetString("Lang_LoginInitialPlayerCreate");

            var multiProfileRequest = _loginWebservicesRequestFactory.Create<MultiProfileRequest>();
            multiProfileRequest.SetAnswer(new ServiceAnswer(() =>
                {
                    Console.Log("Multiprofile request done");
                    CheckEmailCapture();
                },
                error => _errorMessage = "MultiprofileCreation:" + error.errorBody));
            multiProfileRequest.Execute();

            PlayerFoodData.playerCakes = user.CakeBalance;
            PlayerFoodData.playerPizza = user.PizzaBalance;
            PlayerFoodData.playerHotDogs = user.HotdogBalance;
            PlayerFoodData.playerDonuts = user.DonutBalance;
            PlayerFoodData.playerCookies = user.CookieBalance;
            PlayerFoodData.playerMuffins = user.MuffinBalance;

            // Example: an EmbeddedVersion of -1 stores the editor text as the build number; any
            // other value is stored as its decimal string.
            var publishedBuildInt = CheckGameVersion.EmbeddedVersion();
            var publishedBuildString = publishedBuildInt == -1 ? Launcher_Version_InEditor : Convert.ToString(publishedBuildInt);

            // Store as a runtime variable.
            Authentication.User.SetUserBuildNo(publishedBuildString);
            var isNewUser = user.IsNewUser;
            var publicId = _publicIDFromAuth;
            AnalyticsIvars.SetAndPersistUserData(publishedBuildString, publicId, isNewUser);

            // The A/B test is told whether the user is new only when a test is defined; its names
            // are read for analytics either way.
            if (ABTesting.ABTest.isDefined)
            {
                ABTesting.ABTest.SetIsNewUser(isNewUser, publicId);
            }

            var abTestName = ABTesting.ABTest.GetAbTestAnalyticsParamName();
            var abTestGroup = ABTesting.ABTest.GetAbTestAnalyticsGroupName();
            AnalyticsIvars.LogMPLoginEvent(_analyticsLaunchMode, _analyticsLoginType, Authentication.User.EmailValidated, abTestName, abTestGroup);
        }

        //check if player needs to enter email and do so if they do
        private void CheckEmailCapture()
        {
            // Hides the loading screen so an email prompt can show; ValidatePlayerLevel runs after
            // the prompt or straight away if none is needed.
            ShowLoadingScreen(false);
            EmailCapture.PromptForEmailCaptureIfRequired(ValidatePlayerLevel);
        }
        //validate the player's level
        private void ValidatePlayerLevel()
        {
            ShowLoadingScreen(true);
            Console.Log("Validate Player Level");

            var validateRequest = _loginWebservicesRequestFactory.Create<ValidatePlayerLevelRequest>();
            validateRequest.SetAnswer(new ServiceAnswer(() =>
                {
                    Console.Log("PlayerLevelValidated");
                    // Keeps the download routine so LogLoginError can stop it on a later error.
                    _loadingRoutine = AssetDependencies.StartAssetBundleDownload(false, loadingScreen);
                },
                OnServiceError));
            validateRequest.Execute();
        }

        private void ValidateUser()
        {
            Console.Log("Validate User");
            var validateRequest = _loginWebservicesRequestFactory.Create<ValidateUserRequest>();
            validateRequest.SetAnswer(new ServiceAnswer<BaseUser>(OnValidateUserSuccessful, OnServiceError));
            validateRequest.Execute();
        }

        #endregion


        private void Update()
        {
            // GetKey is true every frame the key is held, so the menu is enabled repeatedly while
            // Escape is down.
            if (Input.GetKey(KeyCode.Escape))
            {
                if(!loadingScreen.gameObject.activeInHierarchy)
                {
                    _pauseMenu.Enable(); 
                }
            }
            
            if (_errorMessage != string.Empty)
            {
                try
                {
                    Console.LogError("Login Error:" + _errorMessage);
                    LogLoginError("LoginError", _errorMessage, _stackTrace);
                    // Stops all default task schedulers so no running routine continues past the
                    // error.
                    TaskRunner.StopAndCleanupAllDefaultSchedulers();

                    // Quits on any earlier fatal error or when the message contains one of the
                    // listed error codes; any other error is dismissed with Ok.
                    var mustQuit = _errorMustQuit
                                    || _errorMessage.Contains(EACException.CODE_ERROR)
                                    || _errorMessage.Contains(UnmanagedPhotonErrorException.CODE_ERROR)
                                    || _errorMessage.Contains(CheckGameVersionException.CODE_ERROR)
                                    || _errorMessage.Contains(WebServices.QuitDueToMaintenanceException.CODE_ERROR)
                                    || _errorMessage.Contains(PhotonConnectionException.CODE_ERROR);

                    ShowLoadingScreen(false);

                    // If this error message is shown when attempting to log in, inform the user they have been limited on logins
                    if (_errorMessage.Contains("Too many login attempts have been made.")) {
                        accountUnverifiedDialog.Show(() => {
                            enabled = true; // this is annoying, but Unity refuses to start the coroutine otherwise after a login failure
                        });
                    } else {
						var errorMessageTitle = StringTableBase<StringTable>.Instance.GetString("Lang_Error");
						var errorMessageDescription = _errorMessage == string.Empty ? StringTableBase<StringTable>.Instance.GetString("Lang_UnknownError") : _errorMessage;
						// The button reads Quit or Ok to match what the callback does.
						var errorButtonText = mustQuit
							? StringTableBase<StringTable>.Instance.GetString("Lang_Quit")
							: StringTableBase<StringTable>.Instance.GetString("Lang_Ok");

						errorDialog.Open (new GenericErrorDialogue.ErrorDialogueDetails (
							errorMessageTitle,
							errorMessageDescription,
							errorButtonText,
							() => {
								enabled = true; // this is annoying, but Unity refuses to start the coroutine otherwise after a login failure
								if (mustQuit) {
									Application.Quit ();
								} else {
									errorDialog.Close ();
								}
							}
						));

                    }

                    // Clearing the message and disabling the component stops Update until one of
                    // the dialog callbacks sets enabled back to true.
                    _errorMessage = string.Empty;
                    enabled = false;
                }
                catch(Exception e)
                {
                    // A failure while handling the error is logged instead of escaping Update.
                    Console.LogError("Unexpected error in login error handling: " + e.Message);
                    LogLoginError("Unexpected error in login error handling: ", e.Message, e.StackTrace);
                }
            }
        }
    }
}
