/*
 * Test fixture that starts the game host in a fresh temporary folder, sends it commands and
 * returns their combined output, then deletes the folder recursively. The environment variable,
 * host and engine object list are shared by the whole process, which is why tests run one at a
 * time.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// one start of the game in a new game folder, driven through the host's commands
public sealed class Play : IDisposable
{
    public readonly string folder = Directory.CreateTempSubdirectory("sandbox").FullName;

    public Play(string user = null, Action<string> before = null)
    {
        // Runs before the host starts, so a test can place files in the folder that the host will
        // see at startup.
        before?.Invoke(folder);
        // A null user removes the variable rather than leaving an earlier test's value.
        Environment.SetEnvironmentVariable("GAMEJOLT_USER", user);
        Host.Start(folder);
    }

    public string Run(params string[] commands)
    {
        var output = new StringWriter();
        foreach (var command in commands) Host.Command(command, output);
        return output.ToString();
    }

    public string Show() => Run("show");

    /// <summary>
    /// Returns null when no object has the name; with duplicates, the first in the list wins.
    /// </summary>
    public static GameObject Obj(string name) => Engine.Objects.FirstOrDefault(o => o.name == name);
    public static T Get<T>(string name) => Obj(name).GetComponent<T>();
    public static int Count(string name) => Engine.Objects.Count(o => o.name == name);

    public void Dispose() => Directory.Delete(folder, true);
}
