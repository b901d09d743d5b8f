/*
 * Defines the login scene's behaviours: a loading label, an error dialog that shows given details
 * and runs their callback on its button, and a pause menu enabler. It also holds the
 * external-account login button, an email prompt, and a name dialog with a controller that hides
 * the login while asking. Most of them keep a callback from their opening call and invoke it from
 * a button handler, so the opening call must come first.
 */
using System;
using RoboAuthService.Steam;
using UnityEngine;

public class GenericLoadingScreen : MonoBehaviour
{
    [SerializeField] private UILabel label;

    public string text { get => label.text; set => label.text = value; }
}

public class GenericErrorDialogue : MonoBehaviour
{
    [SerializeField] private UILabel title;
    [SerializeField] private UILabel description;
    [SerializeField] private UILabel button;
    private ErrorDialogueDetails _details;

    /// <summary>
    /// Reads the dialog's own flag, so it stays true even while a hidden parent hides it.
    /// </summary>
    public bool isOpen => gameObject.activeSelf;

    public void Open(ErrorDialogueDetails details)
    {
        _details = details;
        title.text = details.title;
        description.text = details.description;
        button.text = details.buttonText;
        gameObject.SetActive(true);
    }

    public void Close() => gameObject.SetActive(false);

    /// <summary>
    /// Runs the callback from the last Open; before any Open, _details is null and this throws.
    /// </summary>
    public void OnButtonClick() => _details.onButton();

    public record ErrorDialogueDetails(string title, string description, string buttonText, Action onButton);
}

public class SetupSplashScreenPauseMenu : MonoBehaviour
{
    [SerializeField] private UIPanel menu;

    public void Enable() => menu.gameObject.SetActive(true);
}

public class SteamLogin : MonoBehaviour
{
    [SerializeField] private Login.Login login;

    public void Show(bool show) => gameObject.SetActive(show);

    public void OnLoginWithSteamClicked()
    {
        var steamUser = SteamConnector.Instance.SteamUser;
        // The user is read once, at the click, and passed both to authentication and to the
        // success handler; errors go to the login's error handler.
        login.PreAuthentication(() => RoboAuthService.RoboAuthService.AuthenticateWithSteam(steamUser,
            jsonData => login.OnSteamLoginSuccess(jsonData, steamUser), login.OnLoginError));
    }
}

public class EmailCapture : MonoBehaviour
{
    [SerializeField] private UIInput emailInput;
    private Action _next;

    public void PromptForEmailCaptureIfRequired(Action next)
    {
        _next = next;
        // With no address, the prompt shows and next waits for OnSubmitEmail; otherwise next runs
        // at once.
        if (string.IsNullOrEmpty(Authentication.User.EmailAddress))
        {
            gameObject.SetActive(true);
            return;
        }
        next();
    }

    public void OnSubmitEmail()
    {
        Authentication.User.EmailAddress = emailInput.value;
        gameObject.SetActive(false);
        _next();
    }
}

public class InputDialog : MonoBehaviour
{
    [SerializeField] private UILabel prefix;
    [SerializeField] private UILabel names;
    [SerializeField] private UIInput nameInput;
    private Action<string> _onConfirm;

    public void Open(string prefixText, string namesText, Action<string> onConfirm)
    {
        prefix.text = prefixText ?? "";
        names.text = namesText;
        nameInput.value = "";
        _onConfirm = onConfirm;
        gameObject.SetActive(true);
    }

    public void OnConfirm()
    {
        // Hidden before the callback runs, so a callback that reopens the dialog leaves it shown.
        gameObject.SetActive(false);
        _onConfirm(nameInput.value);
    }
}

internal class InputDialogController
{
    private readonly InputDialog _dialog;
    private readonly Login.Login _login;

    public InputDialogController(InputDialog dialog, Login.Login login)
    {
        _dialog = dialog;
        _login = login;
        dialog.gameObject.SetActive(false);
    }

    public void OpenDialog(Action<string> onName, string prefix, string displayName, string publicId)
    {
        _login.Show(false);
        // The names label reads, e.g., "Ann (a1b2)".
        _dialog.Open(prefix, displayName + " (" + publicId + ")", onName);
    }
}
