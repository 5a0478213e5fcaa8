/*
 * Plain data holders for the CAN side: a device setup of baud rate, filter and work mode, a
 * software filter entry keyed by identifier and frame format, and a message frame. The frame's
 * constructor starts it as a standard data frame with no time text.
 */
namespace CanTest.CanDriver
{
    public class CanConfig
    {
        public CanBaudRateType CanBaud { get; set; }
        public CanFilterType    Filter { get; set; }
        public CanWorkMode         Mode { get; set; }
    }

    public class CanSoftFilter
    {
        public uint CanId { get; set; }
        public bool IsExtend { get; set; }
        public bool IsEnable { get; set; }
    }

    public class CanMsgFrame
    {
        /// <summary>
        /// Backing field for TimeFlagEnable, which starts true.
        /// </summary>
        bool _timeFlagEnable = true;

        public CanMsgFrame()
        {
            IsRemote = false;
            IsExtend = false;
            time = null;
        }
        public uint id { get; set; }
        /// <summary>
        /// 毫秒级时间戳
        /// </summary>
        public string time { get; set; }
        /// <summary>
        /// 微秒级绝对时间
        /// </summary>
        public long timeStamp { get; set; }
        public bool TimeFlagEnable
        {
            get
            {
                return _timeFlagEnable;
            }

            set
            {
                _timeFlagEnable = value;
            }
        }
        public bool IsRemote { get; set; }
        public bool IsExtend { get; set; }
        /// <summary>
        /// dlc is the count of valid bytes. The waits in CanUpdateBase copy data[0..dlc-1] and test
        /// dlc against the expected prefix length, so data must hold at least dlc bytes.
        /// </summary>
        public byte dlc { get; set; }
        public byte[] data { get; set; }
    }
}
