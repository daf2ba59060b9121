/*
 * Tests analog stepping and ramping, value conversions, byte-string copying, hex dumps and file
 * helpers, and provides WaitFor to both test classes. Analog callbacks may arrive on timer
 * threads, so each recorded value is added and read under a lock on its list. Timing checks mostly
 * wait with WaitFor rather than a fixed sleep. Parallel test execution is switched off for the
 * whole assembly because the tests share static settings and files in a common directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SOLNOTEC.Support;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLNOTEC.Tests
{
    public class SupportTests
    {
        /// <summary>
        /// Waits until the condition holds or the time is up, and returns the condition.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            // The loop polls every 20 ms, and the final re-check lets a condition that turned true
            // during the last sleep still pass.
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.UtcNow < end)
            {
                Thread.Sleep(20);
            }

            return condition();
        }

        private static (SOLNOTECAnalog, List<ushort>) analog(ushort min, ushort max, ushort value)
        {
            // startTimer 100 and incrementTimer 600 are far enough apart for the tests to tell the
            // first repeat from later ones.
            var a = new SOLNOTECAnalog { Min = min, Max = max, startTimer = 100, incrementTimer = 600, uShortValue = value };
            var seen = new List<ushort>();
            // The handler may run on a timer thread, so the list is guarded by its own lock, which
            // copy also takes.
            a.onAnalog += v => { lock (seen) seen.Add(v); };
            return (a, seen);
        }

        private static ushort[] copy(List<ushort> seen)
        {
            lock (seen) return seen.ToArray();
        }

        [Fact]
        public void HeldRaiseAndLowerStepAtOnceThenAfterStartThenRepeatUntilTheLimit()
        {
            var (up, upSeen) = analog(0, 3, 0);
            var (down, downSeen) = analog(4, 100, 7);
            // Raise and Lower emit their first step synchronously, so the first asserts need no
            // wait: up goes from 0 to 1 and down from 7 to 6.
            up.Raise(true);
            down.Lower(true);
            Assert.Equal(new ushort[] { 1 }, copy(upSeen));
            Assert.Equal(new ushort[] { 6 }, copy(downSeen));
            // The second step comes after startTimer, well before startTimer + incrementTimer.
            Assert.True(WaitFor(() => copy(upSeen).Length == 2 && copy(downSeen).Length == 2, 500));
            Assert.Equal(new ushort[] { 1, 2 }, copy(upSeen));
            Assert.Equal(new ushort[] { 6, 5 }, copy(downSeen));
            // Up stops at Max 3 and down at Min 4. The 800 ms sleep exceeds incrementTimer 600, so
            // any step past a limit would show in the lists.
            Assert.True(WaitFor(() => up.uShortValue == 3 && down.uShortValue == 4));
            Thread.Sleep(800);
            Assert.Equal(new ushort[] { 1, 2, 3 }, copy(upSeen));
            Assert.Equal(new ushort[] { 6, 5, 4 }, copy(downSeen));

            var (held, heldSeen) = analog(0, 1000, 0);
            held.Raise(true);
            Assert.True(WaitFor(() => held.uShortValue >= 3));
            // Releasing the hold must stop stepping at once: the value stays put for 500 ms and
            // the last event equals it.
            held.Raise(false);
            ushort stopped = held.uShortValue;
            Thread.Sleep(500);
            Assert.Equal(stopped, held.uShortValue);
            Assert.Equal(stopped, copy(heldSeen).Last());
        }

        [Fact]
        public void RampReachesTheTargetFromBelowAndAboveWithoutOvershoot()
        {
            var (up, upSeen) = analog(0, 100, 0);
            var (down, downSeen) = analog(0, 100, 20);
            up.Ramp(20);
            down.Ramp(0);
            Assert.True(WaitFor(() => up.uShortValue == 20 && down.uShortValue == 0));
            Thread.Sleep(300);
            ushort[] rising = copy(upSeen), falling = copy(downSeen);
            Assert.Equal(20, rising.Last());
            Assert.Equal(0, falling.Last());
            // More than two events on each side shows the ramp moves in steps rather than jumping.
            // The ordering checks prove each side is monotonic, and the last check proves the
            // rising side never passes 20.
            Assert.True(rising.Length > 2 && falling.Length > 2);
            Assert.Equal(rising.OrderBy(v => v), rising);
            Assert.Equal(falling.OrderByDescending(v => v), falling);
            Assert.True(rising.All(v => v <= 20));

            // Ramping to the current value must not push anything but the target. updateAnalog
            // sets and emits its value synchronously.
            up.Ramp(20);
            Assert.Equal(20, copy(upSeen).Last());
            up.updateAnalog(7);
            Assert.Equal(7, copy(upSeen).Last());
            Assert.Equal(7, up.uShortValue);
        }

        [Fact]
        public void ConversionsGiveWhatTheCommentsSayAtTheirLimits()
        {
            // The expected values equal the percentage times 658, so 50 gives 32900 and 99 gives
            // 65142. 100 gives 65535 and negatives clamp to 0, and FromCrestron maps these points
            // back.
            Assert.Equal(0, SOLNOTECAnalog.ToCrestron(-5));
            Assert.Equal(32900, SOLNOTECAnalog.ToCrestron(50));
            Assert.Equal(65142, SOLNOTECAnalog.ToCrestron(99));
            Assert.Equal(65535, SOLNOTECAnalog.ToCrestron(100));
            Assert.Equal(100, SOLNOTECAnalog.FromCrestron(65535));
            Assert.Equal(50, SOLNOTECAnalog.FromCrestron(32900));
            Assert.Equal(99, SOLNOTECAnalog.FromCrestron(65142));
            Assert.Equal(0, SOLNOTECAnalog.FromCrestron(0));
            // Scale maps linearly without clamping, so 15 on a 0 to 10 input gives 150. An input
            // range of zero width returns the output minimum, 7.
            Assert.Equal(50, SOLNOTECAnalog.Scale(5, 0, 10, 0, 100));
            Assert.Equal(150, SOLNOTECAnalog.Scale(15, 0, 10, 0, 100));
            Assert.Equal(7, SOLNOTECAnalog.Scale(5, 3, 3, 7, 9));
            var a = new SOLNOTECAnalog { Min = 2, Max = 4 };
            // Stepping stays inside Min 2 and Max 4, so stepping from a limit returns that same
            // limit.
            Assert.Equal(4, a.IncrementCrestron(3));
            Assert.Equal(4, a.IncrementCrestron(4));
            Assert.Equal(2, a.DecrementCrestron(3));
            Assert.Equal(2, a.DecrementCrestron(2));
        }

        [Fact]
        public void CopyConvertsBothWaysAndDecodesHexEscapes()
        {
            byte[] bytes = { 0, 65, 255 };
            Assert.Equal("\0A\u00FF", SOLNOTECCopy.BytesToString(bytes));
            Assert.Equal(bytes, SOLNOTECCopy.StringToBytes("\0A\u00FF"));
            Assert.Equal(new byte[] { 0x34 }, SOLNOTECCopy.StringToBytes("\u1234"));
            Assert.Equal(string.Empty, SOLNOTECCopy.BytesToString(null));
            Assert.Empty(SOLNOTECCopy.StringToBytes(null));
            // A \x escape with two hex digits of either case is decoded; a short escape, or one
            // with a non-hex digit, is left as written.
            Assert.Equal("A\u00FFz", SOLNOTECCopy.ToBinaryString(@"\x41\xffz"));
            Assert.Equal(@"\x4", SOLNOTECCopy.ToBinaryString(@"\x4"));
            Assert.Equal(@"a\xG1", SOLNOTECCopy.ToBinaryString(@"a\xG1"));
        }

        [Fact]
        public void HexPutsTwentyBytesOnALine()
        {
            // An empty buffer yields just the prefix, and the string overload dumps each char
            // code.
            Assert.Equal("rx", SOLNOTECDump.Hex("rx", new byte[0]));
            Assert.Equal("rx0A FF", SOLNOTECDump.Hex("rx", "\n\u00FF"));
            byte[] data = Enumerable.Range(0, 41).Select(i => (byte)i).ToArray();
            // The 41 bytes split into lines of 20, 20 and 1. The first line follows the prefix,
            // continuation lines start with a tab, and no trailing newline adds an empty fourth
            // entry.
            string[] lines = SOLNOTECDump.Hex(":", data).Split('\n');
            Assert.Equal(3, lines.Length);
            Assert.Equal(":" + string.Join(" ", data.Take(20).Select(b => b.ToString("X2"))), lines[0]);
            Assert.Equal("\t14 15 16 17 18 19 1A 1B 1C 1D 1E 1F 20 21 22 23 24 25 26 27", lines[1]);
            Assert.Equal("\t28", lines[2]);
        }

        [Fact]
        public void FileWritesAtomicallyKeepsFlagsAndListsWithoutTempFiles()
        {
            // A fresh GUID-named directory keeps runs apart, and finally removes it recursively.
            string d = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                SOLNOTECFile.WriteAtomic(d, "b", "one");
                Assert.True(Directory.Exists(SOLNOTECFile.getSOLNOTECDirectory));
                SOLNOTECFile.WriteAtomic(d, "b", "two");
                Assert.Equal("two", File.ReadAllText(Path.Combine(d, "b")));
                SOLNOTECFile.SetFlag(d, "Flag", true);
                string created = File.ReadAllText(Path.Combine(d, "Flag"));
                // Setting a flag that is already set must leave its file text unchanged, even
                // after more than a second.
                Thread.Sleep(1100);
                SOLNOTECFile.SetFlag(d, "Flag", true);
                Assert.Equal(created, File.ReadAllText(Path.Combine(d, "Flag")));
                // A leftover file with tempExtension must not appear in List. The expected order,
                // Flag before b, is the order an ordinal comparison gives.
                File.WriteAllText(Path.Combine(d, "c" + SOLNOTECFile.tempExtension), "left over");
                Assert.Equal(new[] { "Flag", "b" }, SOLNOTECFile.List(d));
                SOLNOTECFile.SetFlag(d, "Flag", false);
                Assert.False(SOLNOTECFile.Exists(d, "Flag"));
                // A second Delete of the same name must not throw, and List of a missing directory
                // returns empty.
                SOLNOTECFile.Delete(d, "b");
                SOLNOTECFile.Delete(d, "b");
                Assert.Empty(SOLNOTECFile.List(d));
                Assert.Empty(SOLNOTECFile.List(Path.Combine(d, "none")));
            }
            finally
            {
                Directory.Delete(d, true);
            }
        }
    }
}
