/*
 * Drives two IsoTp links against each other in memory. Each End records its outgoing frames, and
 * Pump polls both ends, hands each side's queued frames to the other, and stops once the receiver
 * holds a whole message or after 100 rounds. The tests cover a segmented transfer with block-size
 * flow control, a padded single-frame reply, and a reception dropped on a sequence error.
 */
using System.Collections.Generic;
using System.Linq;
using IsoTpLibrary;
using Xunit;

namespace CanTest.Tests
{
    public class IsoTpTests
    {
        /// <summary>
        /// One end of a link: its frames go to a queue that the test hands to the other end.
        /// </summary>
        private sealed class End
        {
            public readonly IsoTp Link = new IsoTp();
            public readonly Queue<byte[]> Sent = new Queue<byte[]>();
            public readonly List<uint> Ids = new List<uint>();

            public End(uint sendId)
            {
                Link.isFramePadEnable = true;
                Link.SendPadByte = 0x55;
                Link.InitLink(sendId, new byte[4096], 4096, new byte[4096], 4096);
                // Every frame is accepted, and its id is recorded so the tests can check which end
                // sent it.
                Link.SendCan = (id, isExtend, data) => { Ids.Add(id); Sent.Enqueue(data); return true; };
            }
        }

        private static byte[] Pump(End a, End b)
        {
            byte[] buffer = new byte[4096];
            ushort length = 0;
            for (int i = 0; i < 100; i++)
            {
                a.Link.Poll();
                b.Link.Poll();
                while (a.Sent.Count > 0) { byte[] f = a.Sent.Dequeue(); b.Link.OnCanMessage(f, (byte)f.Length); }
                while (b.Sent.Count > 0) { byte[] f = b.Sent.Dequeue(); a.Link.OnCanMessage(f, (byte)f.Length); }
                // A return of 0 means a whole message was copied out.
                if (b.Link.Receive(buffer, (ushort)buffer.Length, ref length) == 0)
                {
                    return buffer.Take(length).ToArray();
                }
            }
            return null;
        }

        [Fact]
        public void A_block_crosses_in_segments_and_the_reply_in_one_frame()
        {
            var tester = new End(0x666);
            var unit = new End(0x667);
            byte[] block = Enumerable.Range(0, 66).Select(i => (byte)(i * 3)).ToArray();
            block[0] = 0x36;

            // 66 bytes is more than 7, so the message is segmented: 6 bytes go in the first frame,
            // and the remaining 60 are 8×7+4, which takes 9 consecutive frames.
            Assert.Equal(0, tester.Link.Send(block, 66));
            Assert.Equal(block, Pump(tester, unit));
            // First frame, 9 consecutive frames; the unit asked for flow control again after 8.
            Assert.Equal(10, tester.Ids.Count);
            // Both are flow-control frames: one after the first frame and one after the eighth
            // consecutive frame.
            Assert.Equal(2, unit.Ids.Count);
            Assert.All(tester.Ids, id => Assert.Equal(0x666u, id));

            Assert.Equal(0, unit.Link.Send(new byte[] { 0x76, 0x00 }, 2));
            // Peek leaves the frame queued, so Pump still delivers it.
            byte[] frame = unit.Sent.Peek();
            // 0x02 is a single frame of length 2, padded with 0x55 up to 8 bytes.
            Assert.Equal(new byte[] { 0x02, 0x76, 0x00, 0x55, 0x55, 0x55, 0x55, 0x55 }, frame);
            Assert.Equal(new byte[] { 0x76, 0x00 }, Pump(unit, tester));
        }

        [Fact]
        public void A_consecutive_frame_out_of_sequence_drops_the_message()
        {
            var unit = new End(0x667);
            byte[] buffer = new byte[64];
            ushort length = 0;

            // 0x10 0x0A is a first frame for 10 bytes; it carries 6, so 4 remain.
            unit.Link.OnCanMessage(new byte[] { 0x10, 0x0A, 1, 2, 3, 4, 5, 6 }, 8);
            // The reply is a flow control to continue, with block size 8 and STmin 0, padded.
            Assert.Equal(new byte[] { 0x30, 0x08, 0x00, 0x55, 0x55, 0x55, 0x55, 0x55 }, unit.Sent.Dequeue());
            // Sequence number 2 arrives while 1 is expected, so the reception is dropped; the
            // frame numbered 1 that follows finds no reception in progress and is ignored.
            unit.Link.OnCanMessage(new byte[] { 0x22, 7, 8, 9, 10, 0, 0, 0 }, 8);
            unit.Link.OnCanMessage(new byte[] { 0x21, 7, 8, 9, 10, 0, 0, 0 }, 8);

            Assert.NotEqual(0, unit.Link.Receive(buffer, 64, ref length));
        }
    }
}
