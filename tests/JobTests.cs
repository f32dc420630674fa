/*
 * Runs the built ReserveUserData program and the install helper's uninstall step under Mono, each
 * test in its own temporary folder. The program renames paths to and from a "_backup" twin, and
 * the uninstall step deletes the launcher folder from every profile. Each test builds its files
 * with Make, which writes each file's own relative path as its content. After the run, reading a
 * file shows which original it came from. Run drives the process and answers any "OK" message box
 * by pressing Enter, counting how many it closed.
 */
using System.Diagnostics;
using Xunit;

// Runs both parts as their users do: under Mono, with MONO_IOMAP=all so that the code's
// backslash paths work, each test in its own temporary folder.
public class JobTests : IDisposable
{
    /// <summary>
    /// Four levels up from the test output folder (framework, configuration, bin, test project)
    /// gives the solution root.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    /// <summary>
    /// The parent of the output folder is the build configuration, so the tests pick up binaries
    /// built in the same configuration.
    /// </summary>
    static readonly string Config = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
    static readonly string Exe = Path.Combine(Root, "001_ReserveUserData/bin", Config, "net48/ReserveUserData.exe");
    static readonly string Dll = Path.Combine(Root, "002_SoftwareLauncherInstallHelper/bin", Config, "net48/Software_Launcher_InstallHelper.dll");
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh folder and a zeroed
    /// count of closed boxes.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory().FullName;
    int boxesClosed;

    public void Dispose() => Directory.Delete(dir, true);

    string P(string relative) => Path.Combine(dir, relative);

    void Make(string relative, bool asFolder = false)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(P(relative))!);
        // A folder gets an "in" file holding the folder's name, so a renamed folder can still be
        // identified.
        if (asFolder) { Directory.CreateDirectory(P(relative)); File.WriteAllText(P(relative + "/in"), relative); }
        else File.WriteAllText(P(relative), relative);
    }

    static int Xdotool(string args)
    {
        // xdotool exits with 0 only when it succeeds, which for "search" means a window matched.
        using var xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { RedirectStandardOutput = true })!;
        xdotool.WaitForExit();
        return xdotool.ExitCode;
    }

    // While the process runs, closes its message box with Enter as a person would, within a bound.
    int Run(params string[] args)
    {
        var start = new ProcessStartInfo("mono") { WorkingDirectory = dir };
        foreach (var a in args) start.ArgumentList.Add(a);
        start.Environment["MONO_IOMAP"] = "all";
        // Pointing SystemDrive at the test folder keeps the programs' drive-rooted paths inside
        // it.
        start.Environment["SystemDrive"] = dir;
        using var process = Process.Start(start)!;
        // At most 60 waits of 500 ms bound each run to about 30 seconds. On each wait, a window
        // titled exactly "OK" is closed with Enter and counted.
        for (int i = 0; i < 60 && !process.WaitForExit(500); i++)
            if (Xdotool("search --name ^OK$") == 0 && Xdotool("key Return") == 0) boxesClosed++;
        Assert.True(process.HasExited, "process did not end");
        return process.ExitCode;
    }

    int Reserve(params string[] args) => Run(new[] { Exe }.Concat(args).ToArray());

    [Fact]
    public void BackupRenamesEachPathAndPassesOverMissingOnes()
    {
        Make("f.txt"); Make("d", asFolder: true);
        // A missing path is passed over, and the program still exits with 0.
        Assert.Equal(0, Reserve("backup", "f.txt", "missing", "d"));
        Assert.Equal("f.txt", File.ReadAllText(P("f.txt_backup")));
        Assert.Equal("d", File.ReadAllText(P("d_backup/in")));
        Assert.False(File.Exists(P("f.txt")) || Directory.Exists(P("d")) || File.Exists(P("missing_backup")));
    }

    [Fact]
    public void RestoreBringsEachPathBackWhateverTheModesCase()
    {
        Make("f.txt_backup"); Make("d_backup", asFolder: true);
        Assert.Equal(0, Reserve("Restore", "f.txt", "d"));
        Assert.Equal("f.txt_backup", File.ReadAllText(P("f.txt")));
        Assert.Equal("d_backup", File.ReadAllText(P("d/in")));
        Assert.False(File.Exists(P("f.txt_backup")) || Directory.Exists(P("d_backup")));
    }

    [Fact]
    public void LocalAppDataFormActsInEveryProfileThatHasThePath()
    {
        const string app = "AppData/Local/Vendor/App";
        Make("C:/Users/alice/" + app, asFolder: true); Make("C:/Users/bob/" + app); Make("C:/Users/carol/AppData/Local/Vendor/Other");
        // Here the backup form has no leading backslash and ends with one, while the restore form
        // below leads with one, so both shapes are exercised.
        Reserve("backup", @"<LocalAppData>Vendor\App\");
        Assert.True(Directory.Exists(P("C:/Users/alice/" + app + "_backup")) && File.Exists(P("C:/Users/bob/" + app + "_backup")));
        // A profile without the path is left untouched.
        Assert.Equal(new[] { P("C:/Users/carol/AppData/Local/Vendor/Other") }, Directory.GetFileSystemEntries(P("C:/Users/carol/AppData/Local/Vendor")));
        Reserve("restore", @"<LocalAppData>\Vendor\App");
        Assert.Equal("C:/Users/alice/" + app, File.ReadAllText(P("C:/Users/alice/" + app + "/in")));
        Assert.Equal("C:/Users/bob/" + app, File.ReadAllText(P("C:/Users/bob/" + app)));
    }

    [Theory]
    [InlineData("backup")]
    [InlineData("frob", "f.txt")]
    public void WrongArgumentsShowUsageAndRenameNothing(params string[] args)
    {
        Make("f.txt");
        // A usage error still exits with 0, so the closed message box is the only sign of it.
        Assert.Equal(0, Reserve(args));
        Assert.True(boxesClosed > 0, "no usage message box");
        Assert.Equal(new[] { P("f.txt") }, Directory.GetFileSystemEntries(dir));
    }

    [Fact]
    public void AfterUninstallDeletesSoftwareLauncherInEveryProfile()
    {
        Make("Users/alice/AppData/Local/Quavilor/Software Launcher/sub/f");
        Make("Users/alice/AppData/Local/Quavilor/Other/f");
        Make("Users/bob/AppData/Local/Other/f");
        Make("Users/carol/AppData/Local/Quavilor/Software Launcher/f");
        // The profile visited first holds a file that can't be deleted, as a locked one on Windows.
        string first = Directory.GetDirectories(P("Users"))[0], locked = first + "/AppData/Local/Quavilor/Software Launcher/locked";
        Make(Path.GetRelativePath(dir, locked));
        // Setting the immutable flag makes deletion fail, like a locked file on Windows. The flag
        // is cleared afterwards so Dispose can remove the folder.
        Process.Start("chattr", new[] { "+i", locked })!.WaitForExit();
        Assert.Equal(0, Run("/usr/lib/mono/4.5/installutil.exe", "/u", Dll));
        Process.Start("chattr", new[] { "-i", locked })!.WaitForExit();
        // Only the first profile keeps the launcher folder, which shows that one failure does not
        // stop the rest.
        Assert.Equal(new[] { first }, Directory.GetDirectories(P("Users")).Where(u => Directory.Exists(u + "/AppData/Local/Quavilor/Software Launcher")));
        Assert.True(File.Exists(P("Users/alice/AppData/Local/Quavilor/Other/f")) && File.Exists(P("Users/bob/AppData/Local/Other/f")));
    }

    [Fact]
    public void RenamesThatWouldOverwriteLeaveBothInPlace()
    {
        Make("a"); Make("a_backup");
        // With the target name already taken, neither the backup nor the restore renames anything.
        Reserve("backup", "a");
        Reserve("restore", "a");
        Assert.Equal("a", File.ReadAllText(P("a")));
        Assert.Equal("a_backup", File.ReadAllText(P("a_backup")));
    }
}
