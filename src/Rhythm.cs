/*
 * Schedules the four reminders from a stream of elapsed-time ticks. Tick advances four counters
 * and starts the longest reminder whose interval is due. Starting a reminder clears its own
 * counter and those of all shorter reminders. While a reminder runs, the counters stay frozen
 * until Remaining reaches zero. Long gaps, pauses and inactivity reset or cancel instead of
 * catching up.
 */
namespace Ixtelio.Tapir;

public sealed class Rhythm {
    public Settings Options;
    public Gesture Current;
    public double Remaining;
    public double Duration;
    public bool Paused=false;
    /// <summary>
    /// Seconds since each reminder last fired: index 0 is blink, 1 is eye, 2 is move and 3 is
    /// break.
    /// </summary>
    readonly double[] elapsed=new double[4];
    public Rhythm(Settings s) { Options=s; }
    public void Reset() { System.Array.Clear(elapsed,0,4); Cancel(); }
    public void Cancel() { Current=Gesture.Idle; Remaining=Duration=0; }
    /// <summary>
    /// Blink always lasts 7 seconds. The other durations come from Options.
    /// </summary>
    public void Start(Gesture g) { Current=g; Duration=g switch { Gesture.Walk=>Options.BreakSeconds,
        Gesture.Stretch=>Options.MoveSeconds, Gesture.LookAway=>Options.EyeSeconds, Gesture.Blink=>7, _=>0 }; Remaining=Duration;
        // A longer reminder absorbs the shorter ones due at the same time. For example, Stretch
        // clears the move, eye and blink counters but leaves the break counter running.
        if(g==Gesture.Walk) System.Array.Clear(elapsed,0,4); else if(g==Gesture.Stretch) { elapsed[0]=elapsed[1]=elapsed[2]=0; }
        else if(g==Gesture.LookAway) { elapsed[0]=elapsed[1]=0; }
        else if(g==Gesture.Blink) elapsed[0]=0; }
    public Gesture Tick(double seconds,bool inactive,bool quiet) {
        if(seconds<=0) return Current;
        // A gap of more than 10 seconds between ticks, such as after sleep, resets every counter
        // so no reminders fire in a burst.
        if(seconds>10) { Reset(); return Current; }
        // While paused or quiet, any running reminder is dropped and the counters do not advance.
        if(Paused||quiet) { Cancel(); return Current; }
        // Sleep is only returned; Current stays Idle after the Reset.
        if(inactive) { Reset(); return Gesture.Sleep; }
        if(Current!=Gesture.Idle) { Remaining=System.Math.Max(0,Remaining-seconds); if(Remaining==0) Cancel(); return Current; }
        for(int i=0;i<4;i++) elapsed[i]+=seconds;
        // Checks run from longest to shortest, so only one reminder starts per tick. With the
        // defaults at 3600 s, Walk wins and clears all four counters.
        if(Options.BreakEnabled&&elapsed[3]>=Options.BreakMinutes*60) Start(Gesture.Walk);
        else if(Options.MoveEnabled&&elapsed[2]>=Options.MoveMinutes*60) Start(Gesture.Stretch);
        else if(Options.EyeEnabled&&elapsed[1]>=Options.EyeMinutes*60) Start(Gesture.LookAway);
        else if(Options.BlinkEnabled&&elapsed[0]>=Options.BlinkMinutes*60) Start(Gesture.Blink);
        return Current;
    }
}
