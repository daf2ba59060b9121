/*
 * Exercises license keys, debug switches, host-version checks and polling timers through their
 * public members and asserts what can be observed from outside. The debug test turns a switch on
 * and off by writing its flag file into the shared directory. It then waits for change callbacks
 * that arrive asynchronously, and it clears the flag again in a finally block. The version and
 * polling tests change static members, HostVersion.Current and SOLNOTECPolling.ambient, and put
 * them back before they return, because that state is shared across the test run.
 */
using System;
using System.IO;
using System.Threading;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.License;
using SOLNOTEC.Support;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void TheLicenceServerRefusesAKeyAndNothingIsRaised()
        {
            using var key = new LicenseKey(typeof(LicenseTests).Assembly, 7200);
            int raised = 0;
            key.onLicensed = () => raised++;
            key.setID("extension-motion-buffer");
            key.setBundle("solnotec-all-extensions-v1");
            // The three calls cover both flag combinations with a key and one with a null key.
            // None of them may set isLicensed or fire onLicensed, and the counter records any
            // firing.
            key.applyKey(true, true, "ABCD-1234");
            key.applyKey(true, false, "ABCD-1234");
            key.applyKey(false, true, null);
            Assert.False(key.isLicensed);
            Assert.Equal(0, raised);
        }

        [Fact]
        public void DebugSwitchFollowsItsFlagAndLogs()
        {
            string module = "Switch Test";
            using var debug = new SOLNOTECDebugSwitch(typeof(LicenseTests).Assembly, module, false);
            using var testing = new SOLNOTECDebugSwitch(typeof(LicenseTests).Assembly, "Other", true);
            Assert.True(testing.isOn);
            var changes = new System.Collections.Concurrent.ConcurrentQueue<bool>();
            debug.onChanged = changes.Enqueue;
            // Clearing the flag before Start makes the switch begin off even if an earlier run
            // left the flag file set.
            SOLNOTECFile.SetFlag(SOLNOTECFile.getSOLNOTECDirectory, debug.Flag, false);
            debug.Start();
            Assert.False(debug.isOn);
            try
            {
                SOLNOTECFile.SetFlag(SOLNOTECFile.getSOLNOTECDirectory, debug.Flag, true);
                // The change arrives asynchronously, so the test polls the concurrent queue
                // instead of asserting at once.
                Assert.True(SupportTests.WaitFor(() => changes.Count == 1));
                Assert.True(debug.isOn);
            }
            finally
            {
                // Resetting the flag in finally keeps a failed assertion from leaving debug on for
                // later tests, and it produces the second queued change, false.
                SOLNOTECFile.SetFlag(SOLNOTECFile.getSOLNOTECDirectory, debug.Flag, false);
            }

            Assert.True(SupportTests.WaitFor(() => changes.Count == 2));
            Assert.Equal(new[] { true, false }, changes.ToArray());

            // The GUID marker makes both lines unique to this run, so text left in the log file by
            // earlier runs cannot satisfy Contains.
            string echoed = null, marker = Guid.NewGuid().ToString();
            // This is logged before onConsole is set, so it must reach the log file without being
            // echoed.
            debug.Log("quiet " + marker);
            debug.onConsole = m => echoed = m;
            debug.Log("echoed " + marker);
            Assert.Equal("echoed " + marker, echoed);
            string log = File.ReadAllText(Path.Combine(SOLNOTECFile.getSOLNOTECLogger, module + ".log"));
            Assert.Contains("quiet " + marker, log);
            Assert.Contains("echoed " + marker, log);
        }

        [Fact]
        public void HostVersionIsComparedWithMajorAndMinor()
        {
            Version reported = HostVersion.Current;
            try
            {
                // With 4.14.2 set, 4.14 passes on an equal minor and 4.9 passes because minors
                // compare as numbers. 3.20 passes because a higher major wins whatever the minor,
                // while 4.15 and 5.0 fail.
                HostVersion.Current = new Version(4, 14, 2);
                Assert.True(SOLNOTECHomeVersion.atLeast(4, 14));
                Assert.True(SOLNOTECHomeVersion.atLeast(4, 9));
                Assert.True(SOLNOTECHomeVersion.atLeast(3, 20));
                Assert.False(SOLNOTECHomeVersion.atLeast(4, 15));
                Assert.False(SOLNOTECHomeVersion.atLeast(5, 0));
            }
            finally
            {
                HostVersion.Current = reported;
            }
        }

        [Fact]
        public void PollingTimesOutBacksOffToItsMaximumAndStops()
        {
            int ticks = 0;
            var fast = new SOLNOTECPolling { backoffMaximum = 0.25, onTimedout = () => Interlocked.Increment(ref ticks) };
            fast.Start(0.05);
            Assert.True(SupportTests.WaitFor(() => ticks >= 3, 2000));
            for (int i = 0; i < 6; i++)
            {
                fast.Failed();
            }

            // The pause lets a tick already under way finish before the counter is cleared.
            Thread.Sleep(100);
            Interlocked.Exchange(ref ticks, 0);
            Thread.Sleep(2000);
            // A window of 5 to 9 ticks over 2000 ms centres on about eight, one per 250 ms. So
            // after six Failed calls the interval is expected to stay at backoffMaximum rather
            // than keep growing.
            Assert.InRange(ticks, 5, 9);
            fast.Dispose();
            // After Dispose, a short settling pause followed by a 300 ms window with no new ticks
            // shows the timer stopped.
            Thread.Sleep(100);
            int after = ticks;
            Thread.Sleep(300);
            Assert.Equal(after, ticks);

            var owner = new object();
            // The instance is built while ambient holds owner, and ambient is cleared before
            // Start. So release(owner) below can reach it only through whatever link was made at
            // construction.
            SOLNOTECPolling.ambient = owner;
            int owned = 0;
            Exception reported = null;
            var polling = new SOLNOTECPolling { onTimedout = () => { owned++; throw new InvalidOperationException(); }, onException = (s, e) => reported = e };
            SOLNOTECPolling.ambient = null;
            polling.Start(0.05);
            Assert.True(SupportTests.WaitFor(() => reported != null, 2000));
            SOLNOTECPolling.ambient = owner;
            // release must clear ambient while it still holds owner and stop the polling built
            // under it; owned staying flat over 300 ms confirms the stop.
            SOLNOTECPolling.release(owner);
            Assert.Null(SOLNOTECPolling.ambient);
            Thread.Sleep(100);
            int before = owned;
            Thread.Sleep(300);
            Assert.Equal(before, owned);
        }
    }
}
