// Stand-in for the game's server: the battle relay (NetworkMessages over length-prefixed TCP): pairing, start, lockstep turns, results, battle logs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.GameServer
{
    /// <summary>
    /// A client identifies with the battle token the web API gave it. Two waiting tokens make a
    /// match: each player gets StartGame (seed, its index, both profiles, the battle header);
    /// once both answer StartGame (prepared) they get StartGates and, after the gates, StartBattle.
    /// From then on the relay closes a lockstep turn every 400 ms (8 frames of 50 ms) and sends
    /// it to both as NotifyConfirmCommand with a ComboCommand of the actions both players asked
    /// for (RequestConfirmCommand) since the last turn. The first EndBattle report settles the
    /// match; both players get EndBattle with the result, and the log is kept for replays.
    /// </summary>
    public class BattleRelay
    {
        public const int framesPerTurn = 8;
        const int turnMilliseconds = framesPerTurn * 50;
        static readonly TimeSpan gatesTime = TimeSpan.FromSeconds(3);
        /// <summary>
        /// As long as the client keeps trying to reconnect.
        /// </summary>
        static readonly TimeSpan reconnectGrace = TimeSpan.FromSeconds(30);
        static readonly TimeSpan unclaimedTicket = TimeSpan.FromMinutes(2);
        const int matchRangeStep = 200;

        public class Ticket
        {
            public string token;
            public PlayerRecord record;
            public PlayerProfile profile;
            public string challengeId;
            /// <summary>
            /// The clan challenge a friendly battle was taken from.
            /// </summary>
            public string friendlyBattleId;
            public int increaseCount;
            public DateTime created = DateTime.UtcNow;
            public Connection connection;
            public Match match;
            public int index = -1;
            public bool ready;
            public int turnsSent;
        }

        public class Connection
        {
            public TcpClient client;
            public NetworkStream stream;
            public Ticket ticket;
            public readonly object writeLock = new object();
        }

        public class Match
        {
            public string guid;
            public uint seed;
            public BattleHeader header;
            public Ticket[] players = new Ticket[2];
            public bool started;
            public DateTime battleStartTime;
            public bool battling;
            public bool ended;
            public bool abandoned;
            public DateTime nextTurnTime;
            public List<GameAction> pending = new List<GameAction>();
            public List<ComboCommand> turns = new List<ComboCommand>();
            public Dictionary<int, ulong>[] hashes = { new Dictionary<int, ulong>(), new Dictionary<int, ulong>() };
            public DateTime?[] disconnectedSince = new DateTime?[2];
            public NetworkMessage.CompletionInfo result;
            public BattleLog log;
            public Dictionary<string, PlayerBattleRewardPayload> rewards = new Dictionary<string, PlayerBattleRewardPayload>();
        }

        private readonly ServerState state;
        private readonly TcpListener listener;
        private readonly NetworkMessageSerializer serializer = new NetworkMessageSerializer();
        private readonly Dictionary<string, Ticket> tickets = new Dictionary<string, Ticket>();
        private readonly Dictionary<string, Match> matches = new Dictionary<string, Match>();

        public int port { get; private set; }

        public BattleRelay(ServerState state, int port)
        {
            this.state = state;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "relay accept" }.Start();
            new Thread(TickLoop) { IsBackground = true, Name = "relay turns" }.Start();
        }

        #region Web API side (called under state.sync)

        /// <summary>
        /// A new token for a player looking for a battle. A player already in an unfinished
        /// match gets that match's token back.
        /// </summary>
        public Ticket CreateTicket(PlayerRecord record, PlayerProfile profile, string challengeId, string friendlyBattleId)
        {
            Ticket active = ActiveTicket(record.player.id);
            if (active != null)
            {
                return active;
            }
            foreach (Ticket old in tickets.Values.Where(t => t.record == record && t.match == null).ToList())
            {
                DropTicket(old);
            }
            Ticket ticket = new Ticket { token = Guid.NewGuid().ToString("N"), record = record, profile = profile, challengeId = challengeId, friendlyBattleId = friendlyBattleId };
            tickets[ticket.token] = ticket;
            return ticket;
        }

        public Ticket FindTicket(string token)
        {
            Ticket ticket;
            return token != null && tickets.TryGetValue(token, out ticket) ? ticket : null;
        }

        public string ActiveBattleToken(string playerId)
        {
            Ticket ticket = ActiveTicket(playerId);
            return ticket != null ? ticket.token : null;
        }

        Ticket ActiveTicket(string playerId)
        {
            return tickets.Values.FirstOrDefault(t => t.record.player.id == playerId && t.match != null && !t.match.ended);
        }

        /// <summary>
        /// Gives up a search that has not found an opponent yet; false once matched.
        /// </summary>
        public bool Cancel(Ticket ticket)
        {
            if (ticket.match != null)
            {
                return false;
            }
            DropTicket(ticket);
            return true;
        }

        public Match FindMatch(string guid)
        {
            Match match;
            return guid != null && matches.TryGetValue(guid, out match) ? match : null;
        }

        /// <summary>
        /// A match whose result never reached the relay is settled as a draw when a player asks for
        /// its reward.
        /// </summary>
        public void SettleUnfinished(Match match)
        {
            if (!match.ended)
            {
                EndMatch(match, new NetworkMessage.CompletionInfo
                {
                    completedReason = BattleCompletedReason.BadState,
                    winner = WinningPlayer.Draw,
                    playerDestructionPoints = new int[2],
                    playerUsedRune = new bool[2]
                }, match.turns.Count);
            }
        }

        void DropTicket(Ticket ticket)
        {
            tickets.Remove(ticket.token);
            if (ticket.connection != null)
            {
                Close(ticket.connection);
                ticket.connection = null;
            }
        }

        #endregion

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException e)
                {
                    Console.WriteLine("Relay accept failed: {0}", e.Message);
                    continue;
                }
                client.NoDelay = true;
                client.SendTimeout = 5000;
                Connection connection = new Connection { client = client, stream = client.GetStream() };
                new Thread(() => ReadLoop(connection)) { IsBackground = true, Name = "relay client" }.Start();
            }
        }

        void ReadLoop(Connection connection)
        {
            try
            {
                while (true)
                {
                    NetworkMessage message = serializer.DeserializeWithLengthPrefix(connection.stream);
                    if (message == null)
                    {
                        continue;
                    }
                    lock (state.sync)
                    {
                        Handle(connection, message);
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is EndOfStreamException))
                {
                    Console.WriteLine("Relay connection closed: {0}", e is IOException || e is ObjectDisposedException ? e.Message : e.ToString());
                }
            }
            lock (state.sync)
            {
                Disconnected(connection);
            }
            Close(connection);
        }

        void Handle(Connection connection, NetworkMessage message)
        {
            if (message.messageType == NetworkMessage.MessageType.Identification)
            {
                Identify(connection, message);
                return;
            }
            Ticket ticket = connection.ticket;
            if (message.messageType == NetworkMessage.MessageType.KeepAlive)
            {
                Send(connection, new NetworkMessage { messageType = NetworkMessage.MessageType.KeepAlive, playerIndex = ticket != null ? ticket.index : -1 });
                return;
            }
            if (ticket == null || ticket.match == null)
            {
                return;
            }
            Match match = ticket.match;
            int index = ticket.index;

            switch (message.messageType)
            {
                case NetworkMessage.MessageType.StartGame:
                    ticket.ready = true;
                    if (match.battling)
                    {
                        Send(connection, new NetworkMessage { messageType = NetworkMessage.MessageType.StartBattle, playerIndex = index });
                        SendTurns(ticket);
                        Send(connection, new NetworkMessage { messageType = NetworkMessage.MessageType.CatchUpQuickly, playerIndex = index, lockStepTurnID = match.turns.Count });
                    }
                    else if (!match.started && match.players.All(p => p.ready))
                    {
                        match.started = true;
                        match.battleStartTime = DateTime.UtcNow + gatesTime;
                        Broadcast(match, new NetworkMessage { messageType = NetworkMessage.MessageType.StartGates });
                    }
                    break;

                case NetworkMessage.MessageType.RequestConfirmCommand:
                    if (match.battling && message.playerAction != null)
                    {
                        message.playerAction.playerId = index;
                        match.pending.Add(message.playerAction);
                    }
                    break;

                case NetworkMessage.MessageType.HashValueCommand:
                    CheckHash(match, index, message.lockStepTurnID, message.simulationHashValue);
                    break;

                case NetworkMessage.MessageType.Emote:
                    if (message.playerAction != null)
                    {
                        match.log.playerEmoteEvents.Add(new BattleLog.PlayerEmoteEvent { lockstepFrameNumber = match.turns.Count, playerIndex = index, emoteIndex = message.playerAction.actionNumber });
                        message.playerIndex = index;
                        Ticket other = match.players[1 - index];
                        if (other.connection != null)
                        {
                            Send(other.connection, message);
                        }
                    }
                    break;

                case NetworkMessage.MessageType.EndBattle:
                    if (!match.ended)
                    {
                        EndMatch(match, message.gameCompletionInfo, message.lockStepTurnID);
                    }
                    else
                    {
                        Send(connection, new NetworkMessage { messageType = NetworkMessage.MessageType.EndBattle, playerIndex = index, lockStepTurnID = match.turns.Count, gameCompletionInfo = match.result });
                    }
                    break;
            }
        }

        void Identify(Connection connection, NetworkMessage message)
        {
            Ticket ticket = FindTicket(message.player0Identification);
            if (ticket == null || (ticket.match != null && ticket.match.abandoned))
            {
                Send(connection, new NetworkMessage { messageType = NetworkMessage.MessageType.InvalidMatch, playerIndex = message.playerIndex });
                return;
            }
            if (ticket.connection != null && ticket.connection != connection)
            {
                Close(ticket.connection);
            }
            ticket.connection = connection;
            connection.ticket = ticket;

            Match match = ticket.match;
            if (match == null)
            {
                Console.WriteLine("Relay: {0} waits for an opponent", ticket.record.player.DisplayName);
                TryPair(ticket);
                return;
            }

            int index = ticket.index;
            if (match.ended)
            {
                Send(connection, new NetworkMessage { messageType = NetworkMessage.MessageType.EndBattle, playerIndex = index, lockStepTurnID = match.turns.Count, gameCompletionInfo = match.result });
                return;
            }

            if (match.disconnectedSince[index] != null)
            {
                match.disconnectedSince[index] = null;
                if (match.battling)
                {
                    match.log.playerConnectionEvents.Add(new BattleLog.PlayerConnectionEvent { lockstepFrameNumber = match.turns.Count, playerIndex = index, disconnect = false });
                }
                Ticket other = match.players[1 - index];
                if (other.connection != null)
                {
                    Send(other.connection, new NetworkMessage { messageType = NetworkMessage.MessageType.PlayerJoined, playerIndex = index });
                }
            }

            // A client that kept its battle says which turn it needs next; one that starts over
            // prepares again and gets every turn once it is ready.
            bool keptBattle = message.playerIndex >= 0;
            ticket.turnsSent = keptBattle ? Math.Max(0, Math.Min(message.lockStepTurnID, match.turns.Count)) : 0;
            ticket.ready = keptBattle && match.battling;
            SendStartGame(match, ticket);
            if (ticket.ready)
            {
                Send(connection, new NetworkMessage { messageType = NetworkMessage.MessageType.StartBattle, playerIndex = index });
                SendTurns(ticket);
                Send(connection, new NetworkMessage { messageType = NetworkMessage.MessageType.CatchUpQuickly, playerIndex = index, lockStepTurnID = match.turns.Count });
            }
        }

        /// <summary>
        /// Pairs the ticket with the waiting ticket nearest in victory points within the search
        /// range, which widens with each matchmaking increase; challenge tickets pair only within
        /// their challenge, and the two of a friendly battle only with each other, whatever their
        /// points.
        /// </summary>
        void TryPair(Ticket ticket)
        {
            Ticket best = null;
            int bestDistance = int.MaxValue;
            foreach (Ticket other in tickets.Values)
            {
                if (other == ticket || other.match != null || other.connection == null || other.record == ticket.record || other.challengeId != ticket.challengeId || other.friendlyBattleId != ticket.friendlyBattleId)
                {
                    continue;
                }
                int distance = Math.Abs(other.profile.VictoryPoints - ticket.profile.VictoryPoints);
                int range = matchRangeStep * (1 + Math.Max(other.increaseCount, ticket.increaseCount));
                if ((distance <= range || ticket.friendlyBattleId != null) && distance < bestDistance)
                {
                    best = other;
                    bestDistance = distance;
                }
            }
            if (best != null)
            {
                StartMatch(best, ticket);
            }
        }

        void StartMatch(Ticket first, Ticket second)
        {
            Match match = new Match
            {
                guid = Guid.NewGuid().ToString(),
                seed = (uint)state.random.Next() ^ ((uint)state.random.Next(0, 2) << 31)
            };
            match.players[0] = first;
            match.players[1] = second;
            ChallengeRule challenge = first.challengeId != null ? state.rules.challenges.FindChallenge(first.challengeId) : null;
            int boostedCard = challenge == null || challenge.allowCardOfTheDay ? PlayerApi.CardOfTheDay(state, DateTime.UtcNow).CardOfTheDay : 0;
            match.header = new BattleHeader
            {
                matchTime = DateTime.UtcNow,
                matchBracket = challenge != null ? "challenge-" + challenge.Id : "tier" + Math.Max(first.profile.Tier, second.profile.Tier),
                matchGUID = match.guid,
                boostedCard = boostedCard,
                players = new[] { first.profile, second.profile },
                playerDestructionPoints = new int[2],
                playerUsedRune = new bool[2],
                playerVictoryPointDelta = new int[2]
            };
            match.log = new BattleLog
            {
                header = match.header,
                rulesetId = state.rules.battle.RulesetVersion,
                gameSeed = match.seed,
                lockstepFrameActions = new List<BattleLog.LockstepFrameActions>(),
                playerConnectionEvents = new List<BattleLog.PlayerConnectionEvent>(),
                playerEmoteEvents = new List<BattleLog.PlayerEmoteEvent>()
            };
            matches[match.guid] = match;
            for (int i = 0; i < 2; i++)
            {
                match.players[i].match = match;
                match.players[i].index = i;
                match.players[i].ready = false;
                match.players[i].turnsSent = 0;
                SendStartGame(match, match.players[i]);
            }
            Console.WriteLine("Relay: match {0}: {1} vs {2}, seed {3}", match.guid, first.record.player.DisplayName, second.record.player.DisplayName, match.seed);
        }

        void SendStartGame(Match match, Ticket ticket)
        {
            if (ticket.connection == null)
            {
                return;
            }
            BattleHeader header = JsonConvert.DeserializeObject<BattleHeader>(JsonConvert.SerializeObject(match.header));
            header.players = null;
            Send(ticket.connection, new NetworkMessage
            {
                messageType = NetworkMessage.MessageType.StartGame,
                gameSeed = match.seed,
                playerIndex = ticket.index,
                player0Identification = JsonConvert.SerializeObject(match.header.players[0]),
                player1Identification = JsonConvert.SerializeObject(match.header.players[1]),
                playerAddress = JsonConvert.SerializeObject(header, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })
            });
        }

        void TickLoop()
        {
            while (true)
            {
                Thread.Sleep(10);
                lock (state.sync)
                {
                    DateTime now = DateTime.UtcNow;
                    foreach (Match match in matches.Values.Where(m => !m.ended).ToList())
                    {
                        try
                        {
                            Tick(match, now);
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine("Relay: match {0} failed and ends: {1}", match.guid, e);
                            match.ended = true;
                            match.abandoned = true;
                        }
                    }
                    foreach (Ticket ticket in tickets.Values.Where(t => t.match == null && t.connection == null && now - t.created > unclaimedTicket).ToList())
                    {
                        tickets.Remove(ticket.token);
                    }
                }
            }
        }

        void Tick(Match match, DateTime now)
        {
            if (match.started && !match.battling && now >= match.battleStartTime)
            {
                match.battling = true;
                Broadcast(match, new NetworkMessage { messageType = NetworkMessage.MessageType.StartBattle });
                CloseTurn(match);
                match.nextTurnTime = now + TimeSpan.FromMilliseconds(turnMilliseconds);
            }
            while (match.battling && !match.ended && now >= match.nextTurnTime)
            {
                CloseTurn(match);
                match.nextTurnTime += TimeSpan.FromMilliseconds(turnMilliseconds);
            }

            for (int i = 0; i < 2 && !match.ended; i++)
            {
                DateTime? since = match.disconnectedSince[i];
                if (since == null || now - since.Value < reconnectGrace)
                {
                    continue;
                }
                Ticket other = match.players[1 - i];
                if (!match.started)
                {
                    match.abandoned = true;
                    match.ended = true;
                    if (other.connection != null)
                    {
                        Send(other.connection, new NetworkMessage { messageType = NetworkMessage.MessageType.InvalidMatch, playerIndex = other.index });
                    }
                    Console.WriteLine("Relay: match {0} abandoned before it began", match.guid);
                }
                else
                {
                    bool otherHere = match.disconnectedSince[1 - i] == null;
                    EndMatch(match, new NetworkMessage.CompletionInfo
                    {
                        completedReason = otherHere ? BattleCompletedReason.VictoryCondition : BattleCompletedReason.BadState,
                        winner = otherHere ? (i == 0 ? WinningPlayer.Player1 : WinningPlayer.Player0) : WinningPlayer.Draw,
                        playerDestructionPoints = new int[2],
                        playerUsedRune = new bool[2]
                    }, match.turns.Count);
                }
            }
        }

        /// <summary>
        /// Closes the next turn with the actions asked for since the last one, by player and
        /// then in the order asked, and sends it to both players.
        /// </summary>
        void CloseTurn(Match match)
        {
            List<GameAction> actions = match.pending.OrderBy(a => a.playerId).ToList();
            match.pending.Clear();
            int turn = match.turns.Count;
            match.turns.Add(new ComboCommand { gameActions = actions });
            if (actions.Count > 0)
            {
                match.log.lockstepFrameActions.Add(new BattleLog.LockstepFrameActions { lockstepFrameNumber = turn, frameActions = actions });
            }
            foreach (Ticket ticket in match.players)
            {
                SendTurns(ticket);
            }
        }

        void SendTurns(Ticket ticket)
        {
            Match match = ticket.match;
            if (ticket.connection == null || !ticket.ready || !match.battling)
            {
                return;
            }
            for (; ticket.turnsSent < match.turns.Count; ticket.turnsSent++)
            {
                Send(ticket.connection, new NetworkMessage
                {
                    messageType = NetworkMessage.MessageType.NotifyConfirmCommand,
                    playerIndex = ticket.index,
                    lockStepTurnID = ticket.turnsSent,
                    command = match.turns[ticket.turnsSent]
                });
            }
        }

        /// <summary>
        /// Both players report the hash of each turn; when they differ the simulations have
        /// parted and the match ends undecided.
        /// </summary>
        void CheckHash(Match match, int index, int turn, ulong hash)
        {
            if (match.ended)
            {
                return;
            }
            ulong otherHash;
            if (match.hashes[1 - index].TryGetValue(turn, out otherHash))
            {
                match.hashes[1 - index].Remove(turn);
                if (otherHash != hash)
                {
                    Console.WriteLine("Relay: match {0} out of step at turn {1}", match.guid, turn);
                    EndMatch(match, new NetworkMessage.CompletionInfo
                    {
                        completedReason = BattleCompletedReason.BadState,
                        winner = WinningPlayer.Draw,
                        playerDestructionPoints = new int[2],
                        playerUsedRune = new bool[2]
                    }, turn);
                }
            }
            else
            {
                match.hashes[index][turn] = hash;
            }
        }

        void EndMatch(Match match, NetworkMessage.CompletionInfo result, int lastTurn)
        {
            if (result == null)
            {
                result = new NetworkMessage.CompletionInfo { completedReason = BattleCompletedReason.BadState, winner = WinningPlayer.Draw };
            }
            if (result.playerDestructionPoints == null || result.playerDestructionPoints.Length < 2)
            {
                result.playerDestructionPoints = new int[2];
            }
            if (result.playerUsedRune == null || result.playerUsedRune.Length < 2)
            {
                result.playerUsedRune = new bool[2];
            }
            match.ended = true;
            match.battling = false;
            match.result = result;
            match.header.completionReason = result.completedReason;
            match.header.winningPlayer = result.winner;
            match.header.playerDestructionPoints = result.playerDestructionPoints;
            match.header.playerUsedRune = result.playerUsedRune;
            match.log.lastSimulationFrame = (long)(Math.Max(0, lastTurn) + 1) * framesPerTurn;

            BattleApi.Settle(state, match);
            state.battleLogs[match.guid] = match.log;
            Broadcast(match, new NetworkMessage { messageType = NetworkMessage.MessageType.EndBattle, lockStepTurnID = match.turns.Count, gameCompletionInfo = result });
            Console.WriteLine("Relay: match {0} ended: {1} ({2}) after {3} turns", match.guid, result.winner, result.completedReason, match.turns.Count);
        }

        void Disconnected(Connection connection)
        {
            Ticket ticket = connection.ticket;
            if (ticket == null || ticket.connection != connection)
            {
                return;
            }
            ticket.connection = null;
            Match match = ticket.match;
            if (match == null || match.ended)
            {
                return;
            }
            match.disconnectedSince[ticket.index] = DateTime.UtcNow;
            if (match.battling)
            {
                match.log.playerConnectionEvents.Add(new BattleLog.PlayerConnectionEvent { lockstepFrameNumber = match.turns.Count, playerIndex = ticket.index, disconnect = true });
            }
            Ticket other = match.players[1 - ticket.index];
            if (other.connection != null)
            {
                Send(other.connection, new NetworkMessage { messageType = NetworkMessage.MessageType.PlayerDisconnected, playerIndex = ticket.index });
            }
        }

        void Broadcast(Match match, NetworkMessage message)
        {
            foreach (Ticket ticket in match.players)
            {
                if (ticket.connection != null)
                {
                    message.playerIndex = ticket.index;
                    Send(ticket.connection, message);
                }
            }
        }

        void Send(Connection connection, NetworkMessage message)
        {
            try
            {
                MemoryStream buffer = new MemoryStream();
                serializer.SerializeWithLengthPrefix(buffer, message);
                lock (connection.writeLock)
                {
                    connection.stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                Close(connection);
            }
        }

        static void Close(Connection connection)
        {
            try
            {
                connection.client.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
