/*
 * Builds a fixed dialog that edits a copy of Settings. The constructor fills four groups of
 * numeric boxes, checkboxes and combo boxes from the incoming values. Value then builds a new
 * Settings from the controls. The dialog never changes the object it was given; the caller reads
 * Value after the OK button closes it with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ixtelio.Tapir.Legacy {
    sealed class SettingsWindow : Form {
        NumericUpDown pause;
        NumericUpDown walk;
        NumericUpDown blink;
        NumericUpDown idle;
        ComboBox size = new ComboBox();
        ComboBox monitor = new ComboBox();
        CheckBox blinkEnabled = new CheckBox();
        CheckBox walking = new CheckBox();
        CheckBox reduced = new CheckBox();
        CheckBox fullscreen = new CheckBox();
        CheckBox trayOnly = new CheckBox();
        public SettingsWindow(Settings settings) {
            Text="Réglages — Tapir Compagnon";Font=new Font("Segoe UI",9);StartPosition=FormStartPosition.CenterScreen;FormBorderStyle=FormBorderStyle.FixedDialog;MaximizeBox=false;MinimizeBox=false;ClientSize=new Size(458,452);BackColor=Color.FromArgb(247,245,239);
            var title=Label("Tapir Compagnon","Segoe UI",17,FontStyle.Bold,24,20);title.Size=new Size(390,32);Controls.Add(title);
            var subtitle=Label("Signalisation accessible, discrète et contrôlable.",13F,20,54);subtitle.ForeColor=Color.FromArgb(141,101,69);subtitle.Size=new Size(390,24);Controls.Add(subtitle);
            // Number sets the bounds before the value, and a value outside them throws. The incoming
            // settings must lie in these ranges, the same ones Load accepts.
            pause=Number(settings.PauseMinutes,15,240);walk=Number(settings.WalkSeconds,5,180);blink=Number(settings.BlinkMinutes,1,15);idle=Number(settings.IdleSeconds,30,3600);
            Panel panel=Group("Rythme");
            Row(panel,"Pause toutes les",pause," minutes",76);Row(panel,"Geste toutes les",walk," secondes",112);
            blinkEnabled.Text="Activer le clignement automatique";blinkEnabled.Checked=settings.BlinkEnabled;blinkEnabled.SetBounds(42,148,360,24);panel.Controls.Add(blinkEnabled);
            Row(panel,"Clignement toutes les",blink," minutes",180);
            var note=Label("Les mouvements prévus, la marche et les démonstrations restent disponibles.",8.5F,42,216);note.ForeColor=Color.FromArgb(115,90,70);note.Size=new Size(356,18);panel.Controls.Add(note);
            Controls.Add(panel);
            Panel motion=Group("Mouvement");
            walking.Text="Autoriser les déplacements sur le bureau";walking.Checked=settings.Walking;walking.SetBounds(42,38,360,24);motion.Controls.Add(walking);
            reduced.Text="Réduire le mouvement automatique";reduced.Checked=settings.ReducedMotion;reduced.SetBounds(42,72,360,24);motion.Controls.Add(reduced);
            Row(motion,"Considérer actif pendant",idle," secondes d'utilisation",112);
            Controls.Add(motion);
            Panel quiet=Group("Tranquillité");
            fullscreen.Text="Suspendre pendant jeu/présentation";fullscreen.Checked=settings.FullscreenQuiet;fullscreen.SetBounds(42,38,360,24);quiet.Controls.Add(fullscreen);
            trayOnly.Text="Afficher seulement dans la notification système";trayOnly.Checked=settings.TrayOnly;trayOnly.SetBounds(42,72,360,24);quiet.Controls.Add(trayOnly);
            Controls.Add(quiet);
            Panel display=Group("Affichage");
            // Only the six listed sizes can be chosen. A stored size that is not listed, such as
            // 216, fails to match and falls back to index 2, which is 224.
            display.Controls.Add(Label("Taille",42,34,6));size.DropDownStyle=ComboBoxStyle.DropDownList;size.SetBounds(42,31,110,25);foreach(int v in new[]{144,180,224,288,360,432})size.Items.Add(v);size.SelectedItem=settings.Size;if(size.SelectedIndex<0)size.SelectedIndex=2;display.Controls.Add(size);
            // One entry per current screen, so the list follows the monitors present when the
            // dialog opens. A stored index beyond the last screen is clamped to it.
            display.Controls.Add(Label("Écran",192,34,6));monitor.DropDownStyle=ComboBoxStyle.DropDownList;monitor.SetBounds(242,31,160,25);for(int i=0;i<Screen.AllScreens.Length;i++)monitor.Items.Add("Écran "+(i+1)+(Screen.AllScreens[i].Primary?" (principal)":""));monitor.SelectedIndex=Math.Min(settings.Monitor,monitor.Items.Count-1);display.Controls.Add(monitor);
            Controls.Add(display);
            var position=Label("Position : angle bas droit de l'écran de travail.",34,382,410);position.ForeColor=Color.FromArgb(103,72,45);Controls.Add(position);
            // DialogResult OK closes the modeless window and lets Companion's FormClosed handler
            // accept Value. AcceptButton makes Enter do the same.
            var ok=new Button();ok.Text="Enregistrer";ok.DialogResult=DialogResult.OK;ok.BackColor=Color.FromArgb(225,28,55);ok.ForeColor=Color.White;ok.FlatStyle=FlatStyle.Flat;ok.FlatAppearance.BorderSize=0;ok.SetBounds(336,410,112,30);Controls.Add(ok);AcceptButton=ok;
        }
        /// <summary>
        /// The bounds are set before Value because assigning a Value outside them throws.
        /// </summary>
        NumericUpDown Number(int value,int min,int max){NumericUpDown n=new NumericUpDown();n.Minimum=min;n.Maximum=max;n.Value=value;n.TextAlign=HorizontalAlignment.Right;return n;}
        /// <summary>
        /// Each group is a 410×252 panel with a Caption heading. The caller adds the group's
        /// controls.
        /// </summary>
        Panel Group(string title){Panel p=new Panel();p.BackColor=Color.FromArgb(255,253,248);p.ForeColor=Color.FromArgb(59,45,34);p.SetBounds(24,Top,410,252);Caption c=new Caption();c.Text=title;c.Font=new Font("Segoe UI",13,FontStyle.Bold);c.ForeColor=Color.FromArgb(225,28,55);c.SetBounds(42,12,300,28);p.Controls.Add(c);return p;}
        void Row(Panel p,string before,NumericUpDown n,string after,int y){p.Controls.Add(Label(before,9F,42,y+4));n.SetBounds(214,y,56,28);p.Controls.Add(n);p.Controls.Add(Label(after,9F,278,y+4));}
        Label Label(string text,string face,float size,FontStyle style,int x,int y){Label l=new Label();l.AutoSize=true;l.Text=text;l.Font=new Font(face,size,style);l.Location=new Point(x,y);return l;}
        Label Label(string text,float size,int x,int y){return Label(text,"Segoe UI",size,FontStyle.Regular,x,y);}
        /// <summary>
        /// Caps the label's width at right−24 and its height at 44 px so long text wraps.
        /// </summary>
        Label Label(string text,int x,int y,int right){Label l=Label(text,9F,x,y);l.MaximumSize=new Size(right-24,44);return l;}
        /// <summary>
        /// Numbers are truncated from decimal. If no size is selected, the new object's default is
        /// used. The Monitor value is the selected list index.
        /// </summary>
        public Settings Value {
            get {
                Settings s=new Settings();s.PauseMinutes=(int)pause.Value;s.WalkSeconds=(int)walk.Value;s.BlinkMinutes=(int)blink.Value;s.IdleSeconds=(int)idle.Value;s.Size=size.SelectedItem is int?(int)size.SelectedItem:s.Size;s.Monitor=monitor.SelectedIndex;s.BlinkEnabled=blinkEnabled.Checked;s.Walking=walking.Checked;s.ReducedMotion=reduced.Checked;s.FullscreenQuiet=fullscreen.Checked;s.TrayOnly=trayOnly.Checked;return s;
            }
        }
    }

    sealed partial class Caption : Label {
        /// <summary>
        /// Draws the first six rows of the Blocks table as 6 px red cells from (6, 10). It draws
        /// the remaining rows 78 px further right, then the text at (56, 9). Any exception stops
        /// the painting without being raised.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e){try{e.Graphics.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.None;e.Graphics.PixelOffsetMode=System.Drawing.Drawing2D.PixelOffsetMode.Half;int x=6,y=10,u=6;Color red=Color.FromArgb(225,28,55);for(int i=0;i<u;i++)using(var b=new SolidBrush(red))e.Graphics.FillRectangle(b,x+Blocks[i,0]*u,y+Blocks[i,1]*u,u,u);x+=13*u;for(int i=u;i<Blocks.GetLength(0);i++)using(var b=new SolidBrush(red))e.Graphics.FillRectangle(b,x+Blocks[i,0]*u,y+Blocks[i,1]*u,u,u);using(var b=new SolidBrush(ForeColor))e.Graphics.DrawString(Text,Font,b,new PointF(56,9));}catch{}}
    }
}
