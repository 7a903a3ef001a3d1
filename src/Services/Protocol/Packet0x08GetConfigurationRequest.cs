/*
 * Builds the get-configuration request, a one-byte packet holding 0x08; the session context is
 * never read.
 */
namespace DraraRen.Services.Protocol
{
    public class Packet0x08GetConfigurationRequest
    {
        public const byte InitialByte = 0x08;

        public static byte[] Create(TaSessionContext context)
        {
            byte[] buffer = new byte[1];

            // 0: InitialByte
            buffer[0] = InitialByte;

            return buffer;
        }
    }
}
