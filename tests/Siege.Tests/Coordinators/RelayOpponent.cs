using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Tests.Web;

namespace Siege.Tests.Coordinators
{
    /// <summary>
    /// A second player on the battle relay without a client of its own (the engine stand-in's
    /// state is one per process): it logs in on another device, asks the web API for a battle
    /// token and talks to the relay with the client's own NetworkMessageSerializer. Made from a
    /// connection the test accepted, it plays the relay's part instead. Waiting runs engine
    /// frames, so the client under test keeps playing meanwhile.
    /// </summary>
    public sealed class RelayOpponent : IDisposable
    {
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly NetworkMessageSerializer serializer = new NetworkMessageSerializer();
        readonly BlockingCollection<NetworkMessage> received = new BlockingCollection<NetworkMessage>();
        public readonly BattleTokenPayload token;
        public int index = -1;
        public string matchGUID;
        public PlayerProfile profile;

        public RelayOpponent(OnlineGame game, string deviceId)
        {
            LoginPayload login = game.LoginOtherDevice(deviceId);
            token = JsonConvert.DeserializeObject<BattleTokenPayload>(game.Get("api/player/" + login.sessionToken + "/joinbattle/0"));
            client = new TcpClient(token.relayAddress, token.relayPort);
            stream = client.GetStream();
            new Thread(Read) { IsBackground = true }.Start();
            Send(new NetworkMessage { messageType = NetworkMessage.MessageType.Identification, player0Identification = token.battleToken, playerIndex = -1 });
        }

        public RelayOpponent(TcpClient accepted)
        {
            client = accepted;
            stream = client.GetStream();
            new Thread(Read) { IsBackground = true }.Start();
        }

        public void Send(NetworkMessage message)
        {
            MemoryStream buffer = new MemoryStream();
            serializer.SerializeWithLengthPrefix(buffer, message);
            stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
        }

        /// <summary>
        /// Runs frames until the relay sends a message of the type; the ones before it are dropped.
        /// </summary>
        public NetworkMessage WaitFor(NetworkMessage.MessageType type)
        {
            NetworkMessage message = null;
            OnlineGame.RunUntil(() =>
            {
                while (received.TryTake(out message))
                {
                    if (message.messageType == NetworkMessage.MessageType.StartGame && message.playerAddress != null)
                    {
                        index = message.playerIndex;
                        matchGUID = JsonConvert.DeserializeObject<BattleHeader>(message.playerAddress).matchGUID;
                        profile = JsonConvert.DeserializeObject<PlayerProfile>(index == 0 ? message.player0Identification : message.player1Identification);
                    }
                    if (message.messageType == type)
                    {
                        return true;
                    }
                }
                return false;
            });
            return message;
        }

        /// <summary>
        /// Takes the match the relay made and says this player is prepared.
        /// </summary>
        public void Join()
        {
            WaitFor(NetworkMessage.MessageType.StartGame);
            Send(new NetworkMessage { messageType = NetworkMessage.MessageType.StartGame, playerIndex = index });
        }

        /// <summary>
        /// Reports the end of the battle as this player saw it after the given turn.
        /// </summary>
        public void ReportEnd(int turn, WinningPlayer winner)
        {
            Send(new NetworkMessage
            {
                messageType = NetworkMessage.MessageType.EndBattle,
                playerIndex = index,
                lockStepTurnID = turn,
                gameCompletionInfo = new NetworkMessage.CompletionInfo { completedReason = BattleCompletedReason.VictoryCondition, winner = winner, playerDestructionPoints = new int[2], playerUsedRune = new bool[2] }
            });
        }

        void Read()
        {
            try
            {
                while (true)
                {
                    received.Add(serializer.DeserializeWithLengthPrefix(stream));
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
