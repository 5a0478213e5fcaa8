/*
 * Holds a CAN id, extended-frame flag and payload for one frame.
 */
namespace CanTest.UpdateProtocol
{
    public class CanUpdateCMD
    {
        public uint CanId { get; set; }
        public bool IsExtend { get; set; }
        public byte[] Data { get; set; }

    }
}
