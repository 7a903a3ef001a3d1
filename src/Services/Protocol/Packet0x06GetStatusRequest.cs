/*
 * Builds the 460-byte status request. It holds the type byte at offset 0 and the chip number at
 * 4–15, and no other byte is set here.
 */
namespace DraraRen.Services.Protocol
{
    public class Packet0x06GetStatusRequest
    {
        public const byte InitialByte = 0x06;

        public static byte[] Create(TaSessionContext context)
        {
            byte[] buffer = new byte[460];

            // 0: InitialByte
            buffer[0] = InitialByte;

            // 4: ChipNumber[12]
            BytesHelper.WriteByteBlock(context.ChipNumber, buffer, 4, 12);

            return buffer;
        }
    }
}
