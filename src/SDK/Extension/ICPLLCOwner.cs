using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel;
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// What the helpers need of the extension that owns them.
    /// </summary>
    public interface ICPLLCOwner
    {
        DriverEntity Entity { get; }
        CPLLCSDKNativeDevice nd { get; }
        bool isEnabled { get; set; }
        Dictionary<string, CPLLCSDKAttribute> Attributes { get; }
        Dictionary<string, object> Properties { get; }
        Dictionary<string, SOLNOTECEvent> Events { get; }
    }
}
