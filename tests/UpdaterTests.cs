using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class UpdaterTests
{
    /// <summary>
    /// Starts the Updater binary from the test output folder, reads all of stdout before waiting so
    /// a full pipe cannot stall it, and fails unless the exit code is 0, even when an error is
    /// printed.
    /// </summary>
    static string Run(params string[] args)
    {
        var p = Process.Start(new ProcessStartInfo(AppContext.BaseDirectory + "Updater", args) { RedirectStandardOutput = true });
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        return output;
    }

    /// <summary>
    /// Creates parent folders, writes a shell script and adds the owner execute bit so it can be
    /// started directly.
    /// </summary>
    static void Script(string path, string body)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute);
    }

    [Fact]
    public void PrintsUsageWithoutArgument()
    {
        Assert.StartsWith("Usage: Updater.exe <extracted_update_folder>", Run());
    }

    [Fact]
    public void AppliesUpdateAndStartsNewGame()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        string update = Path.Combine(root, "update");
        string name = "g" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string exe = Path.Combine(root, "install", name);
        // The installed game blocks reading stdin, so it stays running until the updater ends it.
        Script(exe, "read x");
        // The replacement touches "<own path>.on" when run, which proves the new file was started
        // from the install path.
        Script(Path.Combine(update, name), "touch \"$0.on\"");
        Script(Path.Combine(update, "data", name), "");
        // update.txt names the installed executable.
        File.WriteAllText(Path.Combine(update, "update.txt"), exe);
        var game = Process.Start(new ProcessStartInfo(exe) { RedirectStandardInput = true });

        Run(update + "/");

        Assert.True(game.WaitForExit(5000));
        Assert.True(File.Exists(Path.Combine(root, "install", "data", name)));
        Assert.False(Directory.Exists(update));
        Assert.True(SpinWait.SpinUntil(() => File.Exists(exe + ".on"), 5000));
        Directory.Delete(root, true);
    }

    [Fact]
    public void PrintsErrorWhenGameCannotStart()
    {
        string update = Directory.CreateTempSubdirectory().FullName;
        // The target path does not exist, so launching it fails.
        File.WriteAllText(Path.Combine(update, "update.txt"), Path.Combine(update, "missing", "game"));
        Assert.StartsWith("Error during update:", Run(update));
    }
}
