/*
 * Moves values and events between the interpreter and numbered ports. Each port is a Bus subclass
 * plugged into one of 256 static slots under its byte id, and Slot looks it up, failing with
 * EmptySlot when the slot is empty. Any operation a port does not override throws "PortError". Two
 * shared blocking queues carry events, and Pack builds their ids from port, address and value.
 */
using System;
using System.Collections.Concurrent;
using libEmal.Reporting;

namespace libEmal.Messaging
{
    public enum PortCategory
    {
        Io, SchedulingTimer, ConsoleScreen, ConsoleKeyboard
    }

    /// <summary>
    /// A message that a port queues or fills. Id packs the port, the address and a value (see Pack).
    /// </summary>
    public class Event
    {
        public long Id;
        public bool KeyControl, KeyAlt, KeyShift;
        public ushort KeyPress;
        public int KeyCode;
        public char KeyChar;
        public int X, Y;
        public int ForegroundColor, BackgroundColor;

        public Event() { }

        public Event(long id) { Id = id; }

        public void Bless(long id) { Id = id; }

        /// <summary>
        /// The port in the top byte, the address in the next one and the low 48 bits of value.
        /// </summary>
        public static long Pack(byte port, byte address, long value)
        {
            // The value is masked to 48 bits so a negative or large value cannot spill into the
            // port and address bytes; for example, Pack(4, 0, 666) is 4 shifted left by 56, plus
            // 666.
            return ((long)port << 56) | ((long)address << 48) | (value & 0xFFFFFFFFFFFF);
        }
    }

    /// <summary>
    /// Base of the ports. Each operation fails with "PortError" unless the port overrides it.
    /// </summary>
    public class Bus
    {
        public byte portId;
        public PortCategory portCategory;
        public string portDescription;
        public string portVersion;

        public static readonly BlockingCollection<Event> IoQueue = new BlockingCollection<Event>();
        public static readonly BlockingCollection<Event> TimerQueue = new BlockingCollection<Event>();

        /// <summary>
        /// There are 256 slots so that any byte picks one; Plug replaces whatever port was there.
        /// </summary>
        static readonly Bus[] slots = new Bus[256];
        static readonly Random random = new Random();

        public static class Screen
        {
            /// <summary>
            /// Unlike Slot, this gives null rather than an error when nothing is plugged into slot
            /// 0.
            /// </summary>
            public static Bus Port { get { return slots[0]; } }
        }

        public static void Plug(byte slot, Bus port)
        {
            // The port learns its own slot number when plugged.
            port.portId = slot;
            slots[slot] = port;
        }

        public static Bus Slot(byte slot)
        {
            // The slot number becomes the error detail, as in "EmptySlot: 2".
            if (slots[slot] == null)
                throw new ExecutionProblem(Severity.Fatal, Error.EmptySlot, slot.ToString());
            return slots[slot];
        }

        public long LongRandom()
        {
            var bytes = new byte[8];
            // Random is not thread-safe, so concurrent callers share its lock.
            lock (random)
                random.NextBytes(bytes);
            // Clearing the sign bit keeps the result between 0 and long.MaxValue.
            return BitConverter.ToInt64(bytes, 0) & long.MaxValue;
        }

        public static long ToUnixTimeMilliseconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public virtual void Write(byte address, long value) { throw new Exception("PortError"); }
        public virtual void Write(byte address, string value) { throw new Exception("PortError"); }
        public virtual void Write(byte address, byte[] value) { throw new Exception("PortError"); }
        public virtual void Write(byte address, Event value) { throw new Exception("PortError"); }
        public virtual void Read(byte address, out long value) { throw new Exception("PortError"); }
        public virtual void Read(byte address, out string value) { throw new Exception("PortError"); }
        public virtual void Read(byte address, Event value) { throw new Exception("PortError"); }
        public virtual long Start(byte address) { throw new Exception("PortError"); }
        public virtual void Stop(byte address, long eventId) { throw new Exception("PortError"); }
    }
}
