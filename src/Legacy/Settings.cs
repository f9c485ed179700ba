/*
 * Holds the user's options and reads and writes them as key=value lines in settings.ini under the
 * roaming application data folder. Load starts from the field defaults and overrides only the keys
 * that parse and fall within range.
 */
using System;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
namespace Ixtelio.Tapir.Legacy {
sealed class Settings {
 public int PauseMinutes=30,WalkSeconds=20,BlinkMinutes=5,IdleSeconds=300,Size=224,Monitor=0;
 public bool BlinkEnabled=false,Walking=true,ReducedMotion=false,FullscreenQuiet=true,TrayOnly=false;
 public static string Folder{get{string p=Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);return System.IO.Path.Combine(p??"%APPDATA%","Ixtelio","Tapir Compagnon");}}
 public static string Path{get{return System.IO.Path.Combine(Folder,"settings.ini");}}
 /// <summary>
 /// Lines without '=' or with an empty key are skipped, unknown keys are ignored, and a later
 /// duplicate overrides an earlier one. An out-of-range number keeps the default. A flag is true
 /// only for "1" or "true" in any case. A missing file returns the defaults without normalizing.
 /// Without ConfigVersion ≥ 1, Size becomes 160 and Normalize rounds it down to 144. Any read error
 /// still ends in Normalize.
 /// </summary>
 public static Settings Load(){Settings s=new Settings();try{if(!File.Exists(Path))return s;int version=0;foreach(string line in File.ReadAllLines(Path)){int i=line.IndexOf('=');if(i<1)continue;string k=line.Substring(0,i).Trim(),v=line.Substring(i+1).Trim();bool b=v=="1"||v.Equals("true",StringComparison.OrdinalIgnoreCase);int n=0;switch(k){case "PauseMinutes":Int(v,15,240,ref s.PauseMinutes);break;case "WalkSeconds":Int(v,5,180,ref s.WalkSeconds);break;case "BlinkMinutes":Int(v==null?"":v.Replace(',','.'),1,15,ref s.BlinkMinutes);break;case "BlinkEnabled":s.BlinkEnabled=b;break;case "Walking":s.Walking=b;break;case "ReducedMotion":s.ReducedMotion=b;break;case "FullscreenQuiet":s.FullscreenQuiet=b;break;case "TrayOnly":s.TrayOnly=b;break;case "IdleSeconds":Int(v,30,3600,ref s.IdleSeconds);break;case "Size":if(Int(v,72,512,ref n))s.Size=n-n%36;break;case "Monitor":Int(v,0,16,ref s.Monitor);break;case "ConfigVersion":Int(v,0,10,ref version);break;}}if(version<1){s.Size=160;s.WalkSeconds=20;}}catch{}s.Normalize();return s;}
 static bool Int(string value,int min,int max,ref int v){int n;if(!int.TryParse(value,NumberStyles.Integer,CultureInfo.InvariantCulture,out n)||n<min||n>max)return false;v=n;return true;}
 /// <summary>
 /// Size is clamped to 72–512 and then rounded down to a multiple of 36, so 300 becomes 288.
 /// </summary>
 public void Normalize(){if(Size<72)Size=72;if(Size>512)Size=512;Size-=Size%36;if(Monitor<0)Monitor=0;}
 /// <summary>
 /// Writes to settings.ini.new first, then replaces or moves it over settings.ini. Writing
 /// ConfigVersion=1 means the next Load keeps Size as saved. On failure the user sees a warning box
 /// and nothing is thrown.
 /// </summary>
 public void Save(){try{Directory.CreateDirectory(Folder);string temporary=Path+".new";File.WriteAllLines(temporary,new[]{"ConfigVersion=1","PauseMinutes="+PauseMinutes,"WalkSeconds="+WalkSeconds,"BlinkEnabled="+(BlinkEnabled?"true":"false"),"BlinkMinutes="+BlinkMinutes,"IdleSeconds="+IdleSeconds,"Walking="+(Walking?"true":"false"),"ReducedMotion="+(ReducedMotion?"true":"false"),"FullscreenQuiet="+(FullscreenQuiet?"true":"false"),"TrayOnly="+(TrayOnly?"true":"false"),"Size="+Size,"Monitor="+Monitor});if(File.Exists(Path))File.Replace(temporary,Path,null);else File.Move(temporary,Path);}catch(Exception ex){MessageBox.Show("Les réglages n'ont pas pu être enregistrés.\n"+ex.Message,"Tapir Compagnon",MessageBoxButtons.OK,MessageBoxIcon.Warning);}}
}
}
