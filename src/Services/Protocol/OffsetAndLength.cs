/*
 * Holds one mutable offset and byte count that name a range within a buffer.
 */
namespace DraraRen.Services.Protocol
{
    public class OffsetAndLength
    {
        public int Offset { get; set; }

        public int Length { get; set; }

        public OffsetAndLength(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }
    }
}
