/*
 * Immutable record of one Plug and Play device: its ID, display name and hardware IDs, with
 * ToString giving "Name (DeviceId)".
 */
using System.Collections.Generic;
using SetupCore.Interfaces.Hardware;

namespace SetupCore.Hardware
{
    public class Device : IDevice
    {
        public Device(string deviceId, string name, IEnumerable<string> hardwareIds)
        {
            DeviceId = deviceId;
            Name = name;
            HardwareIds = hardwareIds;
        }

        public string DeviceId { get; }

        public string Name { get; }

        public IEnumerable<string> HardwareIds { get; }

        public override string ToString() => $"{Name} ({DeviceId})";
    }
}
