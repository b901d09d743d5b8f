// The example: plays the engine's and the scene's part for the login screen. It builds the scene, runs frames
// and reads one command a line: type <input> <text>, send <object> <Method>, key Escape, look, quit.
using System;
using System.Linq;
using UnityEngine;

public static class LoginScene
{
    private const int kFramesPerCommand = 10;

    public static void Main()
    {
        var quit = false;
        Application.quitting += () => quit = true;
        Build();
        string line;
        while (!quit && (line = System.Console.ReadLine()) != null)
        {
            try
            {
                System.Console.Write(Run(line.Trim()));
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Can't do that: " + e.Message);
            }
        }
        Engine.Clear();
    }

    // The login object with its fields filled, the login button and inputs on its panel, a pause menu;
    // the dialogs hidden, as the scene has them.
    public static void Build()
    {
        Engine.Clear();
        Engine.Fill(new GameObject("PauseMenu").AddComponent<SetupSplashScreenPauseMenu>());
        var login = new GameObject("Login").AddComponent<Login.Login>();
        new GameObject("LoginButton").AddComponent<Login.LoginButton>();
        Engine.Fill(login);
        var panel = GameObject.Find("Panel").transform;
        foreach (var name in new[] { "identifier", "password", "rememberMe", "LoginWithSteam", "PanelDark", "LoginButton" })
        {
            GameObject.Find(name).transform.parent = panel;
        }
        foreach (var name in new[] { "menu", "accountUnverifiedDialog", "EmailCapture" })
        {
            GameObject.Find(name).SetActive(false);
        }
        Frames();
    }

    public static string Run(string command)
    {
        var words = command.Split(' ', 3);
        switch (words[0])
        {
            case "type":
                var target = GameObject.Find(words[1]);
                var toggle = target.GetComponent<UIToggle>();
                if (toggle != null)
                {
                    toggle.value = bool.Parse(words[2]);
                    break;
                }
                UIInput.current = target.GetComponent<UIInput>();
                UIInput.current.value = words.Length > 2 ? words[2] : "";
                break;
            case "send":
                GameObject.Find(words[1]).SendMessage(words[2]);
                break;
            case "key":
                Engine.Press(Enum.Parse<KeyCode>(words[1]));
                break;
            case "look":
            case "quit":
                break;
            default:
                return "Commands: type <input> <text>, send <object> <Method>, key Escape, look, quit\n";
        }
        Frames();
        if (words[0] == "quit")
        {
            Application.Quit();
        }
        return words[0] == "look" ? Look() : "";
    }

    private static void Frames()
    {
        for (var i = 0; i < kFramesPerCommand; i++)
        {
            Engine.Frame();
        }
    }

    // The active objects, each with its label's text, its input's value or its toggle's state.
    private static string Look()
    {
        return string.Concat(Engine.scene.Where(o => o.activeInHierarchy).Select(o =>
        {
            var label = o.GetComponent<UILabel>();
            var input = o.GetComponent<UIInput>();
            var toggle = o.GetComponent<UIToggle>();
            return Path(o) + (label != null ? ": " + label.text : input != null ? " = " + input.value : toggle != null ? " [" + toggle.value + "]" : "") + "\n";
        }));
    }

    private static string Path(GameObject o) => o.transform.parent == null ? o.name : Path(o.transform.parent.gameObject) + "/" + o.name;
}
