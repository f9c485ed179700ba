/*
 * Gives each test instance a fresh XDG_DATA_HOME folder, then checks Settings loading and saving.
 * Loading falls back to defaults on a missing or malformed file, clamps each field and migrates an
 * IdleSeconds of 120 once; saving goes through a .tmp file. Other tests cover the older key=value
 * settings and a Legacy window's layout. The last test saves from the settings window, which
 * writes both the settings file and the registry Run value.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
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
        // This shows that Settings.FilePath follows the variable as it is at call time.
        Assert.StartsWith(folder,Settings.FilePath);
    }
    /// <summary>
    /// The fresh folder does not exist yet, so it is created before writing.
    /// </summary>
    static void Write(string text) { Directory.CreateDirectory(Settings.DirectoryPath); File.WriteAllText(Settings.FilePath,text); }

    [Fact]
    public void MissingOrBrokenFileGivesDefaults() {
        Assert.Equal(900,Settings.Load().IdleSeconds);
        // The XML is cut off mid-element. Load must fall back to all defaults, not keep the
        // partial 40.
        Write("<Settings><IdleSeconds>40");
        var s=Settings.Load();
        Assert.Equal(900,s.IdleSeconds); Assert.True(s.TrayOnly); Assert.Equal(5,s.BlinkMinutes);
    }

    [Fact]
    public void LoadClampsEveryField() {
        // Setting the migrated flag keeps IdleSeconds 5 out of the 120 migration so that only
        // clamping applies. The values clamp as follows: BlinkMinutes 0→1, BreakSeconds 5000→1800,
        // Size 20→64, IdleSeconds 5→30, Monitor -2→0.
        Write("<Settings><IdleThresholdMigrated>true</IdleThresholdMigrated><BlinkMinutes>0</BlinkMinutes><BreakSeconds>5000</BreakSeconds><Size>20</Size><IdleSeconds>5</IdleSeconds><Monitor>-2</Monitor></Settings>");
        var s=Settings.Load();
        Assert.Equal(new[]{1,1800,64,30,0},new[]{s.BlinkMinutes,s.BreakSeconds,s.Size,s.IdleSeconds,s.Monitor});
    }

    [Fact]
    public void IdleThresholdOf120BecomesNineHundredOnce() {
        Write("<Settings><IdleSeconds>120</IdleSeconds></Settings>");
        Assert.Equal(900,Settings.Load().IdleSeconds);
        // Load rewrites the file with the flag set, so the migration happens only once.
        Assert.Contains("<IdleThresholdMigrated>true</IdleThresholdMigrated>",File.ReadAllText(Settings.FilePath));
        Write("<Settings><IdleSeconds>120</IdleSeconds><IdleThresholdMigrated>true</IdleThresholdMigrated></Settings>");
        Assert.Equal(120,Settings.Load().IdleSeconds);
    }

    [Fact]
    public void SaveThroughTemporaryFileAndLoadBack() {
        new Settings { BlinkMinutes=3, TrayOnly=false, IdleThresholdMigrated=true }.Save();
        new Settings { BlinkMinutes=7, Size=500, IdleThresholdMigrated=true }.Save();
        var s=Settings.Load();
        // The second save replaces the whole file: TrayOnly returns to its default true, and Size
        // 500 reads back as 180.
        Assert.Equal(7,s.BlinkMinutes); Assert.Equal(180,s.Size); Assert.True(s.TrayOnly);
        Assert.False(File.Exists(Settings.FilePath+".tmp"));
    }

    [Fact]
    public void OlderSetKeepsDefaultsForOutOfRangeOrNonNumericValues() {
        // Points XDG_CONFIG_HOME at this test's folder too.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME",Environment.GetEnvironmentVariable("XDG_DATA_HOME"));
        Directory.CreateDirectory(Legacy.Settings.Folder);
        File.WriteAllLines(Legacy.Settings.Path,new[]{"ConfigVersion=1","PauseMinutes=10","WalkSeconds=abc","IdleSeconds=5000"});
        var s=Legacy.Settings.Load();
        // PauseMinutes 10 and IdleSeconds 5000 are out of range and WalkSeconds is not numeric.
        // Each keeps its default of 30, 20 or 300.
        Assert.Equal(new[]{30,20,300},new[]{s.PauseMinutes,s.WalkSeconds,s.IdleSeconds});
    }

    [Fact]
    public void OlderWindowSubtitleSitsUnderTheTitleInItsFontSize() {
        using var window=new Legacy.SettingsWindow(new Legacy.Settings());
        var subtitle=window.Controls.Cast<Control>().Single(c=>c.Text.StartsWith("Signalisation"));
        // The font size is truncated to an int before comparing.
        Assert.Equal(new[]{13,20,54},new[]{(int)subtitle.Font.Size,subtitle.Left,subtitle.Top});
    }

    /// <summary>
    /// Clicks "Enregistrer" with one box ticked or unticked. The Run key is created as Windows has
    /// it, and the user's own Run value is put back afterwards.
    /// </summary>
    static void SaveFromWindow(string box,bool value) {
        using var window=new SettingsWindow(new Settings());
        // Showing the window makes the button selectable, which PerformClick needs before it
        // raises Click.
        window.Show();
        var controls=window.Controls.Cast<Control>().ToList();
        // The list grows while it is walked, so nested controls at every depth are visited,
        // breadth-first.
        for(int i=0;i<controls.Count;i++) controls.AddRange(controls[i].Controls.Cast<Control>());
        ((CheckBox)controls.Single(c=>c.Text==box)).Checked=value;
        ((Button)controls.Single(c=>c.Text=="Enregistrer")).PerformClick();
        Assert.Equal(DialogResult.OK,window.DialogResult);
    }

    [Fact]
    public void EnregistrerWritesSettingsAndRunValue() {
        const string path=@"Software\Microsoft\Windows\CurrentVersion\Run";
        // CreateSubKey opens the key, creating it if absent. The local function returns the
        // current value or null.
        static object Run() { using var key=Registry.CurrentUser.CreateSubKey(path); return key.GetValue("IxtelioTapirCompagnon"); }
        var mine=Run();
        try {
            SaveFromWindow("Lancer à l’ouverture de ma session Windows",true);
            Assert.True(Settings.Load().AutoStart);
            Assert.Equal("\""+Application.ExecutablePath+"\"",Run());
            // The second window starts from new Settings(), not the saved file, and saving it
            // removes the Run value written above.
            SaveFromWindow("Personnage uniquement dans la zone système",false);
            Assert.False(Settings.Load().TrayOnly);
            Assert.Null(Run());
        } finally { if(mine!=null) using(var key=Registry.CurrentUser.CreateSubKey(path)) key.SetValue("IxtelioTapirCompagnon",mine); }
    }
}
