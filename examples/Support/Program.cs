/*
 * Exercises the support helpers in sequence: analog conversion and ramping, binary strings and hex
 * dumps, file writes and flags in a temporary directory, and then a two-button interlocked list on
 * an extension whose data directory is that same directory.
 */
using System;
using System.IO;
using System.Threading;
using Crestron.DeviceDrivers.SDK;
using CrestronDB.Shared;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Logic.MotionBuffer;
using SOLNOTEC.Support;

namespace SOLNOTEC.Examples.Support
{
    /// <summary>
    /// Calls the support classes as a driver would and prints what they return.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine($"50% is {SOLNOTECAnalog.ToCrestron(50)}, 32900 is {SOLNOTECAnalog.FromCrestron(32900)}%");
            var level = new SOLNOTECAnalog { Max = 10 };
            level.onAnalog += v => Console.WriteLine($"level {v}");
            level.Ramp(5);
            // Main blocks here for 2.5 seconds, so level reports raised during that time can print
            // before the program moves on.
            Thread.Sleep(2500);

            // The verbatim literal hands the backslash sequences to ToBinaryString as plain
            // characters.
            string reply = SOLNOTECCopy.ToBinaryString(@"PWR\x01\x0D");
            Console.WriteLine(SOLNOTECDump.Hex("reply ", reply));

            string dir = Path.Combine(Path.GetTempPath(), "solnotec-example");
            SOLNOTECFile.WriteAtomic(dir, "state.txt", "on");
            SOLNOTECFile.SetFlag(dir, "debug", true);
            Console.WriteLine("files: " + string.Join(", ", SOLNOTECFile.List(dir)));

            // An interlocked button list on the UI of an extension that owns it.
            using var owner = new Extension(new DriverControllerCreationArgs { DriverDataDirectoryPath = dir }, new DriverImplementationResources());
            owner.PropertyChangeTracker.PropertyChanged += (key, value) => Console.WriteLine($"property {key} = {value}");
            var fan = new CPLLCSDKDeviceListInterlock(owner, new SOLNOTECListButtonsDevice { Name = "Fan", coverType = "Fan" }, "Mode", 2);
            fan.setMode("Low");
            fan.setMode("High");
            Console.WriteLine($"current mode: {fan.Current}");
        }
    }
}
