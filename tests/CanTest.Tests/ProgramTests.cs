/*
 * Exercises hex-file parsing into a binary image, CRC-32 and block padding in the update base, hex
 * text helpers with CRC-16, and a live CAN send-and-receive round trip. The hex tests write
 * temporary files and check the start address, the 0xFF gap filling and the raw bytes of each
 * record. The CAN test needs a real adapter. It probes device types, sends frames and polls the
 * shared receive buffer under CanHelper.lockThis, then sets IsCloseDevice so the receive loop
 * ends.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using CanTest.CanDriver;
using CanTest.MyHelperClass;
using CanTest.UpdateProtocol;
using Xunit;

namespace CanTest.Tests
{
    public class HexFileHelperTests
    {
        private static string WriteHex(params string[] lines)
        {
            // A GUID in "N" format gives each call its own file, so tests cannot collide. The
            // files are left in the temp folder.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".hex");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void An_extended_linear_address_places_the_image_and_gaps_are_0xFF()
        {
            // The type 04 record sets the upper address to 0x0800, so data at 0x3000 starts the
            // image at 0x08003000. The next record at 0x3008 leaves 0x3004 to 0x3007 unwritten,
            // and those bytes come out as 0xFF.
            string path = WriteHex(":020000040800F2", ":0430000001020304C2", ":02300800AABB61", ":00000001FF");
            var helper = new HexFileHelper();

            Assert.True(helper.ConvertHexToBin(path, false));
            Assert.Equal(0x08003000, helper.StartAddress);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFF, 0xFF, 0xFF, 0xFF, 0xAA, 0xBB }, helper.BinData);

            var records = helper.ConvertHexFileToLines(path);
            Assert.Equal(4, records.Count);
            // Each record holds the bytes after the colon: the count, the address high and low
            // bytes, the type, the data and the checksum. records[0][3] is therefore the type byte
            // 04.
            Assert.Equal(new byte[] { 0x04, 0x30, 0x00, 0x00, 1, 2, 3, 4, 0xC2 }, records[1]);
            Assert.Equal(0x04, records[0][3]);
        }

        [Fact]
        public void A_bad_checksum_a_malformed_line_or_a_missing_file_fail()
        {
            var helper = new HexFileHelper();

            // Only the checksum differs from the valid file: C3 instead of C2.
            Assert.False(helper.ConvertHexToBin(WriteHex(":020000040800F2", ":0430000001020304C3", ":00000001FF"), false));
            // The count byte claims four data bytes, but only three are present.
            Assert.False(helper.ConvertHexToBin(WriteHex(":04300000010203C2", ":00000001FF"), false));
            Assert.False(helper.ConvertHexToBin(Path.Combine(Path.GetTempPath(), "missing.hex"), false));
            // A line without the leading colon makes the whole call return null rather than a
            // shorter list.
            Assert.Null(helper.ConvertHexFileToLines(WriteHex("0430000001020304C2")));
        }
    }

    public class CanUpdateBaseTests
    {
        [Fact]
        public void Crc32_runs_across_chunks_and_padding_fills_with_0xFF()
        {
            var update = new CanUpdateBase();
            byte[] check = Encoding.ASCII.GetBytes("123456789");

            // With the usual start and final inversion this is the standard CRC-32.
            Assert.Equal(0xCBF43926u, update.GetCRC32Value(check, 0, 9, 0xFFFFFFFF) ^ 0xFFFFFFFF);
            // A seed of 0 with no final inversion exposes the raw register value.
            uint whole = update.GetCRC32Value(check, 0, 9, 0);
            // Feeding the CRC of the first four bytes in as the seed for the last five reproduces
            // the whole-buffer value, so the CRC can be computed chunk by chunk.
            Assert.Equal(whole, update.GetCRC32Value(check, 4, 5, update.GetCRC32Value(check, 0, 4, 0)));

            // Ten bytes round up to the next multiple of 8, giving 16, and bytes 10 to 15 are
            // filled with 0xFF.
            byte[] padded = update.PadDataToFixedLength(new byte[10], 8);
            Assert.Equal(16, padded.Length);
            Assert.All(padded[10..], b => Assert.Equal(0xFF, b));
            Assert.Empty(update.PadDataToFixedLength(new byte[10], 1));
            // A length already on a block boundary gains no extra block.
            Assert.Equal(64, update.PadDataToFixedLength(new byte[64], 0x40).Length);
        }
    }

    public class StaticMethodsTests
    {
        [Fact]
        public void Hex_text_conversions_and_crc16()
        {
            // Spaces, commas and CR/LF all act as separators.
            Assert.Equal(new byte[] { 0x1A, 0x2B, 0x3C }, StaticMethods.StringToHex("1A 2B,3C\r\n"));
            Assert.Equal(new byte[] { 0x1A, 0x00 }, StaticMethods.StringToHex("1A,2"));
            Assert.Equal("0A FF ", StaticMethods.Hex2String(new byte[] { 0x0A, 0xFF }));
            Assert.Equal("0AFF", StaticMethods.Hex2NoSpaceString(new byte[] { 0x0A, 0xFF }));
            // 0x4B37 is the CRC-16/MODBUS check value for "123456789".
            Assert.Equal(0x4B37, StaticMethods.CRC_check(Encoding.ASCII.GetBytes("123456789"), 9));
        }
    }

    /// <summary>
    /// Tests sharing this collection never run in parallel, so only one of them uses the adapter at
    /// a time.
    /// </summary>
    [Collection("vciapi")]
    public class CanHelperTests
    {
        private static CanMsgFrame WaitForFrame(CanHelper helper)
        {
            // Polls up to 2000 times with a 1 ms sleep, about two seconds, and returns null if no
            // frame arrives.
            for (int i = 0; i < 2000; i++)
            {
                lock (CanHelper.lockThis)
                {
                    if (!helper.CanMsgFrameRxBuffer.IsEmpty)
                    {
                        // Front and PopFront run under the same lock, so no other reader can
                        // remove the frame in between.
                        CanMsgFrame frame = helper.CanMsgFrameRxBuffer.Front();
                        helper.CanMsgFrameRxBuffer.PopFront();
                        return frame;
                    }
                }
                Thread.Sleep(1);
            }
            return null;
        }

        [Fact]
        public void The_probe_opens_the_Belrilor_adapter_and_sent_frames_come_back_through_the_soft_filter()
        {
            var helper = new CanHelper();
            var config = new CanConfig { CanBaud = CanBaudRateType.CAN500K, Filter = CanFilterType.All, Mode = CanWorkMode.Normal };
            // Sending fails before any device has been opened.
            Assert.False(helper.CanSendData(0x123, false, new byte[] { 1 }));
            try
            {
                // The other six families find no driver here, so the probe goes on to BELRILOR.
                Assert.Equal(CanDeviceType.BELRILOR, helper.GetCanDeviceType(config, 0, 0));

                Assert.True(helper.CanSendData(0x123, false, new byte[] { 1, 2, 3 }));
                CanMsgFrame frame = WaitForFrame(helper);
                Assert.NotNull(frame);
                Assert.Equal(0x123u, frame.id);
                Assert.False(frame.IsExtend);
                Assert.Equal(3, frame.dlc);
                Assert.Equal(new byte[] { 1, 2, 3 }, frame.data);

                // With the soft filter set to the extended ID, the standard frame carrying 4 is
                // dropped. The first frame read back is therefore the extended one.
                helper.CanDeviceSetFilter(0x18FF0001, false);
                Assert.True(helper.CanSendData(0x123, false, new byte[] { 4 }));
                Assert.True(helper.CanSendData(0x18FF0001, true, new byte[] { 5, 6 }));
                frame = WaitForFrame(helper);
                Assert.Equal(0x18FF0001u, frame.id);
                Assert.True(frame.IsExtend);
                Assert.Equal(new byte[] { 5, 6 }, frame.data);
            }
            finally
            {
                // CanDeviceClose shows a message box on failure, which needs WPF; ending the
                // receive loop is enough here.
                helper.IsCloseDevice = true;
            }
        }
    }
}
