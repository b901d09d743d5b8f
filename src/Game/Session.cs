/*
 * Holds the signed-in user's session and the small shared types of the login flow. These are a
 * token payload shape, one static user record filled by Initialize and cleared by Reset, currency
 * balances, event and analytics enums, and exceptions that each carry an error code constant. Only
 * the maintenance and version exceptions append their code to the message.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Services
{
    public class TokenPayload
    {
        public string PublicId;
        public string RobocraftName;
        public string DisplayName;
        public string EmailAddress;
        public bool EmailVerified;
        public List<string> Flags;
    }
}

namespace WebServices
{
    public class QuitDueToMaintenanceException : Exception
    {
        public const string CODE_ERROR = "(error 105)";

        /// <summary>
        /// A message "Down" becomes "Down (error 105)".
        /// </summary>
        public QuitDueToMaintenanceException(string message) : base(message + " " + CODE_ERROR)
        {
        }
    }
}

public static class Authentication
{
    /// <summary>
    /// One instance for the whole process; the reference is fixed, but its fields change through
    /// Initialize, Reset and direct writes such as the email prompt's.
    /// </summary>
    public static readonly AuthenticatedUser User = new AuthenticatedUser();

    public class AuthenticatedUser
    {
        public string PublicId, RobocraftName, DisplayName, AccessToken, RefreshToken, EmailAddress, BuildNo;
        public bool EmailValidated;
        public List<string> Flags;

        /// <summary>
        /// Initialize leaves BuildNo alone, so Reset clears it separately.
        /// </summary>
        public void Reset()
        {
            Initialize(null, null, null, null, null, null, false, null);
            BuildNo = null;
        }

        public void Initialize(string publicId, string robocraftName, string displayName, string accessToken,
            string refreshToken, string emailAddress, bool emailValidated, List<string> flags)
        {
            (PublicId, RobocraftName, DisplayName, AccessToken, RefreshToken, EmailAddress, EmailValidated, Flags)
                = (publicId, robocraftName, displayName, accessToken, refreshToken, emailAddress, emailValidated, flags);
        }

        public void SetUserBuildNo(string buildNo) => BuildNo = buildNo;
    }
}

public class BaseUser
{
    public int CakeBalance, PizzaBalance, HotdogBalance, DonutBalance, CookieBalance, MuffinBalance;
    public bool IsNewUser;
}

public static class PlayerFoodData
{
    public static int playerCakes, playerPizza, playerHotDogs, playerDonuts, playerCookies, playerMuffins;
}

public enum AudioFabricGameEvents
{
    UIMenuOpen,
    UIMenuClosed
}

public static class AudioFabricEvent
{
    /// <summary>
    /// The event name is the member name, e.g. UIMenuOpen gives "UIMenuOpen".
    /// </summary>
    public static string Name(AudioFabricGameEvents gameEvent) => gameEvent.ToString();
}

public enum AnalyticsLaunchMode
{
    Launcher,
    Steam
}

public enum AnalyticsLoginType
{
    Username,
    Steam
}

public static class LoginSignals
{
    public const string OnClickLoginButton = "OnClickLoginButton";
}

public class EACException : Exception
{
    /// <summary>
    /// Unlike the maintenance and version exceptions, this one and the next two only hold their
    /// code; their message does not include it.
    /// </summary>
    public const string CODE_ERROR = "(error 101)";
}

public class UnmanagedPhotonErrorException : Exception
{
    public const string CODE_ERROR = "(error 102)";
}

public class PhotonConnectionException : Exception
{
    public const string CODE_ERROR = "(error 103)";
}

public class CheckGameVersionException : Exception
{
    public const string CODE_ERROR = "(error 104)";

    public CheckGameVersionException(string message) : base(message + " " + CODE_ERROR)
    {
    }
}
