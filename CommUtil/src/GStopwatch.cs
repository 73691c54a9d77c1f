/*
 * Process-wide singleton Stopwatch that prints numbered timing lines to the console. Callers get
 * it from GetInstance and start it with the inherited Start. They then call Measure at
 * checkpoints, and GStop stops the stopwatch and clears the counters.
 */
using System;
using System.Diagnostics;

namespace CommUtil
{
  public class GStopwatch : Stopwatch
  {
    private static GStopwatch gStopwatch;
    private int stepCount;
    private long lastTime;

    public static GStopwatch GetInstance()
    {
      if (gStopwatch == null)
      {
        gStopwatch = new GStopwatch();
      }

      return gStopwatch;
    }

    private GStopwatch()
    {
    }

    public void GStop()
    {
      gStopwatch.Stop();
      gStopwatch.Reset();
      this.stepCount = 0;
      this.lastTime = 0;
    }

    /// <summary>
    /// Prints the step number, the milliseconds since the last reset point (or since start), the
    /// raw timestamp and msg. isReset moves the reset point here so the next line times only the
    /// following section. Example: elapsed 250 with lastTime 100 prints 150.
    /// </summary>
    public void Measure(bool isReset, String msg)
    {
      if (msg == null)
      {
        msg = "";
      }

      Console.WriteLine(String.Format("{0}. @@@@@ {1} ms,\tTick: {2} @@@@@ --> {3}",
        ++this.stepCount, GStopwatch.gStopwatch.ElapsedMilliseconds - this.lastTime, Stopwatch.GetTimestamp(), msg));

      if (isReset)
      {
        this.lastTime = GStopwatch.gStopwatch.ElapsedMilliseconds;
      }
    }

    public void ShowTick()
    {
      Console.WriteLine(String.Format("{0}. @@@@@ Tick: {1} @@@@@", ++this.stepCount, Stopwatch.GetTimestamp()));
    }
  }
}
