/*
 * Decides which gesture the sprite plays. Tick counts down a random delay before the next gesture
 * and a separate blink timer. It forces Sleep while the user is inactive and times the running
 * gesture out back to Idle.
 */
using System;
using Microsoft.Win32;
namespace Ixtelio.Tapir.Legacy{
sealed class Rhythm{
 public Settings Options; public bool Paused; public double Remaining,Duration; public Gesture Current=Gesture.Idle; double blinkDue,nextGesture=60; readonly Random random=new Random();
 public Rhythm(Settings s){Options=s;Reset();}
 public void Reset(){Current=Gesture.Idle;Remaining=Duration=0;nextGesture=45+random.NextDouble()*45;blinkDue=Options.BlinkEnabled?60+random.NextDouble()*60:-1;}
 public Gesture Tick(double elapsed,bool inactive,bool quiet){
  if(Options.BlinkEnabled){blinkDue-=elapsed;if(blinkDue<=0&&Current!=Gesture.Sleep){Start(Gesture.Blink);blinkDue=Options.BlinkMinutes*60-2+random.NextDouble()*4;}}
  // Inactivity overrides everything, including a blink just started, and returns Sleep with an
  // infinite Remaining. Sleep persists while quiet and ends through Reset on the first tick that
  // is neither inactive nor quiet. The gesture delay counts down only while Idle. If it expires
  // during pause or quiet, it fires on the first tick after.
  if(inactive){Start(Gesture.Sleep);nextGesture=30;return Gesture.Sleep;}
  if(Current==Gesture.Sleep&&!quiet)Reset();
  if(Current!=Gesture.Idle){Remaining-=elapsed;if(Remaining<=0)Current=Gesture.Idle;return Current;}
  nextGesture-=elapsed;
  if(!Paused&&!quiet&&nextGesture<=0){
   if(Options.Walking&&random.NextDouble()<0.28)Start(Gesture.Walk);
   else Start(random.Next(2)==0?Gesture.LookAway:Gesture.Stretch);
   nextGesture=Options.PauseMinutes*60-1+random.NextDouble()*2;
  }
  return Current;
 }
 public void Start(Gesture g){Current=g;if(g==Gesture.Blink){Remaining=Duration=1.8;return;}if(g==Gesture.Sleep){Duration=Remaining=double.PositiveInfinity;return;}Remaining=Duration=g==Gesture.Walk?Options.WalkSeconds:6;}
 public void Cancel(){if(Current!=Gesture.Sleep){Current=Gesture.Idle;Remaining=0;}}
}
}
