using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Resources/<name of T>.txt: one "key=text" a line.
public class StringTableBase<T> where T : StringTableBase<T>, new()
{
    private static T _instance;
    private readonly Dictionary<string, string> _strings = ((TextAsset)Resources.Load(typeof(T).Name)).text.Split('\n')
        .Select(line => line.TrimEnd('\r').Split('=', 2)).Where(pair => pair.Length == 2).ToDictionary(pair => pair[0], pair => pair[1]);

    public static T Instance => _instance ??= new T();

    public string GetString(string key) => _strings.TryGetValue(key, out var text) ? text : key;

    // The text (the key's own when none is given) with its {0} replaced by the value.
    public string GetReplaceString(string key, string text, string value) => (text ?? GetString(key)).Replace("{0}", value);
}

public class StringTable : StringTableBase<StringTable>
{
}

public static class StringTableRobots
{
    public const string RegisterUrl = "robocraftgame.com/register?lang={0}";
    public const string ForgotUrl = "robocraftgame.com/forgot-password?lang={0}";
}
