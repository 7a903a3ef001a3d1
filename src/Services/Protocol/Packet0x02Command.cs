/*
 * Builds the Verto command request, type 0x02: the caller's revision and the command's byte, which
 * VertoFrame.CreateRequest frames and signs.
 */
using DraraRen.Base;
using DraraRen.Model;

namespace DraraRen.Services.Protocol;

/// <summary>
/// Command request: [2..5] revision, [6] command byte.
/// </summary>
public static class Packet0x02Command
{
    /// <summary>
    /// These seven commands are the only ones with a byte; any other CommandType, such as AddUser,
    /// makes Create throw.
    /// </summary>
    public static readonly Dictionary<CommandType, byte> CommandBytes = new()
    {
        { CommandType.Toggle, 0x01 },
        { CommandType.Open, 0x02 },
        { CommandType.Close, 0x03 },
        { CommandType.LearnMode, 0x04 },
        { CommandType.StartBootloader, 0x05 },
        { CommandType.Reset, 0x06 },
        { CommandType.ReadToken, 0x07 },
    };

    public static byte[] Create(VertoSessionContext context, uint revision, CommandType commandType)
    {
        if (!CommandBytes.TryGetValue(commandType, out byte command))
        {
            throw new TaException("Invalid Command type: " + commandType);
        }
        // Four revision bytes, then one command byte. For example, revision 5 with Open gives 05
        // 00 00 00 02 in frame bytes 2..6, followed by the 32-byte HMAC.
        byte[] payload = new byte[5];
        BytesHelper.WriteUInt32(revision, payload, 0);
        payload[4] = command;
        return VertoFrame.CreateRequest(context, 0x02, payload);
    }
}
