// Stand-in for the sign-in service (RoboAuthService), the Steam client and JWT's old static JsonWebToken API.
// Accounts come from Accounts.json; renames and failed attempts last while the program runs.
using System;
using System.Collections.Generic;
using System.IO;
using JWT;
using JWT.Algorithms;
using Newtonsoft.Json;

namespace JWT
{
    public static class JsonWebToken
    {
        public static IJsonSerializer JsonSerializer { get; set; }

        public static string Decode(string token, string key, bool verify)
        {
            var validator = new JwtValidator(JsonSerializer, new UtcDateTimeProvider());
            return new JwtDecoder(JsonSerializer, validator, new JwtBase64UrlEncoder()).Decode(token, key, verify);
        }
    }
}

namespace RoboAuthService
{
    public class RoboJwtJsonSerializer : IJsonSerializer
    {
        public string Serialize(object obj) => JsonConvert.SerializeObject(obj);
        public T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public readonly record struct AuthError(string message, bool canResetDisplayName)
    {
        public bool CanResetDisplayName() => canResetDisplayName;
        public string GetDialogPrefix() => message;
        public override string ToString() => message;
    }

    internal class Account
    {
        public string Name, Email, Password, PublicId, DisplayName, Steam;
        public List<string> Flags = new List<string>();
    }

    public static class RoboAuthService
    {
        private const string kKey = "roboauth-stand-in";
        private const string kFlag = "needs_new_display_name";
        private static readonly List<Account> _accounts = JsonConvert.DeserializeObject<List<Account>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Accounts.json")));
        private static readonly Dictionary<string, int> _failures = new Dictionary<string, int>();

        public static void AuthenticateWithIdentifier(string identifier, string password,
            Action<Dictionary<string, object>> onSuccess, Action<Exception> onError)
        {
            var key = identifier.ToLowerInvariant();
            var account = _accounts.Find(a => (a.Name == key || a.Email == key) && a.Password == password);
            _failures[key] = account == null ? _failures.GetValueOrDefault(key) + 1 : 0;
            Answer(account, onSuccess, onError, _failures[key] >= 3 ? "Too many login attempts have been made." : "Wrong name, e-mail or password.");
        }

        public static void AuthenticateWithSteam(string steamUser, Action<Dictionary<string, object>> onSuccess, Action<Exception> onError)
        {
            var account = _accounts.Find(a => a.Steam != null && a.Steam == steamUser);
            Answer(account, onSuccess, onError, "No Robocraft account is linked to the Steam user " + steamUser + ".");
        }

        public static void ChangeDisplayNameForFlaggedUser(string accessToken, string displayName, Action onSuccess,
            Action<AuthError, string> onAuthError, Action<Exception> onException)
        {
            Account account;
            try
            {
                JsonWebToken.JsonSerializer = new RoboJwtJsonSerializer();
                var token = JsonConvert.DeserializeObject<Account>(JsonWebToken.Decode(accessToken, kKey, true));
                account = _accounts.Find(a => a.PublicId == token.PublicId);
            }
            catch (Exception e)
            {
                onException(e);
                return;
            }
            var error = !account.Flags.Contains(kFlag) ? new AuthError("This account needs no new display name.", false)
                : string.IsNullOrWhiteSpace(displayName) ? new AuthError("The display name can't be empty.", true)
                : _accounts.Exists(a => a != account && string.Equals(a.DisplayName ?? a.Name, displayName, StringComparison.OrdinalIgnoreCase))
                    ? new AuthError("The display name " + displayName + " is taken.", true) : (AuthError?)null;
            if (error != null)
            {
                onAuthError(error.Value, error.Value.ToString());
                return;
            }
            account.DisplayName = displayName;
            account.Flags.Remove(kFlag);
            onSuccess();
        }

        private static void Answer(Account a, Action<Dictionary<string, object>> onSuccess, Action<Exception> onError, string error)
        {
            if (a == null)
            {
                onError(new Exception(error));
                return;
            }
            var payload = new { a.PublicId, RobocraftName = a.Name, DisplayName = a.DisplayName ?? a.Name, EmailAddress = a.Email, EmailVerified = a.Email != null, a.Flags };
            var encoder = new JwtEncoder(new HMACSHA256Algorithm(), new RoboJwtJsonSerializer(), new JwtBase64UrlEncoder());
            onSuccess(new Dictionary<string, object> { { "access_token", encoder.Encode(payload, kKey) }, { "refresh_token", Guid.NewGuid().ToString("N") } });
        }
    }
}

namespace RoboAuthService.Steam
{
    // Connected only when the environment names a Steam user, as the Steam client does when it starts a game.
    public class SteamConnector
    {
        public static readonly SteamConnector Instance = new SteamConnector();

        public string SteamUser => Environment.GetEnvironmentVariable("SteamUser");
        public bool HasConnected() => !string.IsNullOrEmpty(SteamUser);
    }
}
