/*
 * Checks that CPLLCSDKDeviceListInterlock keeps at most one mode selected among a fixed number of
 * slots. Each slot shows on the owner's properties under the device name, the mode prefix and a
 * slot number counted from 100.
 */
using System.IO;
using CrestronDB.Shared;
using SOLNOTEC.SDK.Device;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class InterlockTests
    {
        [Fact]
        public void OneModeAtATimeShowsOnTheOwnersProperties()
        {
            using var owner = new ObservedExtension(Path.GetTempPath());
            // Three slots give keys Fan.Mode100 to Fan.Mode102; before any setMode, Current is
            // empty.
            var fan = new CPLLCSDKDeviceListInterlock(owner, new SOLNOTECListButtonsDevice { Name = "Fan", coverType = "Fan" }, "Mode", 3);
            Assert.Equal(string.Empty, fan.Current);
            fan.setMode("Low");
            Assert.Equal("Low", fan.Current);
            // A new mode takes the next slot, so Low goes to 100 and High to 101, and selecting
            // one clears the others' Selected.
            Assert.Equal("Low", owner["Fan.Mode100"]);
            Assert.Equal(true, owner["Fan.Mode100.Selected"]);
            fan.setMode("High");
            Assert.Equal("High", fan.Current);
            Assert.Equal("High", owner["Fan.Mode101"]);
            Assert.Equal(true, owner["Fan.Mode101.Selected"]);
            Assert.Equal(false, owner["Fan.Mode100.Selected"]);
            // Choosing a mode already in a slot reuses that slot.
            fan.setMode("Low");
            Assert.Equal(true, owner["Fan.Mode100.Selected"]);
            Assert.Equal(false, owner["Fan.Mode101.Selected"]);
            // Auto and Boost make four modes for three slots; Boost becomes Current, but no slot
            // shows as selected.
            fan.setMode("Auto");
            fan.setMode("Boost");
            Assert.Equal("Boost", fan.Current);
            Assert.Equal(new object[] { false, false, false },
                new[] { owner["Fan.Mode100.Selected"], owner["Fan.Mode101.Selected"], owner["Fan.Mode102.Selected"] });
        }
    }
}
