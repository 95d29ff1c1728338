/*
 * Checks Helper's text output and WpfHelper's timer against exact strings and timings. VarExport,
 * Trace, Debug, Dump and ConsoleWrite are compared character by character, with
 * Environment.NewLine so the expectations hold on any line ending. The trace and console tests
 * send output into a StringWriter and restore the global sink in a finally block.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ASE.Tests
{
    public class HelperTests
    {
        class Point
        {
            public int X { get; set; }
            public string Label { get; set; }
        }

        /// <summary>
        /// Captures everything written to System.Diagnostics.Trace so the trace test can compare it
        /// as one string.
        /// </summary>
        class StringListener : TraceListener
        {
            public readonly StringWriter Text = new StringWriter();
            public override void Write(string message) { Text.Write(message); }
            public override void WriteLine(string message) { Text.WriteLine(message); }
        }

        [Fact]
        public void VarExportWritesNullsAndExpandsHashtables()
        {
            string nl = Environment.NewLine;
            Assert.Equal("1, null, ", Helper.VarExport(1, null));
            Assert.Equal("null", Helper.VarExport(null));
            // A Hashtable is expected to expand to its type name, then one tab-indented key =>
            // value line per entry inside braces, then the usual ", " separator.
            Assert.Equal("System.Collections.Hashtable: {" + nl + "\ta => 1, " + nl + "}" + nl + ", ",
                Helper.VarExport(new Hashtable { { "a", 1 } }));
        }

        [Fact]
        public void StringJoinKeepsNullPlacesAndGivesNullForNoArgs()
        {
            Assert.Equal("a--b", Helper.StringJoin("-", "a", null, "b"));
            Assert.Null(Helper.StringJoin("-"));
            Assert.Null(Helper.StringJoin("-", null));
        }

        [Fact]
        public void TraceDebugAndDumpReachTraceListeners()
        {
            var listener = new StringListener();
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                Helper.Trace("t", 1);
                Helper.Debug("d");
                Helper.Dump(typeof(Point), new Point { X = 3 });
            }
            finally
            {
                // Removing the listener in finally keeps it from collecting output of later tests
                // in the same process.
                System.Diagnostics.Trace.Listeners.Remove(listener);
            }
            string nl = Environment.NewLine;
            // Dump of Point is expected to list X and then Label, and Label was never set, so it
            // prints as null.
            Assert.Equal("[Trace]" + nl + "t, 1, " + nl + "[Debug]" + nl + "d, " + nl + "X => 3, " + nl + "Label => null, " + nl,
                listener.Text.ToString());
        }

        [Fact]
        public void ConsoleWriteWritesVarExport()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Helper.ConsoleWrite("c", null);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("c, null, " + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void TimerActionRunsOnceAfterItsInterval()
        {
            int runs = 0;
            var done = new ManualResetEventSlim();
            var watch = Stopwatch.StartNew();
            WpfHelper.TimerAction(() => { Interlocked.Increment(ref runs); done.Set(); }, 100);

            // The 5 second bound makes a timer that never fires fail instead of hanging, and 90
            // rather than 100 leaves room for clock resolution.
            Assert.True(done.Wait(5000));
            Assert.True(watch.ElapsedMilliseconds >= 90);
            Thread.Sleep(300);
            // With no second run after a further 300 ms, the action is shown to fire once rather
            // than repeat.
            Assert.Equal(1, runs);
        }
    }
}
