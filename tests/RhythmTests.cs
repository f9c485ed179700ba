/*
 * Drives Rhythm one simulated second at a time and records when gestures start. Tick takes seconds
 * elapsed, an inactivity flag (true gives Sleep) and a quiet flag (true cancels the playing
 * gesture). The tests fix each reminder's interval and duration and which reminder wins when two
 * are due together. They also fix how gaps, pause, quiet and inactivity affect counters, and that
 * counters freeze while a gesture plays.
 */
using Xunit;

namespace Ixtelio.Tapir.Tests;

public class RhythmTests {
    /// <summary>
    /// Only g's flag is on. Gesture.Idle turns all four off. Other fields keep their Settings
    /// defaults.
    /// </summary>
    static Settings Only(Gesture g) => new() { BlinkEnabled=g==Gesture.Blink, EyeEnabled=g==Gesture.LookAway, MoveEnabled=g==Gesture.Stretch, BreakEnabled=g==Gesture.Walk };
    /// <summary>Ticks one active second at a time and returns the second at which a gesture starts, or 0.</summary>
    static int FirstGesture(Rhythm r,int seconds) {
        // A start counts only on an Idle-to-gesture change, so a gesture still playing is not
        // counted again. Because t starts at 1, the result is the seconds elapsed since the call.
        for(int t=1;t<=seconds;t++) { var before=r.Current; if(r.Tick(1,false,false)!=Gesture.Idle&&before==Gesture.Idle) return t; }
        return 0;
    }

    [Theory]
    [InlineData(Gesture.Blink,5,7)]
    [InlineData(Gesture.LookAway,20,20)]
    [InlineData(Gesture.Stretch,30,60)]
    [InlineData(Gesture.Walk,60,300)]
    public void EachReminderStartsAtItsMinutes(Gesture g,int minutes,int duration) {
        var r=new Rhythm(Only(g));
        // 4000 s covers the longest case, 60 minutes = 3600 s.
        Assert.Equal(minutes*60,FirstGesture(r,4000));
        Assert.Equal(g,r.Current);
        Assert.Equal(duration,r.Duration);
    }

    [Fact]
    public void LongerReminderWinsAndZeroesTheShorterOnes() {
        // Both blink and look-away are due at 60 s. Look-away wins.
        var r=new Rhythm(new Settings { BlinkMinutes=1, EyeMinutes=1, MoveEnabled=false, BreakEnabled=false });
        Assert.Equal(60,FirstGesture(r,60));
        Assert.Equal(Gesture.LookAway,r.Current);
        // 20 s of looking away, then a full minute before the next one: the blink counter was zeroed too.
        Assert.Equal(80,FirstGesture(r,200));
    }

    [Fact]
    public void DisabledReminderNeverStarts() {
        // BlinkMinutes is 1 but BlinkEnabled is false, so a whole hour passes without a start.
        var s=Only(Gesture.Idle); s.BlinkMinutes=1;
        Assert.Equal(0,FirstGesture(new Rhythm(s),3600));
    }

    [Fact]
    public void GapOverTenSecondsResetsCounters() {
        var s=Only(Gesture.Blink); s.BlinkMinutes=1; var r=new Rhythm(s);
        FirstGesture(r,50);
        // After 50 counted seconds, one 11 s tick stays Idle and restarts the count. The next
        // blink then needs a full 60 s, not 10.
        Assert.Equal(Gesture.Idle,r.Tick(11,false,false));
        Assert.Equal(60,FirstGesture(r,60));
    }

    [Fact]
    public void PauseOrQuietCancelsTheGestureAndKeepsCounters() {
        var s=Only(Gesture.Blink); s.BlinkMinutes=1; var r=new Rhythm(s);
        // A manually started Stretch is cancelled by the quiet tick.
        r.Start(Gesture.Stretch);
        Assert.Equal(Gesture.Idle,r.Tick(1,false,true));
        FirstGesture(r,59);
        r.Paused=true;
        Assert.Equal(Gesture.Idle,r.Tick(5,false,false));
        r.Paused=false;
        // The blink comes one second after unpausing, so the counted seconds survived both the
        // cancelling tick and the paused 5 s tick.
        Assert.Equal(1,FirstGesture(r,1));
    }

    [Fact]
    public void InactivityGivesSleepAndResets() {
        var s=Only(Gesture.Blink); s.BlinkMinutes=1; var r=new Rhythm(s);
        FirstGesture(r,59);
        // After 59 active seconds, an inactive tick returns Sleep. The blink then needs a full 60
        // s again.
        Assert.Equal(Gesture.Sleep,r.Tick(1,true,false));
        Assert.Equal(60,FirstGesture(r,60));
    }

    [Fact]
    public void CountersStayFrozenWhileAGesturePlays() {
        var r=new Rhythm(new Settings { BlinkMinutes=1, EyeMinutes=2, MoveEnabled=false, BreakEnabled=false });
        Assert.Equal(60,FirstGesture(r,60));
        // The 7 s blink holds the eye counter, so looking away comes at 127 s, not 120.
        Assert.Equal(67,FirstGesture(r,100));
        Assert.Equal(Gesture.LookAway,r.Current);
    }
}
