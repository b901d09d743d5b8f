// Stand-in for the game server: answers from GameServer.json, or the file that GAME_SERVER_DATA names.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

public static class GameServer
{
    // An entry keyed by id answers its "default" for an id it doesn't hold.
    public static bool Ask(string request, string key, out string answer)
    {
        var path = Environment.GetEnvironmentVariable("GAME_SERVER_DATA");
        var data = JObject.Parse(File.ReadAllText(string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "GameServer.json") : path));
        var entry = data[request];
        if (entry != null && key != null)
        {
            entry = entry[key] ?? entry["default"];
        }
        answer = entry == null ? "The game server has no answer for " + request + "." : entry.ToString();
        return entry != null;
    }
}
