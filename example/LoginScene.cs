// The example: builds the login scene, reads one command a line and runs frames after each, as the engine would.
using System;
using System.Linq;
using UnityEngine;

public static class LoginScene
{
    public static void Main()
    {
        var quit = false;
        // Run's quit command calls Application.Quit after its frames, which raises this event, so
        // the loop stops before it reads another line.
        Application.quitting += () => quit = true;
        Build();
        for (var line = ""; !quit && (line = System.Console.ReadLine()) != null;)
        {
            try
            {
                // Each command's output is printed; an exception prints its message and the loop
                // goes on to the next line.
                System.Console.Write(Run(line.Trim()));
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Can't do that: " + e.Message);
            }
        }
        Engine.Clear();
    }

    // The login object, its inputs and button on its panel, a pause menu; dialogs hidden, as the scene has them.
    public static void Build()
    {
        Engine.Clear();
        // Fill gives the pause menu a child for its unset fields, among them "menu", which the
        // hiding loop below must find.
        Engine.Fill(new GameObject("PauseMenu").AddComponent<SetupSplashScreenPauseMenu>());
        var login = new GameObject("Login").AddComponent<Login.Login>();
        new GameObject("LoginButton").AddComponent<Login.LoginButton>();
        Engine.Fill(login);
        // Find returns only active objects, so any of these names missing, or "Panel" missing,
        // makes this chain throw NullReferenceException.
        foreach (var name in new[] { "identifier", "password", "rememberMe", "LoginWithSteam", "PanelDark", "LoginButton" })
        {
            GameObject.Find(name).transform.parent = GameObject.Find("Panel").transform;
        }
        // Hidden only after reparenting, because Find skips inactive objects.
        foreach (var name in new[] { "menu", "accountUnverifiedDialog", "EmailCapture" })
        {
            GameObject.Find(name).SetActive(false);
        }
        Frames();
    }

    public static string Run(string command)
    {
        // Splits into at most three parts, so typed text keeps its spaces: "type identifier a b"
        // gives the text "a b".
        var words = command.Split(' ', 3);
        // A name that is missing or inactive leaves target null, and the case below then throws,
        // which Main reports.
        var target = words[0] == "type" || words[0] == "send" ? GameObject.Find(words[1]) : null;
        switch (words[0])
        {
            case "type" when target.GetComponent<UIToggle>() != null:
                // bool.Parse accepts only true or false, in any case, so "type rememberMe yes"
                // throws.
                target.GetComponent<UIToggle>().value = bool.Parse(words[2]);
                break;
            case "type":
                UIInput.current = target.GetComponent<UIInput>();
                // "type password" with no text clears the input.
                UIInput.current.value = words.Length > 2 ? words[2] : "";
                break;
            case "send":
                target.SendMessage(words[2]);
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
        // Frames run after every known command, "look" included, so Look sees the settled scene.
        Frames();
        if (words[0] == "quit")
        {
            Application.Quit();
        }
        return words[0] == "look" ? Look() : "";
    }

    private static void Frames()
    {
        for (var i = 0; i < 30; i++)
        {
            Engine.Frame();
        }
    }

    /// <summary>
    /// Lists the active objects in scene order, each with the first of label text, input value or
    /// toggle state that it has.
    /// </summary>
    private static string Look() => string.Concat(Engine.scene.Where(o => o.activeInHierarchy).Select(o => Path(o)
        + (o.GetComponent<UILabel>() is UILabel l ? ": " + l.text : o.GetComponent<UIInput>() is UIInput i ? " = " + i.value
            : o.GetComponent<UIToggle>() is UIToggle t ? " [" + t.value + "]" : "") + "\n"));

    /// <summary>
    /// Joins names up to the root: "b" under "a" gives "a/b".
    /// </summary>
    private static string Path(GameObject o) => o.transform.parent == null ? o.name : Path(o.transform.parent.gameObject) + "/" + o.name;
}
