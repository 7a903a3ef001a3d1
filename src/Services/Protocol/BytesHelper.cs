/*
 * Static helpers read and write fixed positions in protocol byte buffers and pick single bits out
 * of them. Most writers clip or skip when the target range runs past the array, while the
 * multi-byte readers build a Span over the range and so throw when it does not fit. Multi-byte
 * integers go through BitConverter, so their byte order is that of the running machine.
 * GetByteArray and SetByteArray gather and scatter the same list of OffsetAndLength ranges: the
 * first joins the ranges in order, and the second fills them in turn from one source.
 */
using System.Collections;
using DraraRen.Base;

namespace DraraRen.Services.Protocol
{
    /// <summary>
    /// bytes array reader and writer
    /// </summary>
    public static class BytesHelper
    {
        /// <summary>
        /// Writes exactly len bytes, one per character using the low 8 bits of each char. It pads
        /// with zeros past the end of s, stops early at the end of the array and returns the next
        /// free position. Example: len 4 and "ab" at destPos 10 write 'a', 'b', 0, 0 and return 14.
        /// </summary>
        public static int WriteString(byte[] destinationData, int destPos, int len, string? s)
        {
            if (s == null) s = string.Empty;
            for (int i = 0; i < len; i++)
            {
                if (destPos >= destinationData.Length) break;
                destinationData[destPos++] = (i >= s.Length) ? (byte)0 : (byte)s[i];
            }
            return destPos;
        }

        /// <summary>
        /// Copies the smallest of maxCount, src.Length and the room left after destOffset, so a
        /// 16-byte source with maxCount 3 writes 3 bytes; a null source writes nothing.
        /// </summary>
        public static void WriteByteBlock(byte[]? src, byte[] dest, int destOffset, int maxCount)
        {
            if (src == null)
            {
                return;
            }
            int len = maxCount;
            if (len > src.Length) len = src.Length;
            if (dest.Length - destOffset < len) len = dest.Length - destOffset;
            Buffer.BlockCopy(src, 0, dest, destOffset, len);
        }

        public static void WriteByte(byte src, byte[] dest, int destOffset)
        {
            if (destOffset < dest.Length)
            {
                dest[destOffset] = src;
            }
        }

        /// <summary>
        /// Writes nothing when fewer than two bytes remain after destOffset; WriteInt32 and
        /// WriteUInt32 follow the same rule with four bytes.
        /// </summary>
        public static void WriteShort(short src, byte[] dest, int destOffset)
        {
            if (destOffset > dest.Length - 2)
            {
                return;
            }
            Span<byte> bytes = new Span<byte>(new byte[2]);
            BitConverter.TryWriteBytes(bytes, src);
            dest[destOffset] = bytes[0];
            dest[destOffset + 1] = bytes[1];
        }

        public static void WriteInt32(int src, byte[] dest, int destOffset)
        {
            if (destOffset > dest.Length - 4)
            {
                return;
            }
            Span<byte> bytes = new Span<byte>(new byte[4]);
            BitConverter.TryWriteBytes(bytes, src);
            dest[destOffset] = bytes[0];
            dest[destOffset + 1] = bytes[1];
            dest[destOffset + 2] = bytes[2];
            dest[destOffset + 3] = bytes[3];
        }

        public static void WriteUInt32(uint src, byte[] dest, int destOffset)
        {
            if (destOffset > dest.Length - 4)
            {
                return;
            }
            Span<byte> bytes = new Span<byte>(new byte[4]);
            BitConverter.TryWriteBytes(bytes, src);
            dest[destOffset] = bytes[0];
            dest[destOffset + 1] = bytes[1];
            dest[destOffset + 2] = bytes[2];
            dest[destOffset + 3] = bytes[3];
        }

        public static int ReadInt8(byte[] src, int srcOffset)
        {
            // The mask keeps the result in 0 to 255, and an offset past the end gives 0 because
            // ReadByte does.
            return 255 & ReadByte(src, srcOffset);
        }

        public static int ReadInt16(byte[] src, int srcOffset)
        {
            // Unlike ReadByte, a range past the end makes the Span constructor throw; the short is
            // sign-extended, so a value of -1 stays -1 rather than 65535.
            Span<byte> bytes = new Span<byte>(src, srcOffset, 2);
            return BitConverter.ToInt16(bytes);
        }

        public static int ReadInt32(byte[] src, int srcOffset)
        {
            Span<byte> bytes = new Span<byte>(src, srcOffset, 4);
            return BitConverter.ToInt32(bytes);
        }

        public static uint ReadUInt32(byte[] src, int srcOffset)
        {
            Span<byte> bytes = new Span<byte>(src, srcOffset, 4);
            return BitConverter.ToUInt32(bytes);
        }


        public static byte ReadByte(byte[] src, int offset)
        {
            if (offset < src.Length)
            {
                return src[offset];
            }
            return 0;
        }

        /// <summary>
        /// When the range runs past the end of src, only the bytes present are copied and the rest
        /// of the returned array of size length stays zero.
        /// </summary>
        public static byte[] ReadBytes(byte[] src, int offset, int length)
        {
            byte[] data = new byte[length];
            int len = length;
            if (offset + len >= src.Length)
            {
                len = src.Length - offset;
            }
            Buffer.BlockCopy(src, offset, data, 0, len);
            return data;
        }

        /// <summary>
        /// Sets two neighbouring bits, pos and pos + 1, in BitArray numbering.
        /// </summary>
        public static void SetBitToBitArray(BitArray bits, int pos, bool value1, bool value2)
        {
            bits.Set(pos, value1);
            bits.Set(pos + 1, value2);
        }

        public static void SetBitToBitArray(BitArray bits, int pos, bool value)
        {
            int resultPos = pos;
            bits.Set(resultPos, value);
        }

        public static bool GetBitFromBitArray(BitArray bits, int pos)
        {
            return bits.Get(pos);
        }

        /// <summary>
        /// Counts bit positions from the most significant bit of the first byte, while BitArray
        /// numbers from the least significant bit of each byte, hence the index mirrored within its
        /// byte; bit1 is weighted 1 and bit2 is weighted 2.
        /// </summary>
        public static byte GetValueFromBitsToByte(byte[] src, int pos, int length)
        {
            if (length > 2)
            {
                throw new TaException("Not implemented bit value reader larger than two bits.");
            }
            if (length <= 0)
            {
                return 0;
            }
            BitArray bits = new BitArray(src);
            bool bit1 = false;
            bool bit2 = false;
            // Example: pos 10 lies in byte 1 at index 2 from the top, so pos1 = 8 + 7 - 2 = 13,
            // the 0x20 bit of byte 1; with length 2, pos 11 maps to 12, the 0x10 bit.
            int pos1 = (pos / 8 * 8) + 7 - (pos % 8);
            bit1 = bits.Get(pos1);
            if (length > 1)
            {

                int pos2 = ((pos + 1) / 8 * 8) + 7 - ((pos + 1) % 8);
                bit2 = bits.Get(pos2);
            }

            int value = (bit1 ? 0x1 : 0) + (bit2 ? 0x2 : 0);
            return (byte)value;
        }

        public static bool GetBoolFromBits(byte src, int pos)
        {
            BitArray bits = new BitArray(new byte[] { src });
            // pos 0 is the most significant bit: it reads BitArray index 7, the 0x80 bit; a pos
            // outside 0 to 7 makes Get throw.
            int pos1 = (8) - pos - 1;
            bool value = bits.Get(pos1);
            return value;
        }

        public static byte[] GetByteArray(byte[] src, params OffsetAndLength[] offsetAndLength)
        {
            var buff = new List<byte>();
            foreach (var item in offsetAndLength)
            {
                buff.AddRange(ReadBytes(src, item.Offset, item.Length));
            }
            return buff.ToArray();
        }

        public static void SetByteArray(byte[] src, byte[] dest, params OffsetAndLength[] destOffsetAndLength)
        {
            // src is read consecutively: the first range gets the first length bytes, the next
            // continues where it stopped, so src needs at least the sum of all lengths.
            int srcOffset = 0;
            foreach (var item in destOffsetAndLength)
            {
                int destOffset = item.Offset;
                int length = item.Length;
                Buffer.BlockCopy(src, srcOffset, dest, destOffset, length);
                srcOffset += length;
            }
        }
    }
}
