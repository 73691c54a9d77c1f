/*
 * Checks that ESLog hands out one shared logger per name and writes messages through NLog,
 * captured here by a MemoryTarget. It also checks that GStopwatch prints numbered step lines to
 * the console. NLog configuration and Console.Out are global, so both are put back once the test
 * is done.
 */
using System;
using System.IO;
using CommUtil;
using NLog;
using NLog.Targets;
using Xunit;

namespace ArduinoVP.Tests.CommUtilTests
{
    // C10: named loggers and the stopwatch
    public class LogTests
    {
        [Fact]
        public void LoggersAreSharedAndLogTheMessage()
        {
            MemoryTarget memory = new MemoryTarget { Layout = "${logger}|${message}" };
            // Only Info and above is kept, and the layout reduces each entry to logger name and
            // message, so lines can be compared exactly.
            LogManager.Setup().LoadConfiguration(b => b.ForLogger().FilterMinLevel(LogLevel.Info).WriteTo(memory));

            ILogger logger = ESLog.GetLogger(ESLog.LOG_SYSTEM);
            Assert.Same(logger, ESLog.GetLogger(ESLog.LOG_SYSTEM));
            // An empty name gives no logger.
            Assert.Null(ESLog.GetLogger(""));
            ESLog.LogInfo(logger, "started");
            ESLog.LogException(logger, "Parse error", new InvalidOperationException("bad"));

            Assert.Equal("SYSTEM|started", memory.Logs[0]);
            // StartsWith is used because text after the message is not checked.
            Assert.StartsWith("SYSTEM|Parse error", memory.Logs[1]);
            LogManager.Configuration = null;
        }

        [Fact]
        public void StopwatchMeasuresSteps()
        {
            StringWriter output = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(output);
            try
            {
                GStopwatch watch = GStopwatch.GetInstance();
                // The stopwatch instance is shared, so it is stopped before this run starts.
                watch.GStop();
                watch.Start();
                watch.Measure(true, "first");
                watch.ShowTick();
                watch.GStop();
            }
            finally
            {
                Console.SetOut(old);
            }
            // Blank lines are dropped, so lines[0] and lines[1] are the Measure line and the Tick
            // line.
            string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.StartsWith("1. @@@@@ ", lines[0]);
            Assert.EndsWith("--> first", lines[0]);
            Assert.StartsWith("2. @@@@@ Tick: ", lines[1]);
        }
    }
}
