using System.IO;

/// <summary>
/// Writes and reads messages framed by a length prefix, for TcpClientSerializedConnection.
/// </summary>
public interface ISerializer<T>
{
    void SerializeWithLengthPrefix(Stream destination, T message);

    /// <summary>
    /// Reads the prefix at the stream position and advances past it; false when the stream does
    /// not yet hold a whole prefix.
    /// </summary>
    bool TryReadLengthPrefix(Stream source, out int length);

    /// <summary>
    /// Reads the prefix and then the message it announces.
    /// </summary>
    T DeserializeWithLengthPrefix(Stream source);
}
