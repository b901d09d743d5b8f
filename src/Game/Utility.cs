/*
 * Provides logging helpers and a list of log listeners fed from the engine's log event, each
 * called with the logging thread. It also records the main thread and encrypts text kept in
 * PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Logger = System.Action<string, string, UnityEngine.LogType, System.Threading.Thread>;

namespace Utility
{
    public static class Console
    {
        public static void Log(string message) => Debug.Log(message);
        public static void LogError(string message) => Debug.LogError(message);
    }
}

public static class UnityLoggerCallback
{
    private static readonly List<Logger> _loggers = new List<Logger>();

    public static void Init()
    {
        // Removing first keeps repeated Init calls from registering OnLog twice.
        Application.logMessageReceived -= OnLog;
        Application.logMessageReceived += OnLog;
    }

    public static void AddLogger(Logger logger) => _loggers.Add(logger);
    public static void RemoveLogger(Logger logger) => _loggers.Remove(logger);

    private static void OnLog(string condition, string stackTrace, LogType type)
    {
        // Iterates a copy, so a logger may add or remove loggers during the call.
        foreach (var logger in _loggers.ToArray())
        {
            logger(condition, stackTrace, type, Thread.CurrentThread);
        }
    }
}

public static class MainThreadCaller
{
    public static Thread mainThread;

    /// <summary>
    /// Records whichever thread calls it, so it must be called from the main thread.
    /// </summary>
    public static void Init() => mainThread = Thread.CurrentThread;
}

public static class EntityCommunicationUtility
{
    public static void DeactivateEntity(GameObject entity) => entity.SetActive(false);
}

// AES with the game's own key, for what PlayerPrefs keeps.
public static class StringUtil
{
    private static readonly byte[] kKey = SHA256.HashData(Encoding.UTF8.GetBytes("Robocraft PlayerPrefs"));

    /// <summary>
    /// Empty input returns empty without ciphering; otherwise the result is Base64 of the CBC
    /// ciphertext with PKCS7 padding, which Decrypt reverses, throwing on text not made this way.
    /// </summary>
    public static string Encrypt(string text) => text == "" ? "" : Convert.ToBase64String(Cipher().EncryptCbc(Encoding.UTF8.GetBytes(text), new byte[16]));
    public static string Decrypt(string text) => text == "" ? "" : Encoding.UTF8.GetString(Cipher().DecryptCbc(Convert.FromBase64String(text), new byte[16]));

    private static Aes Cipher()
    {
        var aes = Aes.Create();
        aes.Key = kKey;
        return aes;
    }
}
