/*
 * Runs the application as a child process through stubs/run, with HOME pointed at a temporary
 * folder of the test instance's own, and checks what each command-line mode leaves on disk or
 * whether the process stays up. Run waits for the process and requires exit code 0. Start is used
 * on its own where the process must keep running.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace Ixtelio.Tapir.Tests;

/// <summary>
/// Runs Tapir.exe as a user does, through stubs/run, with a home folder of its own so that the
/// user's settings and registry stay untouched. Needs an X display (xvfb-run).
/// </summary>
public class ProgramTests {
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own path. Nothing creates
    /// the folder here: two tests create it themselves, and the render test leaves it to the
    /// program.
    /// </summary>
    readonly string home=Path.Combine(Path.GetTempPath(),"tapir-home-"+Guid.NewGuid().ToString("N"));
    Process Start(params string[] args) {
        // The path climbs four levels from the test output folder to stubs/run. Each argument is
        // wrapped in double quotes and joined by a quote-space-quote, so ("--render","/tmp/x")
        // becomes "--render" "/tmp/x". With no arguments the line is "", one empty argument.
        var info=new ProcessStartInfo(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"../../../../stubs/run")),"\""+string.Join("\" \"",args)+"\"") { UseShellExecute=false };
        // XDG_DATA_HOME is removed so that an inherited value cannot send the data folder away
        // from the new HOME.
        info.EnvironmentVariables["HOME"]=home; info.EnvironmentVariables.Remove("XDG_DATA_HOME");
        return Process.Start(info);
    }
    /// <summary>
    /// WaitForExit returns false after 60 s, which fails the test before ExitCode is read.
    /// </summary>
    void Run(params string[] args) { using var p=Start(args); Assert.True(p.WaitForExit(60000)); Assert.Equal(0,p.ExitCode); }

    [Fact]
    public void RenderWritesIconStillsAndFramesForAFramesFolder() {
        // Both calls use the same mode and differ only in the folder path, so the program must
        // choose stills or frames from that path.
        string stills=Path.Combine(home,"out"),frames=Path.Combine(home,"outframes");
        Run("--render",stills); Run("--render",frames);
        // File names are compared without their extensions and sorted ordinally, so exactly these
        // seven names must appear.
        Assert.Equal(new[]{"Blink","Icon","Idle","LookAway","Sleep","Stretch","Walk"},Directory.GetFiles(stills).Select(Path.GetFileNameWithoutExtension).OrderBy(f=>f,StringComparer.Ordinal));
        Assert.Equal(187,Directory.GetFiles(frames).Length);
        using var last=new Bitmap(Path.Combine(frames,"179.png"));
        Assert.Equal(240,last.Width);
    }

    [Fact]
    public void BeaconPreviewIsTheRedStripWithItsLightBar() {
        string file=Path.Combine(home,"b.png"); Directory.CreateDirectory(home);
        Run("--beacon-preview",file);
        using var strip=new Bitmap(file);
        Assert.Equal(new Size(78,8),strip.Size);
        // Pixels are read top-left, then middle column (78/2 = 39) at rows 3 and 6: red, light,
        // red again.
        Assert.Equal(Color.FromArgb(225,28,55).ToArgb(),strip.GetPixel(0,0).ToArgb());
        Assert.Equal(Color.FromArgb(255,246,224).ToArgb(),strip.GetPixel(39,3).ToArgb());
        Assert.Equal(Color.FromArgb(225,28,55).ToArgb(),strip.GetPixel(39,6).ToArgb());
    }

    [Fact]
    public void SettingsPreviewIsAScreenshotOfTheWindow() {
        string file=Path.Combine(home,"s.png"); Directory.CreateDirectory(home);
        Run("--settings-preview",file);
        using var shot=new Bitmap(file);
        Assert.Equal(new Size(800,820),shot.Size);
    }

    [Fact]
    public void CompanionStartsAndStaysUpUntilStopped() {
        using var p=Start();
        // False means still running after 8 s. The finally kills the process even when the
        // assertion fails.
        try { Assert.False(p.WaitForExit(8000)); } finally { if(!p.HasExited) p.Kill(); }
    }
}
