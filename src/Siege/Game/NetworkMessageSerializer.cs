using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Frames each relay message as a 4-byte little-endian length followed by that many bytes of
    /// UTF-8 JSON. NetworkMessage.command is declared as the concrete ComboCommand, so no type
    /// names travel with the JSON.
    /// </summary>
    public class NetworkMessageSerializer : ISerializer<NetworkMessage>
    {
        private const int prefixLength = 4;

        /// <summary>
        /// Larger than any message the relay sends, and below the connection's buffer size, so a
        /// message that claims more is treated as a broken stream.
        /// </summary>
        public const int maximumMessageLength = 60 * 1024;

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None
        };

        public void SerializeWithLengthPrefix(Stream destination, NetworkMessage message)
        {
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, settings));
            if (body.Length > maximumMessageLength)
            {
                throw new InvalidDataException(string.Format("Relay message of {0} bytes is too long.", body.Length));
            }

            byte[] prefix = BitConverter.GetBytes(body.Length);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(prefix);
            }
            destination.Write(prefix, 0, prefixLength);
            destination.Write(body, 0, body.Length);
        }

        /// <summary>
        /// A stream that cannot seek, such as a socket's, is read until the prefix is whole.
        /// </summary>
        public bool TryReadLengthPrefix(Stream source, out int length)
        {
            length = 0;
            if (source.CanSeek && source.Length - source.Position < prefixLength)
            {
                return false;
            }

            byte[] prefix = new byte[prefixLength];
            ReadExactly(source, prefix, prefixLength);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(prefix);
            }
            length = BitConverter.ToInt32(prefix, 0);

            if (length < 0 || length > maximumMessageLength)
            {
                throw new InvalidDataException(string.Format("Relay message length {0} is out of range.", length));
            }
            return true;
        }

        public NetworkMessage DeserializeWithLengthPrefix(Stream source)
        {
            int length;
            if (!TryReadLengthPrefix(source, out length))
            {
                throw new EndOfStreamException("Relay message prefix is incomplete.");
            }

            byte[] body = new byte[length];
            ReadExactly(source, body, length);
            NetworkMessage message = JsonConvert.DeserializeObject<NetworkMessage>(Encoding.UTF8.GetString(body), settings);
            if (message == null)
            {
                throw new InvalidDataException("Empty relay message.");
            }
            return message;
        }

        private static void ReadExactly(Stream source, byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int read = source.Read(buffer, offset, count - offset);
                if (read <= 0)
                {
                    throw new EndOfStreamException("Relay message is incomplete.");
                }
                offset += read;
            }
        }
    }
}
