namespace DraraRen.Base;

/// <summary>
/// A fixed-size byte buffer filled from the start, in the manner of Java's ByteBuffer.
/// </summary>
public class ByteArray
{
    private readonly byte[] _buffer;
    private int _position;

    private ByteArray(int capacity)
    {
        _buffer = new byte[capacity];
    }

    public static ByteArray allocate(int capacity) => new ByteArray(capacity);

    public int position() => _position;

    public void add(byte[] data) => add(data, 0, data.Length);

    public void add(byte[] data, int offset, int length)
    {
        Array.Copy(data, offset, _buffer, _position, length);
        _position += length;
    }

    /// <summary>
    /// Little-endian, so a frame with its CRC32 appended gives the CRC residue the receiver checks.
    /// </summary>
    public void addUint32(uint value) => add(BitConverter.GetBytes(value));

    /// <summary>
    /// The whole backing array, whatever the position.
    /// </summary>
    public byte[] array() => _buffer;
}
