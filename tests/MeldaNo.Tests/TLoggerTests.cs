/*
 * Runs the static TLogger against real ListBox controls wrapped in ListBoxAdapter. The tests cover
 * routing to the list box, trace listeners, the external handler and LogEmitted, trimming to a
 * thousand entries, cross-thread delivery and saving. TLogger keeps its adapter and handlers in
 * static state, so each test calls mInitialize first. The first test detaches its handler,
 * subscriber and listener in finally so later tests do not receive them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MeldaNo.Logger;
using MeldaNo.UI;
using Xunit;

namespace MeldaNo.Tests
{
    public class TLoggerTests
    {
        [Fact]
        public void mLog_SendsMessageToEveryPath_PastThrowingSubscribers_AndNoiseToNone()
        {
            var listBox = new ListBox();
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            var handled = new List<string>();
            var emitted = new List<string>();
            // Both the subscriber and the external handler throw after recording. The assertions
            // then show that one failing path stops neither the other paths nor the second
            // message.
            Action<string> onEmitted = message => { emitted.Add(message); throw new InvalidOperationException(); };
            TLogger.mInitialize(new ListBoxAdapter(listBox));
            TLogger.mSetExternalLogHandler(message => { handled.Add(message); throw new InvalidOperationException(); });
            TLogger.LogEmitted += onEmitted;
            Trace.Listeners.Add(listener);
            try
            {
                // Expected to be dropped as noise: no path records it.
                TLogger.mLog("[CandleCache] HIT BTCUSDT");
                TLogger.mLog("order filled");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                TLogger.LogEmitted -= onEmitted;
                TLogger.mSetExternalLogHandler(null);
            }

            var entry = (string)Assert.Single(listBox.Items);
            // The regex expects a date, a time, " | " and then the message. The handler and the
            // event receive only the bare message text.
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} \| order filled$", entry);
            // The trace listener must receive the same line once, followed by a newline.
            Assert.Equal(entry + Environment.NewLine, trace.ToString());
            Assert.Equal(new[] { "order filled" }, handled);
            Assert.Equal(new[] { "order filled" }, emitted);
        }

        [Fact]
        public void mLog_KeepsNewestThousandEntries_AndScrollsToNewest()
        {
            var listBox = new ListBox();
            TLogger.mInitialize(new ListBoxAdapter(listBox));

            // Logs 1001 messages, entry 0 through entry 1000, so exactly one entry must be dropped
            // from the front.
            for (var i = 0; i <= 1000; i++)
                TLogger.mLog("entry " + i);

            Assert.Equal(1000, listBox.Items.Count);
            // After trimming, the oldest remaining entry is entry 1, and TopIndex 999 is the last
            // of 1000 rows.
            Assert.EndsWith("| entry 1", (string)listBox.Items[0]);
            Assert.Equal(999, listBox.TopIndex);
        }

        [Fact]
        public void mLog_FromWorkerThread_ReachesListBoxThroughInvoke()
        {
            var form = new Form();
            var listBox = new ListBox();
            var shown = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                form.Controls.Add(listBox);
                form.Shown += (sender, e) => shown.Set();
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Waits until the form is shown on its own STA thread, so the list box has a handle
            // owned by that thread before the test thread logs.
            Assert.True(shown.Wait(30000));

            // With this set, touching the list box from the test thread without Invoke throws. A
            // passing test therefore shows that mLog marshalled the add.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                TLogger.mInitialize(new ListBoxAdapter(listBox));
                TLogger.mLog("from worker");
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                // Close must run on the UI thread; closing the form ends Application.Run, so Join
                // returns.
                form.Invoke((Action)form.Close);
                ui.Join();
            }

            Assert.EndsWith("| from worker", (string)Assert.Single(listBox.Items));
        }

        [Fact]
        public void mSaveLog_WritesListBoxLines_OrSaysNoSaveMethod()
        {
            var listBox = new ListBox();
            var path = Path.GetTempFileName();
            TLogger.mInitialize(new ListBoxAdapter(listBox));
            TLogger.mLog("first");
            TLogger.mLog("second");

            TLogger.mSaveLog(path);

            Assert.Equal(listBox.Items.Cast<string>(), File.ReadAllLines(path));
            File.Delete(path);

            // IListBoxAdapter does not require Save, so this adapter compiles without one.
            // mSaveLog is expected to throw InvalidOperationException with exactly this message.
            TLogger.mInitialize(new AdapterWithoutSave());
            var error = Assert.Throws<InvalidOperationException>(() => TLogger.mSaveLog(path));
            Assert.Equal("No Save method.", error.Message);
        }

        /// <summary>
        /// Implements every interface member as a no-op with zero counts and has no Save method.
        /// </summary>
        private class AdapterWithoutSave : IListBoxAdapter
        {
            public void Clear() { }
            public void Add(object item) { }
            public void AddRange(IEnumerable items) { }
            public int Count => 0;
            public bool IsDisposed => false;
            public bool InvokeRequired => false;
            public void Invoke(Action action) { }
            public void AddItem(object item) { }
            public int ItemCount => 0;
            public void RemoveAt(int index) { }
            public void SetTopIndex(int index) { }
        }
    }
}
