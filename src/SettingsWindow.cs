/*
 * Shows a modal dialog that edits a copy of Settings across three custom tabs: reminder timers,
 * on-screen presence, and background information. The controls are filled from the Settings passed
 * in. Only the Save handler builds a new Settings into Value, updates the per-user Windows Run key
 * and writes the file before closing with OK. Each timer row has a try button that opens a small
 * animated Demo using the duration currently in the form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Ixtelio.Tapir;

sealed class SettingsWindow : Form {
    /// <summary>
    /// Ink and Green are also used by Notebook to color its tab buttons.
    /// </summary>
    static readonly Color Ink = Color.FromArgb(44,58,56), Green = Color.FromArgb(53,107,86);
    /// <summary>
    /// Stays null unless Save succeeds in building it. Callers should check DialogResult before
    /// reading it.
    /// </summary>
    public Settings Value;
    readonly NumericUpDown blink,eye,move,pause,eyeDuration,moveDuration,pauseDuration,size,idle;
    readonly CheckBox blinkOn,eyeOn,moveOn,pauseOn,quiet,reduced,trayOnly,startup;
    readonly ComboBox monitor;

    /// <summary>
    /// A simple tab control: a strip of flat buttons above a white area where only the selected
    /// page is visible.
    /// </summary>
    sealed class Notebook : Panel {
        readonly FlowLayoutPanel navigation=new() { Dock=DockStyle.Top, Height=51, WrapContents=false, Padding=new Padding(0,2,0,8) };
        readonly Panel content=new() { Dock=DockStyle.Fill, BackColor=Color.White };
        readonly System.Collections.Generic.List<FlowLayoutPanel> pages=new();
        readonly System.Collections.Generic.List<Button> buttons=new();
        /// <summary>
        /// Content is added first so it sits in front in z-order and fills only the space left
        /// below the docked navigation strip.
        /// </summary>
        public Notebook() { Controls.Add(content); Controls.Add(navigation); }
        public FlowLayoutPanel AddPage(string name) {
            // The page index equals the button index, and the click closure captures it.
            int index=pages.Count;
            FlowLayoutPanel page=new() { Dock=DockStyle.Fill, FlowDirection=FlowDirection.TopDown,
                WrapContents=false, AutoScroll=true, BackColor=Color.White,
                Padding=new Padding(20,14,16,16), Visible=false };
            Button button=new() { Text=name, AutoSize=true, FlatStyle=FlatStyle.Flat,
                Font=new Font("Segoe UI",10,FontStyle.Bold), Padding=new Padding(17,7,17,7),
                Margin=new Padding(0,0,10,0), Cursor=Cursors.Hand };
            button.FlatAppearance.BorderSize=0; button.Click+=(_,_)=>Select(index);
            pages.Add(page); buttons.Add(button); content.Controls.Add(page); navigation.Controls.Add(button);
            // The first page is shown as soon as it exists, so the notebook is never blank.
            if(index==0) Select(0);
            return page;
        }
        /// <summary>
        /// Shows one page, hides the others and gives the selected button the green highlight.
        /// </summary>
        void Select(int index) {
            for(int i=0;i<pages.Count;i++){
                pages[i].Visible=i==index;
                buttons[i].BackColor=i==index?Green:Color.FromArgb(234,235,225);
                buttons[i].ForeColor=i==index?Color.White:Ink;
            }
            pages[index].BringToFront();
        }
    }

    /// <summary>
    /// Draws the idle tapir at time zero as the header logo.
    /// </summary>
    sealed class Preview : Control { protected override void OnPaint(PaintEventArgs e) => Art.Draw(e.Graphics,Width,Height,Gesture.Idle,0,0,false); }

    public SettingsWindow(Settings s) {
        Text="Tapir Compagnon · Paramètres"; Font=new Font("Segoe UI",10); BackColor=Color.FromArgb(247,246,240);
        ForeColor=Ink; StartPosition=FormStartPosition.CenterScreen; MinimumSize=new Size(720,680); Size=new Size(800,820);
        AutoScaleMode=AutoScaleMode.Dpi;
        // The root layout has three rows: a 95 px header, the notebook filling the middle, and a
        // 55 px button bar.
        TableLayoutPanel root=new() { Dock=DockStyle.Fill, RowCount=3, ColumnCount=1, Padding=new Padding(22) };
        root.RowStyles.Add(new RowStyle(SizeType.Absolute,95));
        root.RowStyles.Add(new RowStyle(SizeType.Percent,100));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute,55));
        Controls.Add(root);
        Panel brand=new() { Dock=DockStyle.Fill };
        Preview logo=new() { Dock=DockStyle.Left, Width=95 };
        brand.Controls.Add(logo);
        brand.Controls.Add(new Label { Text="Tapir Compagnon", Font=new Font("Segoe UI",23,FontStyle.Bold), AutoSize=true, Location=new Point(108,4) });
        brand.Controls.Add(new Label { Text="Vos pauses, en douceur.", Font=new Font("Segoe UI",11),
            ForeColor=Color.FromArgb(113,122,113), AutoSize=true, Location=new Point(111,53) });
        root.Controls.Add(brand,0,0);
        Notebook tabs=new() { Dock=DockStyle.Fill };
        root.Controls.Add(tabs,0,1);
        FlowLayoutPanel p=Tab(tabs,"Rythmes");
        Label(p,"Des gestes, sans interruption",15,FontStyle.Bold);
        Label(p,"Un trait lumineux clignote au-dessus de la zone système au début de chaque rappel. Aucun son.\nLes durées ci-dessous ne mesurent pas vos gestes réels.",10,FontStyle.Regular);
        // The timers grid has a stretching label column, two 102 px columns for minutes and
        // duration, and a 76 px column for the try buttons.
        TableLayoutPanel timers=new() { AutoSize=true, ColumnCount=4, Dock=DockStyle.Top, Padding=new Padding(0,10,0,10) };
        timers.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
        for(int i=0;i<3;i++) timers.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,i==2?76:102));
        timers.Controls.Add(new Label { Text="Rappel", AutoSize=true },0,0);
        timers.Controls.Add(new Label { Text="Toutes les\nminutes", AutoSize=true },1,0);
        timers.Controls.Add(new Label { Text="Durée\nsecondes", AutoSize=true },2,0);
        blinkOn=Check("Cligner des yeux",s.BlinkEnabled);
        eyeOn=Check("Regarder à ≈ 6 m",s.EyeEnabled);
        moveOn=Check("Bouger / s’étirer",s.MoveEnabled);
        pauseOn=Check("Pause active",s.BreakEnabled);
        // These ranges match Validate, so loaded values appear unchanged.
        blink=Number(s.BlinkMinutes,1,180); eye=Number(s.EyeMinutes,1,180);
        move=Number(s.MoveMinutes,1,240); pause=Number(s.BreakMinutes,1,240);
        eyeDuration=Number(s.EyeSeconds,10,120); moveDuration=Number(s.MoveSeconds,10,300);
        pauseDuration=Number(s.BreakSeconds,60,1800);
        // Blink has no editable duration. The label mirrors the fixed 7 seconds used by Rhythm and
        // by the try button.
        Row(timers,1,blinkOn,blink,new Label { Text="7", AutoSize=true },Gesture.Blink);
        Row(timers,2,eyeOn,eye,eyeDuration,Gesture.LookAway);
        Row(timers,3,moveOn,move,moveDuration,Gesture.Stretch);
        Row(timers,4,pauseOn,pause,pauseDuration,Gesture.Walk);
        p.Controls.Add(timers);
        Label(p,"Repères retenus",12,FontStyle.Bold);
        Label(p,"• Vue : 20 secondes toutes les 20 minutes, à environ 6 mètres (AAO).\n• Mouvement : idéalement toutes les 30 minutes (INRS).\n• Pause : 5 minutes par heure, repère pratique INRS à adapter à l’activité.\n• Clignement : rappel toutes les 5 minutes, choix de l’application.\n  L’AAO conseille de cligner souvent, sans cadence de rappel imposée.\n• Étirement : durée de 60 secondes choisie pour l’application.",10,FontStyle.Regular);

        p=Tab(tabs,"Présence"); Label(p,"Juste la place qu’il faut",15,FontStyle.Bold);
        size=Number(s.Size,64,180); AddField(p,"Taille du personnage (pixels)",size);
        monitor=new ComboBox { DropDownStyle=ComboBoxStyle.DropDownList, Width=330 };
        foreach(Screen screen in Screen.AllScreens) monitor.Items.Add(screen.DeviceName+(screen.Primary?" · principal":""));
        // The selected index is what gets stored in Monitor. A stored index beyond the current
        // screens falls back to the last screen.
        monitor.SelectedIndex=Math.Min(s.Monitor,monitor.Items.Count-1); AddField(p,"Écran",monitor);
        // The upper limit here is 900 while Validate allows 3600, so a stored 1800 is shown as 900
        // and saved as 900.
        idle=Number(s.IdleSeconds,30,900); AddField(p,"Suspendre après inactivité (secondes)",idle);
        quiet=Check("Discrétion automatique en plein écran",s.FullscreenQuiet); p.Controls.Add(quiet);
        reduced=Check("Mouvements réduits",s.ReducedMotion); p.Controls.Add(reduced);
        trayOnly=Check("Personnage uniquement dans la zone système",s.TrayOnly); p.Controls.Add(trayOnly);
        startup=Check("Lancer à l’ouverture de ma session Windows",s.AutoStart); p.Controls.Add(startup);
        Label(p,"Par défaut, le tapir en pixel art reste immobile dans la zone système.\nIl s’anime uniquement lorsqu’un rappel demande de cligner, regarder au loin,\ns’étirer ou marcher. Décochez l’option ci-dessus pour afficher aussi le grand\npersonnage au-dessus de la barre des tâches. Windows décide si la petite\nicône est visible ou rangée dans le menu des icônes masquées (^).\n\nClic droit : commandes et essais. Double clic : paramètres.\nL’inactivité clavier/souris n’atteste pas d’une vraie pause : la lecture\nimmobile peut être interprétée comme de l’inactivité.",10,FontStyle.Regular);

        p=Tab(tabs,"Sources et fonctionnement"); Label(p,"Un compagnon discret, local",15,FontStyle.Bold);
        Label(p,"Version 0.2 · Ixtelio\n\nAucun compte, aucune connexion réseau, aucune télémétrie.\nAucune caméra : vos clignements et étirements ne sont pas détectés.\nLes rappels sont des invitations, jamais des pauses imposées.\n\nLes rappels plus longs remplacent les rappels courts arrivant ensemble.\nPas de rattrapage en rafale après veille ou absence.\nLa fenêtre n’active pas le bureau et ne vole pas le focus.\nLes réglages sont conservés dans votre profil Windows.\n\nCes repères sont des conseils généraux, à adapter à votre activité.\nLa règle 20-20-20 est un conseil pratique, pas une garantie médicale.",10,FontStyle.Regular);
        Link(p,"AAO · Écrans et règle 20-20-20","https://www.aao.org/eye-health/tips-prevention/are-computer-glasses-worth-it");
        Link(p,"AAO · Cligner régulièrement","https://www.aao.org/eye-health/tips-prevention/computer-usage");
        Link(p,"INRS · Travail sur écran, prévention","https://www.inrs.fr/risques/travail-ecran/prevention-risques.html");
        Link(p,"INRS · Pauses de cinq minutes toutes les heures","https://www.inrs.fr/actualites/COVID-19-et-entreprises.html");

        // The buttons flow right to left, so Save, added first, sits at the far right.
        FlowLayoutPanel actions=new() { Dock=DockStyle.Fill, FlowDirection=FlowDirection.RightToLeft,
            Padding=new Padding(0,10,0,0) };
        Button save=new() { Text="Enregistrer", AutoSize=true, BackColor=Green, ForeColor=Color.White,
            FlatStyle=FlatStyle.Flat, Padding=new Padding(12,4,12,4) };
        save.Click+=Save;
        Button cancel=new() { Text="Annuler", AutoSize=true, Padding=new Padding(10,4,10,4) };
        cancel.Click+=(_,_)=>{ DialogResult=DialogResult.Cancel; Close(); };
        actions.Controls.Add(save); actions.Controls.Add(cancel);
        // Enter triggers Save and Escape triggers Cancel.
        root.Controls.Add(actions,0,2); AcceptButton=save; CancelButton=cancel;
    }
    /// <summary>
    /// Adds one reminder row at grid row r with a fixed 44 px height.
    /// </summary>
    void Row(TableLayoutPanel p,int r,Control c,Control n,Control duration,Gesture gesture) {
        p.RowStyles.Add(new RowStyle(SizeType.Absolute,44));
        p.Controls.Add(c,0,r); p.Controls.Add(n,1,r); p.Controls.Add(duration,2,r);
        Button b=new() { Text="Essayer", AutoSize=true };
        // The demo uses the duration currently typed in the form, not the saved value. The form is
        // disposed when the dialog closes.
        b.Click+=(_,_)=>{ using Demo d=new(gesture,gesture==Gesture.LookAway?(int)eyeDuration.Value:gesture==Gesture.Stretch?(int)moveDuration.Value:gesture==Gesture.Walk?(int)pauseDuration.Value:7); d.ShowDialog(this); };
        p.Controls.Add(b,3,r);
    }
    static FlowLayoutPanel Tab(Notebook tabs,string name) => tabs.AddPage(name);
    static void Label(FlowLayoutPanel p,string text,int size,FontStyle style) => p.Controls.Add(new Label { Text=text, AutoSize=true, Font=new Font("Segoe UI",size,style), Margin=new Padding(0,4,0,12) });
    static CheckBox Check(string text,bool value) => new() { Text=text, Checked=value, AutoSize=true, Margin=new Padding(0,7,0,7) };
    /// <summary>
    /// The value is clamped before it is assigned because NumericUpDown throws when Value is
    /// outside Minimum and Maximum.
    /// </summary>
    static NumericUpDown Number(int n,int min,int max) => new() { Minimum=min, Maximum=max, Value=Math.Max(min,Math.Min(max,n)), Width=85, Margin=new Padding(3,5,3,5) };
    static void AddField(FlowLayoutPanel p,string text,Control c) { Label(p,text,10,FontStyle.Regular); p.Controls.Add(c); }
    static void Link(FlowLayoutPanel p,string title,string url) { var l=new LinkLabel { Text=title, AutoSize=true, Margin=new Padding(0,5,0,5) }; l.LinkClicked+=(_,_)=>Process.Start(url); p.Controls.Add(l); }
    /// <summary>
    /// Builds a fresh Settings from every control. IdleThresholdMigrated is set so Load never
    /// reapplies the migration to a file saved here.
    /// </summary>
    void Save(object sender,EventArgs args) {
        Value=new Settings { BlinkMinutes=(int)blink.Value, EyeMinutes=(int)eye.Value, MoveMinutes=(int)move.Value,
            BreakMinutes=(int)pause.Value, EyeSeconds=(int)eyeDuration.Value, MoveSeconds=(int)moveDuration.Value,
            BreakSeconds=(int)pauseDuration.Value, Size=(int)size.Value,
            Monitor=monitor.SelectedIndex, IdleSeconds=(int)idle.Value, BlinkEnabled=blinkOn.Checked, EyeEnabled=eyeOn.Checked,
            MoveEnabled=moveOn.Checked, BreakEnabled=pauseOn.Checked, FullscreenQuiet=quiet.Checked, ReducedMotion=reduced.Checked,
            TrayOnly=trayOnly.Checked, AutoStart=startup.Checked, IdleThresholdMigrated=true };
        // The Run key is updated before the file is written. If the key cannot be opened or
        // written, the settings file is not saved and the dialog stays open.
        try {
            using RegistryKey key=Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run",true)
                ?? throw new IOException("Clé de démarrage Windows inaccessible.");
            // The path is quoted so the command still works when the executable path contains
            // spaces.
            if(Value.AutoStart) key.SetValue("IxtelioTapirCompagnon","\""+Application.ExecutablePath+"\"");
            else key.DeleteValue("IxtelioTapirCompagnon",false);
            Value.Save(); DialogResult=DialogResult.OK; Close();
        } catch(Exception e) {
            // Value has already been replaced at this point even though saving failed.
            MessageBox.Show(this,"Impossible d’enregistrer les paramètres : "+e.Message,"Tapir Compagnon",MessageBoxButtons.OK,MessageBoxIcon.Error);
        }
    }
    /// <summary>
    /// A preview window that loops one gesture indefinitely.
    /// </summary>
    sealed class Demo : Form {
        Gesture state; readonly System.Windows.Forms.Timer timer=new(); readonly Stopwatch time=Stopwatch.StartNew(); int duration;
        /// <summary>
        /// The timer redraws about every 42 ms, roughly 24 frames per second.
        /// </summary>
        public Demo(Gesture g,int seconds) { state=g; duration=seconds; Text="Aperçu du geste · fermer pour revenir"; ClientSize=new Size(360,360); BackColor=Color.FromArgb(247,246,240); DoubleBuffered=true; StartPosition=FormStartPosition.CenterParent; timer.Interval=42; timer.Tick+=(_,_)=>Invalidate(); timer.Start(); }
        /// <summary>
        /// The last argument is the remaining fraction of a looping cycle. With a duration of 20
        /// and 25 s elapsed, 1 - 5/20 gives 0.75.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) => Art.Draw(e.Graphics,ClientSize.Width,ClientSize.Height,state,time.Elapsed.TotalSeconds,1-time.Elapsed.TotalSeconds%duration/duration,false);
        /// <summary>
        /// The timer is disposed together with the form so it stops raising ticks.
        /// </summary>
        protected override void Dispose(bool disposing) { if(disposing) timer.Dispose(); base.Dispose(disposing); }
    }
}
