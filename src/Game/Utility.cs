using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Utility
{
    public static class Console
    {
        public static void Log(string message) => Debug.Log(message);
        public static void LogError(string message) => Debug.LogError(message);
    }
}

// Hands each message of the engine's log to the loggers added, with the thread that logged it.
public static class UnityLoggerCallback
{
    private static readonly List<Action<string, string, LogType, Thread>> _loggers = new List<Action<string, string, LogType, Thread>>();

    public static void Init()
    {
        Application.logMessageReceived -= OnLog;
        Application.logMessageReceived += OnLog;
    }

    public static void AddLogger(Action<string, string, LogType, Thread> logger) => _loggers.Add(logger);
    public static void RemoveLogger(Action<string, string, LogType, Thread> logger) => _loggers.Remove(logger);

    private static void OnLog(string condition, string stackTrace, LogType type)
    {
        foreach (var logger in _loggers.ToArray())
        {
            logger(condition, stackTrace, type, Thread.CurrentThread);
        }
    }
}

public static class MainThreadCaller
{
    public static Thread mainThread { get; private set; }

    public static void Init()
    {
        mainThread = Thread.CurrentThread;
    }
}

public static class EntityCommunicationUtility
{
    public static void DeactivateEntity(GameObject entity) => entity.SetActive(false);
}

// AES with the game's own key: what PlayerPrefs keeps of a remembered login.
public static class StringUtil
{
    private static readonly byte[] kKey = SHA256.HashData(Encoding.UTF8.GetBytes("Robocraft PlayerPrefs"));

    public static string Encrypt(string text)
    {
        using var aes = Aes.Create();
        aes.Key = kKey;
        return text == "" ? "" : Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), new byte[16]));
    }

    public static string Decrypt(string text)
    {
        using var aes = Aes.Create();
        aes.Key = kKey;
        return text == "" ? "" : Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), new byte[16]));
    }
}
