/*
 * Plays the printer: each write is copied into Written, and the bytes Answer returns for it join
 * one reply queue that reads take from the front. Reads never wait; they return what is queued, up
 * to the length asked, and may return nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalnerixCommunication;

namespace Tests
{
    /// <summary>
    /// Test double for the printer: keeps every write and queues the reply that Answer gives
    /// to it, for the reads that follow.
    /// </summary>
    class ScriptedPrinter : PrinterObject
    {
        public readonly List<byte[]> Written = new List<byte[]>();
        public Func<byte[], byte[]> Answer = data => new byte[0];
        private readonly List<byte> replies = new List<byte>();

        public override void OpenPort() { IsOpen = true; }
        public override void ClosePort() { IsOpen = false; }
        public override void ClearBuffer() { replies.Clear(); }
        public override void WriteData(byte[] byteData) { WriteData(byteData, 0, byteData.Length); }

        public override void WriteData(byte[] byteData, int intOffset, int intLength)
        {
            byte[] data = byteData.Skip(intOffset).Take(intLength).ToArray();
            Written.Add(data);
            // Replies to successive writes pile up in order until they are read or cleared.
            replies.AddRange(Answer(data));
        }

        public override byte[] ReadData() { return ReadData(replies.Count); }

        public override byte[] ReadData(int intLength)
        {
            byte[] data = replies.Take(intLength).ToArray();
            // Removes only as many bytes as were returned, which is fewer than intLength when less
            // is queued.
            replies.RemoveRange(0, data.Length);
            return data;
        }
    }
}
