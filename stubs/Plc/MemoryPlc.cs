// Stand-in for the store PLC, a device whose driver is not served here: it keeps one value per
// address in memory and stores a bool as 1/0. Tests and runs play the device by writing its
// addresses.
using System.Collections.Concurrent;

namespace HighWayIot.Plc
{
    public class MemoryPlc : IPlc
    {
        private readonly ConcurrentDictionary<string, int> values = new ConcurrentDictionary<string, int>();

        public int readInt32ByAddress(string address)
        {
            return values.TryGetValue(address, out int value) ? value : 0;
        }

        public bool writeInt32ByAddress(string address, int value)
        {
            values[address] = value;
            return true;
        }

        public bool writeBoolByAddress(string address, bool value)
        {
            return writeInt32ByAddress(address, value ? 1 : 0);
        }
    }
}
