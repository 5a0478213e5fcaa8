/*
 * Defines the LIN socket's disposal and the LinMessage value type, which exposes fields of a raw
 * mgdLINMSG record. The timestamp is exposed directly, and the protected identifier, message type
 * and data length through its uMsgInfo part.
 */
namespace Belrilor.Vci4.Bal.Lin
{
    internal partial class LinSocket : global::Belrilor.Vci4.Bal.BalResource, ILinSocket
    {
        private void Destroy() { Cleanup(); }
        /// <summary>
        /// Cleanup runs before base disposal, and the finally still disposes the base if it throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try { Destroy(); }
                finally { base.Dispose(true); }
            }
            else
                base.Dispose(false);
        }

        private unsafe global::ILinSocket* m_pSocket;
        private unsafe global::_LINCAPABILITIES* m_psLinCap;
    }

    public partial struct LinMessage : ILinMessage
    {
        public uint TimeStamp
        {
            get
            {
                return m_LinMsg.dwTime;
            }
            set
            {
                m_LinMsg.dwTime = value;
            }
        }
        public byte ProtId
        {
            get
            {
                return m_LinMsg.uMsgInfo.bPid;
            }
            set
            {
                m_LinMsg.uMsgInfo.bPid = value;
            }
        }
        public LinMessageType MessageType
        {
            set
            {
                // The enum value is stored as a byte in bType.
                m_LinMsg.uMsgInfo.bType = (byte)value;
            }
        }
        public byte DataLength
        {
            get
            {
                return m_LinMsg.uMsgInfo.bDlen;
            }
            set
            {
                // Accepts 0 to 8. A length of 9 or more throws ArgumentOutOfRangeException named
                // "length" and leaves bDlen unchanged.
                if (value <= 8)
                {
                    m_LinMsg.uMsgInfo.bDlen = value;
                }
                else
                {
                    throw new global::System.ArgumentOutOfRangeException("length");
                }
            }
        }
        /// <summary>
        /// Builds the shared ms_EmptyMsg once per type and clears it.
        /// </summary>
        static LinMessage()
        {
            ms_EmptyMsg = new global::Belrilor.Vci4.Bal.Lin.LinMessage();
            ms_EmptyMsg.Clear();
        }
        public override int GetHashCode()
        {
            // The byte identifier widens to int, so hashes lie in 0 to 255 and messages with the
            // same ProtId collide.
            return ProtId;
        }
        public mgdLINMSG ToValue()
        {
            return m_LinMsg;
        }
        public void SetValue(mgdLINMSG rawmsg)
        {
            m_LinMsg = rawmsg;
        }

        private static global::Belrilor.Vci4.Bal.Lin.LinMessage ms_EmptyMsg;
        internal global::Belrilor.Vci4.Bal.Lin.mgdLINMSG m_LinMsg;
    }
}
