/*
 * Drives the game's online flows against the in-process server by playing both sides. The game
 * side is the real scene or controller, advanced by Player.RunUntil or RunFrames under time
 * limits. The rival side calls PhotonServer directly to add players, create and join rooms, raise
 * events and send RPCs. Assertions read room properties, the active scene,
 * ConnectionSettings.GameMode and the messages the server recorded for the rival. All of this is
 * static state shared between tests, so each test starts from the constructor's reset.
 */
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests {
    // Online duel and challenge through the game's own classes on the in-process Photon stand-in.
    public class PhotonTests {
        /// <summary>
        /// The same scene name is awaited after both a multiplayer start and the singleplayer
        /// fallback, so both paths end in this scene.
        /// </summary>
        const string DuelScene = GlobalConsts.vsAIScene;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and clears the
        /// static player and server state the previous one left.
        /// </summary>
        public PhotonTests() {
            Player.Reset();
            PhotonServer.Reset();
        }

        static bool SceneIs(string name) => SceneManager.GetActiveScene().name == name;

        // The finding-duel scene as host/ builds it: its screen's Awake starts the ranked search.
        static void StartRankedSearch() {
            // Build runs the screen's Awake, which starts the search at once, so the mode has to
            // be set before it.
            ConnectionSettings.GameMode = GAMEMODE.MULTIPLAYER;
            FindingDuelScene.Build();
        }

        /// <summary>
        /// Mirrors a ranked room as other clients would post it: listing C0 and RoomType for the
        /// lobby makes the rating and the type visible to lobby matchmaking.
        /// </summary>
        static RoomOptions RankedRoom(int mmr, RoomType type) => new RoomOptions {
            MaxPlayers = 2,
            CustomRoomProperties = new Hashtable { { "C0", mmr }, { "RoomType", type } },
            CustomRoomPropertiesForLobby = new[] { "C0", "RoomType" }
        };

        [Fact]
        public void RankedSearchWithNoRoomCreatesOneAndSecondPlayerStartsMultiplayerDuel() {
            StartRankedSearch();

            Assert.True(Player.RunUntil(() => PhotonNetwork.inRoom, 15f));
            Room room = PhotonNetwork.room;
            // The room is only created once FindDuelTimeout has passed without a match.
            Assert.True(Time.time >= ConnectionSettings.FindDuelTimeout);
            Assert.Equal(PlayerMetaData.GetPlayerMMR(), room.CustomProperties["C0"]);
            Assert.Equal(RoomType.RankedDuel, room.CustomProperties["RoomType"]);
            Assert.True(room.IsOpen);

            // The rival joins by room name straight on the server, as a second client would.
            PhotonServer.JoinRoom(PhotonServer.AddPlayer("Rival"), room.Name);

            Assert.True(Player.RunUntil(() => SceneIs(DuelScene), 5f));
            // The room is closed once full, so no third player can join the duel.
            Assert.False(room.IsOpen);
            Assert.Equal(2, PhotonNetwork.room.PlayerCount);
            Assert.Equal(GAMEMODE.MULTIPLAYER, ConnectionSettings.GameMode);
            Assert.False(PhotonNetwork.isMessageQueueRunning);
        }

        /// <summary>
        /// True if any stack token on that side comes from the card with this id; the ?. skips
        /// tokens that have no source card.
        /// </summary>
        static bool Queued(bool mainPlayer, string cardId) => CotSStack.GetStackTokens(mainPlayer).Any(t => t.GetSourceCard()?.cardId == cardId);

        [Fact]
        public void CardsPlayedInARankedDuelAreCastOnTheOtherSide() {
            StartRankedSearch();
            Assert.True(Player.RunUntil(() => PhotonNetwork.inRoom, 15f));
            PhotonPlayer rival = PhotonServer.AddPlayer("Rival");
            PhotonServer.JoinRoom(rival, PhotonNetwork.room.Name);
            // global:: is needed because the test's own DuelScene constant hides the type. The
            // handler fills the scene as soon as it loads, and finally removes it even if the wait
            // fails, so later tests never see it.
            System.Action<Scene, LoadSceneMode> build = (s, m) => global::DuelScene.Build();
            SceneManager.sceneLoaded += build;
            try {
                Assert.True(Player.RunUntil(() => SceneIs(DuelScene), 5f));
            } finally {
                SceneManager.sceneLoaded -= build;
            }
            // The rival's readiness signal, which the countdown waits for before the player can
            // cast.
            PhotonServer.RaiseEvent(rival, (byte)DuelEvents.Synchronization, null, new RaiseEventOptions { Receivers = ReceiverGroup.All });
            var main = (CotSPlayerController)MagicSchoolPlayerController.GetPlayer(0);
            Assert.True(Player.RunUntil(() => main.CanChooseCast(), 10f));
            main.manaAccumulator.SetMana(10);

            // The player's card goes to the rival as an RPC to the player's view, and is cast here as the server relays it back.
            main.SelectCard(main.AddCardToHand(CardDeck.GetCard("nm_frostling")));
            main.ConfirmSelect();
            Assert.True(main.TargetReleaseOnTargetable(CotSTargetable.GetStackTargetable(main)));
            ServerMessage played = PhotonServer.Received(rival).Single(m => m.MethodName == "PlayCardRPC");
            // The tuple compares three things at once: the event is an RPC, it is addressed to the
            // view numbered with the player's actor ID, and its first argument is the card id.
            Assert.Equal((ServerMessage.RpcEvent, PhotonNetwork.player.ID, "nm_frostling"), (played.EventCode, played.ViewId, played.Data[0]));

            // The rival's card, an RPC to its view here, is cast by the opponent's side.
            PhotonServer.SendRpc(rival, rival.ID, "PlayCardRPC", new object[] { "nm_flameimp", false, 7, played.Data[3], rival.ID, 0f });
            Assert.True(Player.RunUntil(() => Queued(true, "nm_frostling") && Queued(false, "nm_flameimp"), 5f));
        }

        [Fact]
        public void RankedSearchWithNobodyJoiningFallsBackToSingleplayerAfter30Seconds() {
            StartRankedSearch();

            Assert.True(Player.RunUntil(() => SceneIs(DuelScene), 40f));

            Assert.True(Time.time >= ConnectionSettings.SwitchToSingleplayerTimeout);
            Assert.Equal(GAMEMODE.SINGLEPLAYER, ConnectionSettings.GameMode);
            Assert.False(PhotonNetwork.connected);
            // No rooms remain, so the room the search created was left when it disconnected.
            Assert.Empty(PhotonServer.Rooms);
        }

        [Fact]
        public void RankedSearchWidensRatingWindowAndSkipsRoomsOfOtherTypeOrLobby() {
            int mmr = PlayerMetaData.GetPlayerMMR();
            var lobby = new TypedLobby("RankedDuel", LobbyType.SqlLobby);
            // Only "far" matches both the ranked type and the RankedDuel SQL lobby. The others
            // differ in room type or lobby even though their rating is equal.
            PhotonServer.CreateRoom(PhotonServer.AddPlayer("A"), "challenge", RankedRoom(mmr, RoomType.ChallengeDuel), lobby);
            PhotonServer.CreateRoom(PhotonServer.AddPlayer("B"), "default-lobby", RankedRoom(mmr, RoomType.RankedDuel), null);
            PhotonServer.CreateRoom(PhotonServer.AddPlayer("C"), "far", RankedRoom(mmr + 70, RoomType.RankedDuel), lobby);

            StartRankedSearch();

            Assert.True(Player.RunUntil(() => PhotonNetwork.inRoom, 5f));
            // Joining "far" needs the window to reach 70.
            Assert.Equal("far", PhotonNetwork.room.Name);
            // 50 at first, then 60 and 70 after two failed joins half a second apart.
            Assert.True(Time.time >= 1f);
            // C is already in "far", so joining makes the room full and the duel starts straight
            // away.
            Assert.True(Player.RunUntil(() => SceneIs(DuelScene), 1f));
            Assert.Equal(GAMEMODE.MULTIPLAYER, ConnectionSettings.GameMode);
        }

        [Fact]
        public void ChallengeSentAsEvent0AndAcceptedAsEvent1MovesBothPlayersToTheNewRoom() {
            PhotonPlayer rival = PhotonServer.AddPlayer("Rival");
            ChallengeDuelController controller = ChallengeDuelController.Instance;
            // Fetching the instance starts the connection; the wait shows it puts the client into
            // a room within a second.
            Assert.True(Player.RunUntil(() => PhotonNetwork.inRoom, 1f));
            PhotonServer.JoinRoom(rival, "ChallengeDuelLobby");
            // Two frames let the client see the rival, so otherPlayers holds exactly one player.
            Player.RunFrames(2);

            controller.StartChallenge(PhotonNetwork.otherPlayers.Single());

            ServerMessage request = PhotonServer.Received(rival).Single();
            Assert.Equal(0, request.EventCode);
            Assert.Equal(PhotonNetwork.player.ID, request.SenderId);

            // The accept carries the new room's name and is sent only to the challenger, who then
            // moves into that room.
            PhotonServer.RaiseEvent(rival, 1, "duel-1", new RaiseEventOptions { TargetActors = new[] { request.SenderId } });
            Assert.True(Player.RunUntil(() => PhotonNetwork.room?.Name == "duel-1", 1f));
            // The join succeeds only because the challenger has already created the room.
            Assert.True(PhotonServer.JoinRoom(rival, "duel-1"));

            Assert.True(Player.RunUntil(() => SceneIs("CotS_MainGame"), 1f));
            // Only one room is left, so the lobby room is gone once both players moved out of it.
            Room room = PhotonServer.Rooms.Single();
            Assert.Equal("duel-1", room.Name);
            Assert.Equal(2, room.PlayerCount);
            Assert.False(room.IsOpen);
            Assert.Equal(GAMEMODE.MULTIPLAYER, ConnectionSettings.GameMode);
        }

        [Fact]
        public void AcceptedChallengeRetriesJoiningUntilTheChallengerCreatesTheRoom() {
            PhotonPlayer rival = PhotonServer.AddPlayer("Rival");
            ChallengeDuelController controller = ChallengeDuelController.Instance;
            Assert.True(Player.RunUntil(() => PhotonNetwork.inRoom, 1f));
            PhotonServer.JoinRoom(rival, "ChallengeDuelLobby");
            // The rival sends event 0 to this client alone, which is how a challenge arrives.
            PhotonServer.RaiseEvent(rival, 0, null, new RaiseEventOptions { TargetActors = new[] { PhotonNetwork.player.ID } });
            Assert.True(Player.RunUntil(() => controller.IsChallengeActive, 1f));

            controller.AcceptChallenge();

            ServerMessage accept = PhotonServer.Received(rival).Single();
            Assert.Equal(1, accept.EventCode);
            Player.RunFrames(10);
            // Ten frames after accepting, the client is still in no room: the named room does not
            // exist yet and the join keeps failing.
            Assert.False(PhotonNetwork.inRoom);

            PhotonServer.CreateRoom(rival, (string)accept.Content, new RoomOptions { MaxPlayers = 2 }, null);

            Assert.True(Player.RunUntil(() => SceneIs("CotS_MainGame"), 1f));
            Assert.Equal((string)accept.Content, PhotonNetwork.room.Name);
            Assert.Equal(2, PhotonNetwork.room.PlayerCount);
            Assert.False(controller.IsChallengeActive);
        }

        [Fact]
        public void CountdownSynchronizationStartsTheGameWhenBothSignalsHaveArrived() {
            PhotonPlayer rival = PhotonServer.AddPlayer("Rival");
            // The rival creates the room first so the join by name below can succeed.
            PhotonServer.CreateRoom(rival, "duel", new RoomOptions { MaxPlayers = 2 }, null);
            ConnectionManager.Connect();
            Assert.True(Player.RunUntil(() => PhotonNetwork.connected, 1f));
            PhotonNetwork.JoinRoom("duel");
            Assert.True(Player.RunUntil(() => PhotonNetwork.inRoom, 1f));
            ConnectionSettings.GameMode = GAMEMODE.MULTIPLAYER;
            // The search pauses the queue before the duel scene loads; the rival's signal waits in it.
            PhotonNetwork.isMessageQueueRunning = false;
            // Default options do not include the sender, so only this client gets the signal,
            // which waits in the paused queue.
            PhotonServer.RaiseEvent(rival, (byte)DuelEvents.Synchronization, null, new RaiseEventOptions());

            // The object stays inactive until both components are added, so neither component's
            // Awake runs before the other exists.
            var go = new GameObject("Game");
            go.SetActive(false);
            go.AddComponent<CotSGameController>();
            go.AddComponent<CountdownSynchronization>();
            go.SetActive(true);
            Player.RunFrames(1);

            // One frame in, the phase is still READY. Only the later frames, once both signals are
            // handled, move it to COUNTDOWN.
            Assert.Equal(CotSGameController.PHASE.READY, CotSGameController.GetCurrPhase());
            Assert.True(Player.RunUntil(() => CotSGameController.GetCurrPhase() == CotSGameController.PHASE.COUNTDOWN, 1f));
            // Exactly one message reached the rival: this client's own Synchronization signal.
            Assert.Equal((byte)DuelEvents.Synchronization, PhotonServer.Received(rival).Single().EventCode);
        }
    }
}
