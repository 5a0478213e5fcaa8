/*
 * Runs the VCI wrapper against its single virtual device. One test opens the bus access layer,
 * sets up channel, scheduler and control sockets, sends an extended frame and reads it back.
 * Another builds a device through reflection from raw description memory, and a third checks the
 * order a channel needs before it can send. The collection definition runs the tests one after
 * another because they all share that one device.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Belrilor.Vci4;
using Belrilor.Vci4.Bal;
using Belrilor.Vci4.Bal.Can;
using Xunit;

namespace CanTest.Tests
{
    /// <summary>
    /// Tests on the one virtual device of the vciapi stand-in run one at a time.
    /// </summary>
    [CollectionDefinition("vciapi", DisableParallelization = true)]
    public class VciApiCollection
    {
    }

    [Collection("vciapi")]
    public class BelrilorVci4Tests
    {
        /// <summary>
        /// Asserts the list holds exactly one device, then disposes the enumerator, list and
        /// manager; the device itself is returned for the caller to dispose.
        /// </summary>
        private static IVciDevice FirstDevice()
        {
            IVciDeviceManager manager = VciServerImpl.Instance().DeviceManager;
            IVciDeviceList list = manager.GetDeviceList();
            IEnumerator devices = list.GetEnumerator();
            Assert.True(devices.MoveNext());
            IVciDevice device = (IVciDevice)devices.Current;
            Assert.False(devices.MoveNext());
            ((IDisposable)devices).Dispose();
            list.Dispose();
            manager.Dispose();
            return device;
        }

        private static ICanMessage NewMessage(uint id, bool extended, params byte[] data)
        {
            ICanMessage message = (ICanMessage)VciServerImpl.Instance().MsgFactory.CreateMsg(typeof(ICanMessage));
            message.Identifier = id;
            message.ExtendedFrameFormat = extended;
            // DataLength is set before the indexer writes the data bytes.
            message.DataLength = (byte)data.Length;
            for (int i = 0; i < data.Length; i++)
            {
                message[i] = data[i];
            }
            return message;
        }

        [Fact]
        public void A_frame_sent_on_an_open_line_is_read_back()
        {
            using IVciDevice device = FirstDevice();
            Assert.Equal("HW000001", device.UniqueHardwareId);
            Assert.Single(device.Equipment);
            using IBalObject bal = device.OpenBusAccessLayer();
            using ICanChannel channel = (ICanChannel)bal.OpenSocket(0, typeof(ICanChannel));
            // The scheduler feature is checked before the scheduler socket is opened on the same
            // line.
            Assert.True(channel.Features.HasFlag(CanFeatures.Scheduler));
            using ICanScheduler scheduler = (ICanScheduler)bal.OpenSocket(0, typeof(ICanScheduler));
            scheduler.Reset();
            scheduler.Resume();
            // Initialize has to come before the reader and writer are requested, as the last test
            // shows.
            channel.Initialize(1024, 128, false);
            using ICanMessageReader reader = channel.GetMessageReader();
            reader.Threshold = 1;
            reader.AssignEvent(new AutoResetEvent(false));
            using ICanMessageWriter writer = channel.GetMessageWriter();
            writer.Threshold = 1;
            // The channel is activated before the line is started through the control socket.
            channel.Activate();
            Assert.True(channel.ChannelStatus.IsActivated);
            using ICanControl control = (ICanControl)bal.OpenSocket(0, typeof(ICanControl));
            // The line accepts both standard and extended frames at 500 kbit/s. A filter is set
            // for each format, and only then is the line started.
            control.InitLine(CanOperatingModes.Standard | CanOperatingModes.Extended, CanBitrate.Cia500KBit);
            control.SetAccFilter(CanFilter.Std, 0, 0);
            control.SetAccFilter(CanFilter.Ext, 0, 0);
            control.StartLine();

            // 0x18DA00F1 is above 0x7FF, so it can only go out as an extended frame.
            Assert.True(writer.SendMessage(NewMessage(0x18DA00F1, true, 0x02, 0x10, 0x03)));

            // The written frame comes back through the same channel's reader, exactly once.
            Assert.Equal(1, reader.ReadMessages(out ICanMessage[] received));
            ICanMessage frame = received[0];
            Assert.Equal(CanMsgFrameType.Data, frame.FrameType);
            Assert.Equal(0x18DA00F1u, frame.Identifier);
            Assert.True(frame.ExtendedFrameFormat);
            Assert.False(frame.RemoteTransmissionRequest);
            Assert.Equal(3, frame.DataLength);
            Assert.Equal(new byte[] { 0x02, 0x10, 0x03 }, new[] { frame[0], frame[1], frame[2] });
            // Nothing else is queued after the echoed frame.
            Assert.False(reader.ReadMessage(out _));
            control.ResetLine();
        }

        [Fact]
        public void A_device_with_no_serial_in_its_reserved_bytes_reports_its_hardware_guid()
        {
            // The device description as the runtime hands it over, all zero but the stand-in's
            // object ID, so the reserved bytes carry no serial.
            Assembly wrapper = typeof(VciServerImpl).Assembly;
            // The constructor takes a pointer to the internal _VCIDEVICEINFO type, so it is found
            // by reflection with that pointer type.
            Type infoPointer = wrapper.GetType("_VCIDEVICEINFO").MakePointerType();
            IntPtr info = Marshal.AllocHGlobal(512);
            try
            {
                // AllocHGlobal memory is not initialised, so all 512 bytes are cleared first.
                Marshal.Copy(new byte[512], 0, info, 512);
                Marshal.WriteInt64(info, 1);
                ConstructorInfo open = wrapper.GetType("Belrilor.Vci4.VciDevice")
                    .GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { infoPointer }, null);
                using IVciDevice device = (IVciDevice)open.Invoke(new object[] { info });

                // In the first test the same property returns the string "HW000001", so
                // UniqueHardwareId carries a serial when one is present and a Guid otherwise.
                Assert.Equal(Guid.Empty, device.UniqueHardwareId);
            }
            finally
            {
                // The device's using ends inside the try, so it is disposed before the memory it
                // was read from is freed.
                Marshal.FreeHGlobal(info);
            }
        }

        [Fact]
        public void Sending_on_a_channel_that_is_not_activated_fails()
        {
            using IVciDevice device = FirstDevice();
            using IBalObject bal = device.OpenBusAccessLayer();
            using ICanChannel channel = (ICanChannel)bal.OpenSocket(0, typeof(ICanChannel));
            // Before Initialize there is no writer to hand out, so the request throws
            // ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => channel.GetMessageWriter());
            channel.Initialize(16, 16, false);
            using ICanMessageWriter writer = channel.GetMessageWriter();

            // With an initialised but never activated channel, SendMessage throws instead of
            // returning false.
            Assert.Throws<InvalidOperationException>(() => writer.SendMessage(NewMessage(0x123, false, 1)));
        }
    }
}
