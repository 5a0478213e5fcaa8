/*
 * Defines two CAN message structs: CanMessage wraps an mgdCANMSG, and CanMessage2 wraps an
 * mgdCANMSG2. Each exposes the time stamp and identifier of its raw record. Either struct can
 * produce the other raw form by copying the identifier, time, info word and eight data bytes field
 * by field. SetValue replaces the whole wrapped record. Each struct prepares one cleared empty
 * instance in its static constructor.
 */
using System;
using System.Runtime.InteropServices;

namespace Belrilor.Vci4.Bal.Can
{
    #region CanMessage
    /// <summary>
    /// Implements a 11 bit or 29 bit CAN message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    public partial struct CanMessage : ICanMessage2
    {
        #region Data members

        /// <summary>
        /// Shared empty message, created and passed through Clear once in the static constructor.
        /// </summary>
        private static CanMessage ms_EmptyMsg;
        /// <summary>
        /// The raw record that every property and conversion below reads or writes.
        /// </summary>
        internal mgdCANMSG m_CanMsg;

        #endregion

        #region Constructors

        static CanMessage()
        {
            ms_EmptyMsg = new CanMessage();
            ms_EmptyMsg.Clear();
        }

        #endregion

        #region Properties
      
        /// <summary>
        /// Gets/sets the time stamp when this CAN message has been received.
        /// </summary>
        public UInt32 TimeStamp
        {
            get
            {
                return m_CanMsg.dwTime;
            }
            set
            {
                m_CanMsg.dwTime = value;
            }
        }

        /// <summary>
        /// Gets/sets the CAN message identifier. 
        /// </summary>
        public UInt32 Identifier
        {
            get
            {
                return m_CanMsg.dwMsgId;
            }
            set
            {
                m_CanMsg.dwMsgId = value;
            }
        }
        #endregion

        #region Member funcs

        public override int GetHashCode()
        {
            // The hash is the identifier alone, so messages with the same identifier but different
            // data or time stamps share a hash; identifier 0x123 gives 291.
            return (int)Identifier;
        }


        public mgdCANMSG ToCANMSG()
        {
            return (m_CanMsg);
        }

        public mgdCANMSG2 ToCANMSG2()
        {
            // Starts from default, so any mgdCANMSG2 field not copied below keeps its default
            // value; only the identifier, time, info and eight data bytes carry over.
            mgdCANMSG2 aCanMsg2 = default(mgdCANMSG2);
            aCanMsg2.dwMsgId = m_CanMsg.dwMsgId;
            aCanMsg2.dwTime = m_CanMsg.dwTime;
            aCanMsg2.uMsgInfo = m_CanMsg.uMsgInfo;

            aCanMsg2.bData1 = m_CanMsg.bData1;
            aCanMsg2.bData2 = m_CanMsg.bData2;
            aCanMsg2.bData3 = m_CanMsg.bData3;
            aCanMsg2.bData4 = m_CanMsg.bData4;
            aCanMsg2.bData5 = m_CanMsg.bData5;
            aCanMsg2.bData6 = m_CanMsg.bData6;
            aCanMsg2.bData7 = m_CanMsg.bData7;
            aCanMsg2.bData8 = m_CanMsg.bData8;

            return aCanMsg2;
        }

        public void SetValue(mgdCANMSG rawmsg)
        {
            // CanMessage is a struct, so this changes only the instance it is called on, not
            // copies held in other variables or array elements.
            this.m_CanMsg = rawmsg;
        }

        #endregion

    }

    #endregion

    #region CanMessage2

    /// <summary>
    /// Implements a 11 bit or 29 bit CAN message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    public partial struct CanMessage2 : ICanMessage2
    {
        #region Data members

        private static CanMessage2 ms_EmptyMsg;
        /// <summary>
        /// The raw record for this struct, read and written by the properties and by ToCANMSG.
        /// </summary>
        internal mgdCANMSG2 m_CanMsg;

        #endregion

        #region Constructors

        static CanMessage2()
        {
            ms_EmptyMsg = new CanMessage2();
            ms_EmptyMsg.Clear();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the time stamp when this message has been received.
        /// </summary>
        public UInt32 TimeStamp
        {
            get
            {
                return m_CanMsg.dwTime;
            }
            set
            {
                m_CanMsg.dwTime = value;
            }
        }

        /// <summary>
        /// Gets/sets the message identifier.
        /// </summary>
        public UInt32 Identifier
        {
            get
            {
                return m_CanMsg.dwMsgId;
            }
            set
            {
                m_CanMsg.dwMsgId = value;
            }
        }
        #endregion

        #region Member funcs
        public override int GetHashCode()
        {
            // Same rule as CanMessage: identifier 0x18FF50E5 hashes to 0x18FF50E5 in both structs,
            // so the two forms of one message hash alike.
            return (int)Identifier;
        }

        public mgdCANMSG ToCANMSG()
        {
            // Reverse of CanMessage.ToCANMSG2: the same eleven fields are copied, and anything
            // else in mgdCANMSG keeps its default value.
            mgdCANMSG aCanMsg = default(mgdCANMSG);
            aCanMsg.dwMsgId = m_CanMsg.dwMsgId;
            aCanMsg.dwTime = m_CanMsg.dwTime;
            aCanMsg.uMsgInfo = m_CanMsg.uMsgInfo;

            aCanMsg.bData1 = m_CanMsg.bData1;
            aCanMsg.bData2 = m_CanMsg.bData2;
            aCanMsg.bData3 = m_CanMsg.bData3;
            aCanMsg.bData4 = m_CanMsg.bData4;
            aCanMsg.bData5 = m_CanMsg.bData5;
            aCanMsg.bData6 = m_CanMsg.bData6;
            aCanMsg.bData7 = m_CanMsg.bData7;
            aCanMsg.bData8 = m_CanMsg.bData8;

            return aCanMsg;
        }

        public mgdCANMSG2 ToCANMSG2()
        {
            return (m_CanMsg);
        }

        public void SetValue(mgdCANMSG2 rawmsg)
        {
            // As with CanMessage, this replaces the whole record of this struct value only.
            this.m_CanMsg = rawmsg;
        }


        #endregion
    } 

    #endregion
}
