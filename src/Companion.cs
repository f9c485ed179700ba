/*
 * Runs a desktop companion made of a notification-area icon, a borderless topmost window that
 * shows a sprite, and a small flashing strip. Companion owns all three windows and a WinForms
 * timer. On each tick it asks Rhythm for the current gesture and forces Sleep while paused or in a
 * quiet period. It then hands the state to PetWindow, which renders it through Art and
 * UpdateLayeredWindow, and redraws the tray icon at a throttled rate. Lock, power and display
 * events from SystemEvents feed flags that the tick reads. Main either renders preview images from
 * command-line switches or runs one instance per session.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Ixtelio.Tapir {
    /// <summary>
    /// Shows the sprite as a layered window with per-pixel alpha. Companion sets the four public
    /// fields, then calls Present, so the window shows whatever was assigned before the last
    /// Present.
    /// </summary>
    sealed class PetWindow : Form {
        /// <summary>
        /// Mirrors the Win32 BLENDFUNCTION. Format 1 (AC_SRC_ALPHA) makes UpdateLayeredWindow use
        /// the bitmap's own alpha channel instead of only the constant Alpha of 255.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack=1)]struct Blend{public byte Op,Flags,Alpha,Format;}
        [DllImport("user32.dll")]static extern IntPtr GetDC(IntPtr h);
        [DllImport("user32.dll")]static extern int ReleaseDC(IntPtr h,IntPtr dc);
        [DllImport("gdi32.dll")]static extern IntPtr CreateCompatibleDC(IntPtr dc);
        [DllImport("gdi32.dll")]static extern IntPtr SelectObject(IntPtr dc,IntPtr obj);
        [DllImport("gdi32.dll")]static extern bool DeleteObject(IntPtr obj);
        [DllImport("gdi32.dll")]static extern bool DeleteDC(IntPtr dc);
        [DllImport("user32.dll",SetLastError=true)]static extern bool UpdateLayeredWindow(IntPtr h,IntPtr destDc,ref Point dest,ref Size size,IntPtr sourceDc,ref Point source,int key,ref Blend blend,int flags);
        public Gesture State; public double Time; public double Progress; public bool Reduced;
        public PetWindow(){FormBorderStyle=FormBorderStyle.None;ShowInTaskbar=false;TopMost=true;StartPosition=FormStartPosition.Manual;DoubleBuffered=true;Text="Tapir Compagnon";AccessibleName="Tapir Compagnon, clic droit pour les commandes";}
        protected override bool ShowWithoutActivation{get{return true;}}
        /// <summary>
        /// Adds WS_EX_LAYERED (0x80000), which Present needs for UpdateLayeredWindow. It also adds
        /// WS_EX_TOOLWINDOW (0x80), which keeps the window out of Alt+Tab, and WS_EX_NOACTIVATE
        /// (0x8000000), which stops it taking focus.
        /// </summary>
        protected override CreateParams CreateParams{get{var p=base.CreateParams;p.ExStyle|=0x80000|0x80|0x8000000;return p;}}
        public void Present(){
            // UpdateLayeredWindow needs a window handle, and a Bitmap cannot have a zero width or
            // height, so both cases return without drawing.
            if(!IsHandleCreated||ClientSize.Width<1||ClientSize.Height<1)return;
            // Premultiplied ARGB is the pixel layout that layered windows expect for per-pixel
            // alpha. Clearing to Transparent leaves every pixel outside the sprite fully
            // invisible.
            using(var bitmap=new Bitmap(ClientSize.Width,ClientSize.Height,System.Drawing.Imaging.PixelFormat.Format32bppPArgb)){
                using(var graphics=Graphics.FromImage(bitmap)){graphics.Clear(Color.Transparent);Art.Draw(graphics,bitmap.Width,bitmap.Height,State,Time,Progress,Reduced);}
                IntPtr screen=GetDC(IntPtr.Zero),memory=IntPtr.Zero,hbitmap=IntPtr.Zero,old=IntPtr.Zero;
                try{
                    // The previous object of the memory DC is kept in old so the finally block can
                    // select it back before the HBITMAP is deleted. Each handle is released only
                    // if it was obtained.
                    memory=CreateCompatibleDC(screen);hbitmap=bitmap.GetHbitmap(Color.FromArgb(0));old=SelectObject(memory,hbitmap);
                    var position=new Point(Left,Top);var zero=Point.Empty;var size=ClientSize;var blend=new Blend{Op=0,Flags=0,Alpha=255,Format=1};
                    // Flag 2 is ULW_ALPHA. This single call moves the window to Left/Top, resizes
                    // it to ClientSize and replaces its content. On failure it throws with the
                    // Win32 error code, and the finally block still frees the GDI handles.
                    if(!UpdateLayeredWindow(Handle,screen,ref position,ref size,memory,ref zero,0,ref blend,2))throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }finally{if(old!=IntPtr.Zero)SelectObject(memory,old);if(hbitmap!=IntPtr.Zero)DeleteObject(hbitmap);if(memory!=IntPtr.Zero)DeleteDC(memory);if(screen!=IntPtr.Zero)ReleaseDC(IntPtr.Zero,screen);}
            }
        }
        /// <summary>
        /// Answers WM_MOUSEACTIVATE (0x21) with MA_NOACTIVATE (3). The right-click menu and the
        /// double-click still reach the window, but focus stays in the user's application.
        /// </summary>
        protected override void WndProc(ref Message m){if(m.Msg==0x21){m.Result=(IntPtr)3;return;}base.WndProc(ref m);}
    }

    /// <summary>
    /// A 78×8 strip that Companion flashes next to the taskbar side of the working area when a
    /// gesture begins.
    /// </summary>
    sealed class BeaconWindow : Form {
        public BeaconWindow(){FormBorderStyle=FormBorderStyle.None;ShowInTaskbar=false;TopMost=true;StartPosition=FormStartPosition.Manual;ClientSize=new Size(78,8);Text="Rappel Tapir Compagnon";AccessibleName="Signal de rappel Tapir Compagnon";}
        protected override bool ShowWithoutActivation{get{return true;}}
        /// <summary>
        /// WS_EX_TRANSPARENT (0x20) lets mouse input pass through to the windows below.
        /// </summary>
        protected override CreateParams CreateParams{get{var p=base.CreateParams;p.ExStyle|=0x80|0x8000000|0x20;return p;}}
        /// <summary>
        /// Paints the red bar with a pale line inset 8 px on each side, starting 2 px down and 3 px
        /// tall. At the default 78 px width the line is 62 px long.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e){e.Graphics.Clear(Color.FromArgb(225,28,55));using(var white=new SolidBrush(Color.FromArgb(255,246,224)))e.Graphics.FillRectangle(white,8,2,ClientSize.Width-16,3);}
        /// <summary>
        /// WM_NCHITTEST (0x84) answered with HTTRANSPARENT (-1) means the strip never claims a
        /// click, even from its own thread's windows.
        /// </summary>
        protected override void WndProc(ref Message m){if(m.Msg==0x84){m.Result=(IntPtr)(-1);return;}base.WndProc(ref m);}
    }

    sealed class Companion : ApplicationContext {
        Settings settings; Rhythm rhythm; PetWindow pet; BeaconWindow beacon; NotifyIcon tray; Icon currentIcon; ContextMenuStrip menu; System.Windows.Forms.Timer timer;
        /// <summary>
        /// All times are seconds on watch. quietUntil of 0 means no quiet period. lastIcon is the
        /// time of the last tray icon redraw. beaconStart and beaconUntil bound the current flash.
        /// editor is non-null exactly while the settings window is open.
        /// </summary>
        Stopwatch watch=Stopwatch.StartNew(); double previous,animationStart,lastIcon,quietUntil,beaconStart,beaconUntil; Gesture lastState=Gesture.Idle; bool locked,quitting; SettingsWindow editor;
        public Companion(){
            settings=Settings.Load();rhythm=new Rhythm(settings);pet=new PetWindow();beacon=new BeaconWindow();menu=new ContextMenuStrip();
            menu.Items.Add("Paramètres…",null,delegate{Edit();});menu.Items.Add("Diagnostic des rappels…",null,delegate{ShowDiagnostic();});
            // Cancel stops a running gesture but leaves Sleep in place.
            menu.Items.Add("Mettre en veille / reprendre",null,delegate{rhythm.Paused=!rhythm.Paused;rhythm.Cancel();});
            // Quiet for 900 s from now. Tick shows Sleep and treats the rhythm as quiet until the
            // watch passes quietUntil.
            menu.Items.Add("Discret pendant 15 minutes",null,delegate{quietUntil=watch.Elapsed.TotalSeconds+15*60;rhythm.Cancel();});
            // Clears both the quiet period and the pause. Reset draws fresh random delays for the
            // next gesture and blink.
            menu.Items.Add("Reprendre maintenant",null,delegate{quietUntil=0;rhythm.Paused=false;rhythm.Reset();});
            menu.Items.Add(new ToolStripSeparator());
            AddDemo("Essayer : clignement",Gesture.Blink);AddDemo("Essayer : regarder au loin",Gesture.LookAway);AddDemo("Essayer : s'étirer",Gesture.Stretch);AddDemo("Essayer : pause active",Gesture.Walk);
            menu.Items.Add(new ToolStripSeparator());menu.Items.Add("Quitter",null,delegate{ExitThread();});
            pet.ContextMenuStrip=menu;pet.MouseDoubleClick+=delegate{Edit();};
            tray=new NotifyIcon();tray.Text="Tapir Compagnon";tray.ContextMenuStrip=menu;tray.DoubleClick+=delegate{Edit();};UpdateIcon(Gesture.Idle,0,0);
            // The tray icon appears even in tray-only mode. The pet is shown here only if allowed,
            // and Tick re-checks visibility on each pass.
            tray.Visible=true;Position();if(!settings.TrayOnly){pet.Show();Position();}
            // These are static events, so ExitThreadCore removes the same handlers again.
            SystemEvents.DisplaySettingsChanged+=DisplayChanged;SystemEvents.SessionSwitch+=SessionChanged;SystemEvents.PowerModeChanged+=PowerChanged;
            // 125 ms is the resting rate. Tick switches to 42 ms while a gesture animates without
            // reduced motion.
            timer=new System.Windows.Forms.Timer();timer.Interval=125;timer.Tick+=Tick;timer.Start();
        }
        /// <summary>
        /// Clearing quiet and pause matters because the next Tick would otherwise override the demo
        /// with Sleep.
        /// </summary>
        void AddDemo(string name,Gesture g){menu.Items.Add(name,null,delegate{quietUntil=0;rhythm.Paused=false;rhythm.Start(g);animationStart=watch.Elapsed.TotalSeconds;});}
        /// <summary>
        /// Position is posted to the pet's thread with BeginInvoke. That needs a created handle,
        /// and the call is skipped once quitting has begun.
        /// </summary>
        void DisplayChanged(object s,EventArgs e){if(!quitting&&pet.IsHandleCreated)pet.BeginInvoke(new Action(Position));}
        /// <summary>
        /// Only the lock and unlock reasons change the flag; other session-switch reasons leave it
        /// as it is.
        /// </summary>
        void SessionChanged(object s,SessionSwitchEventArgs e){if(e.Reason==SessionSwitchReason.SessionLock)locked=true;if(e.Reason==SessionSwitchReason.SessionUnlock)locked=false;}
        /// <summary>
        /// Resuming from suspend also clears the lock, so the pet and reminders return even when no
        /// unlock event is seen.
        /// </summary>
        void PowerChanged(object s,PowerModeChangedEventArgs e){if(e.Mode==PowerModes.Resume)locked=false;}
        /// <summary>
        /// A Monitor index beyond the last screen is clamped, so Monitor 3 with two screens uses
        /// index 1. The pet sits 12 px from the right and 4 px from the bottom of the working area.
        /// The beacon defaults to the bottom edge. It moves to the top if the working area starts
        /// below the screen top, or to the left if it starts right of the screen's left edge, which
        /// is where the taskbar then lies.
        /// </summary>
        void Position(){Screen[] screens=Screen.AllScreens;int index=Math.Min(settings.Monitor,screens.Length-1);Rectangle work=screens[index].WorkingArea,bounds=screens[index].Bounds;int size=settings.Size;pet.Size=new Size(size,size);pet.Location=new Point(work.Right-size-12,work.Bottom-size-4);int x=work.Right-beacon.Width-12,y=work.Bottom-beacon.Height-3;if(work.Top>bounds.Top)y=work.Top+3;else if(work.Left>bounds.Left)x=work.Left+3;beacon.Location=new Point(x,y);}
        void Tick(object sender,EventArgs args){
            // elapsed is the real time since the previous tick. On the first tick previous is 0,
            // so it covers the time since startup.
            double now=watch.Elapsed.TotalSeconds,elapsed=now-previous;previous=now;
            bool fullscreen=settings.FullscreenQuiet&&Native.Fullscreen(),quiet=locked||fullscreen||now<quietUntil||editor!=null;
            // Rhythm still ticks while paused or quiet so its countdowns and idle handling keep
            // running. Only the displayed gesture is replaced by Sleep.
            Gesture target=rhythm.Tick(elapsed,Native.Idle()>=settings.IdleSeconds,quiet);if(rhythm.Paused||now<quietUntil)target=Gesture.Sleep;
            // Setting lastIcon to negative infinity forces the icon to redraw on this tick. Only
            // real gestures, not Idle or Sleep, reposition and flash the beacon, for 1.5 s.
            if(target!=lastState){animationStart=now;lastState=target;lastIcon=double.NegativeInfinity;if(target!=Gesture.Idle&&target!=Gesture.Sleep){beaconStart=now;beaconUntil=now+1.5;Position();if(!beacon.Visible)beacon.Show();}}
            // time is measured from the start of the current gesture.
            double time=now-animationStart;bool animate=target!=Gesture.Idle&&target!=Gesture.Sleep;timer.Interval=(animate&&!settings.ReducedMotion)?42:125;
            // Progress is the fraction of the gesture still to run: a 20 s walk with 5 s left
            // gives 0.25.
            pet.State=target;pet.Time=time;pet.Reduced=settings.ReducedMotion;pet.Progress=rhythm.Duration>0?rhythm.Remaining/rhythm.Duration:0;
            // While the pet is visible, Present redraws the whole bitmap on every tick, including
            // at rest.
            bool showPet=!settings.TrayOnly&&!fullscreen&&!locked;if(showPet&&!pet.Visible)pet.Show();if(!showPet&&pet.Visible)pet.Hide();if(showPet)pet.Present();
            // The step index (now−beaconStart)×4 advances every 0.25 s, and even steps are lit.
            // Over 1.5 s the strip is on during 0–0.25, 0.5–0.75 and 1.0–1.25 s, giving three
            // flashes.
            bool flash=now<beaconUntil&&(int)((now-beaconStart)*4)%2==0;bool showBeacon=flash&&!fullscreen&&!locked&&editor==null;
            if(showBeacon&&!beacon.Visible)beacon.Show();if(!showBeacon&&beacon.Visible)beacon.Hide();
            // The icon is redrawn every 0.125 s while animating, every 0.5 s with reduced motion,
            // and every 3 s at rest.
            double interval=animate?(settings.ReducedMotion?0.5:0.125):3.0;
            if(now-lastIcon>=interval){UpdateIcon(target,time,pet.Progress);lastIcon=now;}
        }
        /// <summary>
        /// GetHicon creates an unmanaged icon that must go through DestroyIcon. Icon.FromHandle
        /// does not own that handle, so a clone is kept for the tray. The previous icon is disposed
        /// only after the tray holds the new one.
        /// </summary>
        void UpdateIcon(Gesture s,double t,double p){
            using(var bitmap=new Bitmap(32,32)){
                using(var graphics=Graphics.FromImage(bitmap)){graphics.Clear(Color.Transparent);Art.DrawIcon(graphics,32,s,t,settings.ReducedMotion);}
                IntPtr handle=bitmap.GetHicon();try{using(var icon=Icon.FromHandle(handle)){var next=(Icon)icon.Clone();tray.Icon=next;if(currentIcon!=null)currentIcon.Dispose();currentIcon=next;}}finally{Native.DestroyIcon(handle);}
            }
        }
        void ShowDiagnostic(){
            double elapsed=watch.Elapsed.TotalSeconds;bool fullscreen=settings.FullscreenQuiet&&Native.Fullscreen();double idle=Native.Idle();
            // The first matching condition wins, in this order: locked, full screen, quiet period,
            // settings open, manual pause, long idle.
            string reason=locked?"Session Windows verrouillée":fullscreen?"Une fenêtre plein écran suspend les rappels":elapsed<quietUntil?"Mode discret activé":editor!=null?"Paramètres ouverts":rhythm.Paused?"Veille manuelle":idle>=settings.IdleSeconds?"Inactivité prolongée":"Rappels actifs";
            string text="État : "+reason+"\nSans saisie clavier/souris : "+(int)idle+" s\nSeuil d'inactivité : "+settings.IdleSeconds+" s\nClignement automatique : "+(settings.BlinkEnabled?settings.BlinkMinutes+" min":"désactivé")+"\nAnimation actuelle : "+rhythm.Current+"\n\nLa version 0.9 laissait le tapir immobile au repos. Les gestes se jouent aux échéances configurées.";
            MessageBox.Show(text,"Tapir Compagnon — diagnostic",MessageBoxButtons.OK,MessageBoxIcon.Information);
        }
        /// <summary>
        /// Only one editor exists at a time, and a second request just activates it. While it is
        /// open, Tick treats the rhythm as quiet. Pressing OK replaces the settings object,
        /// restarts the rhythm and moves the windows for the possibly new size and monitor.
        /// </summary>
        void Edit(){if(editor!=null){editor.Activate();return;}editor=new SettingsWindow(settings);editor.FormClosed+=delegate{if(editor.DialogResult==DialogResult.OK){settings=editor.Value;rhythm.Options=settings;rhythm.Reset();Position();}editor=null;};editor.Show();}
        /// <summary>
        /// quitting is set first so a pending display change no longer posts work. The timer stops
        /// before any window is disposed, so Tick cannot touch a disposed window. Hiding the tray
        /// icon before disposing it removes it from the notification area.
        /// </summary>
        protected override void ExitThreadCore(){quitting=true;timer.Stop();timer.Dispose();SystemEvents.DisplaySettingsChanged-=DisplayChanged;SystemEvents.SessionSwitch-=SessionChanged;SystemEvents.PowerModeChanged-=PowerChanged;if(editor!=null)editor.Close();tray.Visible=false;tray.Dispose();if(currentIcon!=null)currentIcon.Dispose();beacon.Dispose();pet.Dispose();menu.Dispose();base.ExitThreadCore();}
    }

    static class Program {
        [STAThread]
        static void Main(string[] args){
            // Both preview switches write to args[1], so they need a second argument. The settings
            // preview shows the window, pumps messages once and copies its screen area. The beacon
            // preview draws without showing the window.
            if(args.Length>0&&args[0]=="--settings-preview"){Application.EnableVisualStyles();using(var window=new SettingsWindow(new Settings())){window.Show();Application.DoEvents();using(var bitmap=new Bitmap(window.Width,window.Height)){using(var graphics=Graphics.FromImage(bitmap)){graphics.CopyFromScreen(window.Location,Point.Empty,window.Size);}bitmap.Save(args[1]);}}return;}
            if(args.Length>0&&args[0]=="--beacon-preview"){Application.EnableVisualStyles();using(var beacon=new BeaconWindow())using(var bitmap=new Bitmap(beacon.ClientSize.Width,beacon.ClientSize.Height)){beacon.DrawToBitmap(bitmap,new Rectangle(Point.Empty,bitmap.Size));bitmap.Save(args[1]);}return;}
            if(args.Length>0&&args[0]=="--render"){Render(args.Length>1?args[1]:"preview");return;}
            // The named mutex in the Local\ namespace allows one running instance per session; a
            // second launch returns at once. DPI awareness is set before any window is created.
            bool created;using(var mutex=new System.Threading.Mutex(true,@"Local\Ixtelio.TapirCompagnon",out created)){if(!created)return;Native.SetProcessDPIAware();Application.EnableVisualStyles();Application.SetCompatibleTextRenderingDefault(false);Application.Run(new Companion());}
        }
        /// <summary>
        /// Writes Icon.png at 256 px. A directory whose name ends in "frames" also gets 180 frames
        /// at 12 per second: 30 Idle, then 50 each of Blink, Stretch and Walk, with time restarting
        /// for each segment. For example, frame 95 is Stretch at (95−80)/12 = 1.25 s. Last, one 360
        /// px image per Gesture is saved at time 1.1, named after the value.
        /// </summary>
        static void Render(string directory){
            System.IO.Directory.CreateDirectory(directory);
            using(var icon=new Bitmap(256,256)){using(var graphics=Graphics.FromImage(icon)){graphics.Clear(Color.Transparent);Art.DrawIcon(graphics,256,Gesture.Idle,0,false);}icon.Save(System.IO.Path.Combine(directory,"Icon.png"));}
            if(directory.EndsWith("frames")){for(int i=0;i<180;i++){Gesture state=i<30?Gesture.Idle:(i<80?Gesture.Blink:(i<130?Gesture.Stretch:Gesture.Walk));double time=(i<30?i:(i<80?i-30:(i<130?i-80:i-130)))/12.0;using(var pet=new Bitmap(240,240)){using(var graphics=Graphics.FromImage(pet)){graphics.Clear(Color.FromArgb(247,245,239));Art.Draw(graphics,240,240,state,time,0,false);}pet.Save(System.IO.Path.Combine(directory,i.ToString("D3")+".png"));}}}
            foreach(Gesture state in Enum.GetValues(typeof(Gesture)))using(var pet=new Bitmap(360,360)){using(var graphics=Graphics.FromImage(pet)){graphics.Clear(Color.FromArgb(247,245,239));Art.Draw(graphics,360,360,state,1.1,0.7,false);}pet.Save(System.IO.Path.Combine(directory,state+".png"));}
        }
    }
}
