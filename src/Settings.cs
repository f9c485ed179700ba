/*
 * Holds the user's reminder and display preferences and stores them as XML under the local
 * application data folder. Load deserializes the file, runs a one-time upgrade of the idle
 * threshold and then clamps every value. Save clamps the values first, then writes through a
 * temporary file.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Ixtelio.Tapir;

public class Settings {
    public int BlinkMinutes=5, EyeMinutes=20, MoveMinutes=30, BreakMinutes=60;
    public int EyeSeconds=20, MoveSeconds=60, BreakSeconds=300, Size=130, IdleSeconds=900;
    public int Monitor;
    public bool BlinkEnabled=true, EyeEnabled=true, MoveEnabled=true,
        BreakEnabled=true, FullscreenQuiet=true, ReducedMotion, TrayOnly=true, AutoStart;
    public bool IdleThresholdMigrated;
    /// <summary>
    /// Clamps each field into its allowed range. Monitor only gets a lower bound here because the
    /// number of screens is unknown at this point.
    /// </summary>
    public void Validate() {
        static int Clamp(int n,int a,int b)=>Math.Max(a,Math.Min(b,n));
        BlinkMinutes=Clamp(BlinkMinutes,1,180); EyeMinutes=Clamp(EyeMinutes,1,180); MoveMinutes=Clamp(MoveMinutes,1,240); BreakMinutes=Clamp(BreakMinutes,1,240);
        EyeSeconds=Clamp(EyeSeconds,10,120); MoveSeconds=Clamp(MoveSeconds,10,300); BreakSeconds=Clamp(BreakSeconds,60,1800);
        Size=Clamp(Size,64,180); IdleSeconds=Clamp(IdleSeconds,30,3600); Monitor=Math.Max(0,Monitor);
    }
    public static string DirectoryPath=>Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Ixtelio","TapirCompagnon");
    public static string FilePath=>Path.Combine(DirectoryPath,"settings.xml");
    public static Settings Load() { try {
        Settings s;
        // The stream is closed before the migration below saves over the file.
        using(var stream=File.OpenRead(FilePath)) s=(Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
        // Runs once per file: an idle threshold still at 120 becomes 900. The flag is then saved
        // so later loads skip this step.
        if(!s.IdleThresholdMigrated) {
            if(s.IdleSeconds==120) s.IdleSeconds=900;
            s.IdleThresholdMigrated=true;
            // If this save fails, the migrated values are still used for this session.
            try { s.Save(); } catch(Exception error) when(error is IOException or UnauthorizedAccessException) { }
        }
        // A missing, unreadable or malformed file yields default settings instead of an error.
        s.Validate(); return s; } catch(Exception e) when(e is IOException or InvalidOperationException or UnauthorizedAccessException) { return new(); } }
    /// <summary>
    /// Validate changes this instance before it is written.
    /// </summary>
    public void Save() { Validate(); Directory.CreateDirectory(DirectoryPath); string temporary=FilePath+".tmp";
        using(var stream=File.Create(temporary)) new XmlSerializer(typeof(Settings)).Serialize(stream,this);
        // Writing to the .tmp file and then swapping it in keeps the previous file intact if the
        // write fails partway.
        if(File.Exists(FilePath)) File.Replace(temporary,FilePath,null); else File.Move(temporary,FilePath); }
}
