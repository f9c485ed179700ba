using System;
using System.IO;
using Xunit;

namespace Ixtelio.Tapir.Tests;

/// <summary>
/// Each test gets its own data folder (Mono reads LocalApplicationData from XDG_DATA_HOME), so the
/// user's settings.xml is never touched.
/// </summary>
public class SettingsTests {
    public SettingsTests() {
        var folder=Path.Combine(Path.GetTempPath(),"tapir-tests-"+Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME",folder);
        Assert.StartsWith(folder,Settings.FilePath);
    }
    static void Write(string text) { Directory.CreateDirectory(Settings.DirectoryPath); File.WriteAllText(Settings.FilePath,text); }

    [Fact]
    public void MissingOrBrokenFileGivesDefaults() {
        Assert.Equal(900,Settings.Load().IdleSeconds);
        Write("<Settings><IdleSeconds>40");
        var s=Settings.Load();
        Assert.Equal(900,s.IdleSeconds); Assert.True(s.TrayOnly); Assert.Equal(5,s.BlinkMinutes);
    }

    [Fact]
    public void LoadClampsEveryField() {
        Write("<Settings><IdleThresholdMigrated>true</IdleThresholdMigrated><BlinkMinutes>0</BlinkMinutes><BreakSeconds>5000</BreakSeconds><Size>20</Size><IdleSeconds>5</IdleSeconds><Monitor>-2</Monitor></Settings>");
        var s=Settings.Load();
        Assert.Equal(new[]{1,1800,64,30,0},new[]{s.BlinkMinutes,s.BreakSeconds,s.Size,s.IdleSeconds,s.Monitor});
    }

    [Fact]
    public void IdleThresholdOf120BecomesNineHundredOnce() {
        Write("<Settings><IdleSeconds>120</IdleSeconds></Settings>");
        Assert.Equal(900,Settings.Load().IdleSeconds);
        Assert.Contains("<IdleThresholdMigrated>true</IdleThresholdMigrated>",File.ReadAllText(Settings.FilePath));
        Write("<Settings><IdleSeconds>120</IdleSeconds><IdleThresholdMigrated>true</IdleThresholdMigrated></Settings>");
        Assert.Equal(120,Settings.Load().IdleSeconds);
    }

    [Fact]
    public void SaveThroughTemporaryFileAndLoadBack() {
        new Settings { BlinkMinutes=3, TrayOnly=false, IdleThresholdMigrated=true }.Save();
        new Settings { BlinkMinutes=7, Size=500, IdleThresholdMigrated=true }.Save();
        var s=Settings.Load();
        Assert.Equal(7,s.BlinkMinutes); Assert.Equal(180,s.Size); Assert.True(s.TrayOnly);
        Assert.False(File.Exists(Settings.FilePath+".tmp"));
    }
}
