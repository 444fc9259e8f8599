using System;
namespace BSHidroCAD.Trial
{static class Program{static int Main(){var clock=new TrialClock();bool active=clock.Check(false);Console.WriteLine(clock.Message);return active?0:1;}}}
