// Stand-in for the controller's driver SDK: a value the host and a driver pass each other.
namespace Crestron.DeviceDrivers.EntityModel
{
    public readonly struct DriverEntityValue
    {
        public DriverEntityValue(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public override string ToString()
        {
            return $"{Value}";
        }
    }
}
