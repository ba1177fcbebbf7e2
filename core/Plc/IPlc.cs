/*
 * PLC access by address string for 32-bit integers and booleans; each write returns a bool result.
 */
namespace HighWayIot.Plc
{
    /// <summary>
    /// PLC读写
    /// </summary>
    public interface IPlc
    {
        int readInt32ByAddress(string address);

        bool writeInt32ByAddress(string address, int value);

        bool writeBoolByAddress(string address, bool value);
    }
}
