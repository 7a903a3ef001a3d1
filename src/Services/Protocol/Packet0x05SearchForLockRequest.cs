/*
 * Builds the search-for-lock request, a single byte holding 0x05; the session context is never
 * read.
 */
namespace DraraRen.Services.Protocol
{
    public static class Packet0x05SearchForLockRequest
    {
        public const byte InitialByte = 0x05;

        public static byte[] Create(TaSessionContext context)
        {
            byte[] buffer = new byte[1];

            // 0: InitialByte
            buffer[0] = InitialByte;

            return buffer;
        }
    }
}
