using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GameAnalyticsSDK;
using ServerStandIn;
using UnityEngine;
using Xunit;

namespace Tests {
    // The card duel against the AI in the duel scene that host/DuelScene builds, and the rules it rests
    // on; a minion attack and a damage spell through CotSActionsResolver with CotSAction, and an
    // ONDAMAGED trigger through EffectTriggers.
    public class DuelTests : IDisposable {
        CotSPlayerController main, ai;
        HRVReader reader;

        public void Dispose() {
            GlobalConsts.gamePause = false;
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
        }

        // The HRV reader of the first scene (the game's test play: its fake score), then the duel scene loaded.
        void LoadDuel(float hrv, Action beforeDuel = null) {
            ConnectionSettings.GameMode = GAMEMODE.SINGLEPLAYER;
            reader = new GameObject("HRVReader").AddComponent<HRVReader>();
            beforeDuel?.Invoke();
            Player.Frame();
            reader.fakeHRVMode = true;
            reader.fakeHRV = hrv;
            UnityEngine.Random.InitState(10);
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += Build;
            try {
                UnityEngine.SceneManagement.SceneManager.LoadScene(GlobalConsts.vsAIScene);
                Player.Frame();
            } finally {
                UnityEngine.SceneManagement.SceneManager.sceneLoaded -= Build;
            }
            main = (CotSPlayerController)MagicSchoolPlayerController.GetPlayer(0);
            ai = (CotSPlayerController)MagicSchoolPlayerController.GetPlayer(1);
            Assert.True(Player.RunUntil(() => main.CanChooseCast() && ai.CanChooseCast(), 10f));
            Player.Frame(); // both gather mana, the AI's from its jittered copy of the HRV
        }

        static void Build(UnityEngine.SceneManagement.Scene s, UnityEngine.SceneManagement.LoadSceneMode m) => DuelScene.Build();

        // A duel with its timers held (the game's pause): cards resolve only when the test lets them.
        void LoadPausedDuel(float hrv) {
            Player.Reset();
            PlayerMetaData.ResetPMD();
            LoadDuel(hrv);
            GlobalConsts.gamePause = true;
            main.manaAccumulator.SetMana(10);
            ai.manaAccumulator.SetMana(10);
        }

        // A card put in hand and played through what the touch handlers call: selected and confirmed (as a tap on
        // it does while the game runs), then released on a target.
        static bool Play(CotSPlayerController p, CardBase card, CotSTargetable target) {
            CardGOController cgo = p.AddCardToHand(card);
            p.SelectCard(cgo);
            p.ConfirmSelect();
            return p.TargetReleaseOnTargetable(target);
        }

        static CotSTargetable Avatar(CotSPlayerController p) => CotSTargetable.GetTargetable(p.playerCardGO);
        static CotSTargetable Stack(CotSPlayerController p) => CotSTargetable.GetStackTargetable(p);

        // A queued card's timer runs out: its token activates as CotSStackToken does, its action resolves, then
        // (settle) the animations end and the cards they touched are cleaned up.
        static void Activate(CardBase card, CotSTargetable target, bool settle = true) {
            CotSStackToken.ActivateToken(card, target, CotSStack.GetToken(card));
            Player.RunFrames(settle ? 90 : 5);
        }

        [Fact]
        public void DuelAgainstTheAIIsPlayedToItsEndAndTheResultReachesTheServer() {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            using Running server = GameServer.Start(port, Path.Combine(AppContext.BaseDirectory, "Resources", "CardData"));
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
            Player.Reset();
            PlayerMetaData.ResetPMD();
            // The first scene's server client, logged in with a deck built from the default cards.
            LoadDuel(0.7f, () => {
                var client = new GameObject("DataLogging");
                UnityEngine.Object.DontDestroyOnLoad(client);
                client.AddComponent<DataLogging>();
                int auth = -2;
                Player.Frame();
                DataLogging.S_GetNewAuthHeader(r => auth = r);
                Assert.True(Player.RunUntil(() => auth == 0, 10f));
                client.AddComponent<NewBackendDevTest>();
                Assert.True(Player.RunUntil(() => PlayerMetaData.HasInit() && PlayerMetaData.GetActiveDeckObj().Length == 8, 10f));
            });
            User user = server.Data.FindUser("dev_test4");
            int mmr = PlayerMetaData.GetPlayerMMR(), sent = GameAnalytics.Events.Count, owned = server.Data.CardStringIdsOf(user.Id).Count;
            Assert.Equal(3, main.GetCardsInHand().Length);
            Assert.Equal(3, ai.GetCardsInHand().Length);

            // The player casts whatever the mana and the HRV allow, with the host's taps: minions on its stack, the rest
            // at a valid target.
            int casts = 0;
            bool aiQueued = false;
            Assert.True(Player.RunUntil(() => {
                aiQueued |= CotSStack.GetStackTokens(false).Length > 0;
                if (Player.FrameCount % 30 == 0 && DuelPlay.Tap(main)) casts++;
                return CotSGameController.GetCurrPhase() == CotSGameController.PHASE.END;
            }, 600f));
            Assert.True(casts > 0 && aiQueued);
            // Each player's analytics: the cards drawn, the magic power and the defence (health) as they change.
            foreach (string e in new[] { "Player:DrawCard:", "Opponent:DrawCard:", "Player:MagicPower", "Opponent:Defence" })
                Assert.Contains(GameAnalytics.Events.Skip(sent), x => x.Contains("Duel:" + e));
            Assert.True(main.health <= 0 || ai.health <= 0);
            bool won = ai.health <= 0 && main.health > 0;

            // The result screen, the rating change and the reward claim, both answered by the server.
            WinLoseScreen screen = UnityEngine.Object.FindObjectOfType<WinLoseScreen>();
            Assert.True(screen.winGO[0].activeSelf == won && screen.loseGO[0].activeSelf == !won);
            Assert.Equal(mmr + (won ? 10 : -10), PlayerMetaData.GetPlayerMMR());
            Assert.True(Player.RunUntil(() => !CotSWinChestSceneController.s_sendingResult && user.Mmr == PlayerMetaData.GetPlayerMMR(), 5f));
            Assert.Equal(won ? ServerData.MedalsPerWin : 0, user.Medals);

            // The result screen's tap: the chest scene (host/UnlockedCardScene.cs) opens the chest the server rolled
            // for a win, then the main menu loads.
            Player.Frame(); // the result screen, shown as the match ended, hooks its button as it starts
            MenuParts.Tap(screen.tsButton);
            Assert.True(Player.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "UnlockedCardScene", 2f));
            OpenChestFlow flow = UnlockedCardScene.Build().openChestFlow;
            if (won) {
                Assert.True(Player.RunUntil(() => flow.mainAnim.GetComponent<Animator>().GetBool("Play"), 2f));
                Assert.Equal(server.Data.CardStringIdsOf(user.Id).Skip(owned).OrderBy(c => c), ShopTests.OpenChest(flow).OrderBy(c => c));
            }
            Assert.True(Player.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu", 2f));
        }

        // With the game server down, the reward claim fails each time: after a few re-sends the game stops waiting for it.
        [Fact]
        public void ARewardClaimThatKeepsFailingIsGivenUp() {
            UploadTests.Down();
            Player.Reset();
            PlayerMetaData.ResetPMD();
            LoadDuel(0.7f, () => UnityEngine.Object.DontDestroyOnLoad(new GameObject("DataLogging", typeof(DataLogging))));
            UnityEngine.Object.FindObjectOfType<CotSGameController>().Disconnect(); // the connection drops: a loss
            Assert.True(CotSWinChestSceneController.s_sendingResult);
            Assert.True(Player.RunUntil(() => !CotSWinChestSceneController.s_sendingResult, 10f));
        }

        [Fact]
        public void CardThatTheHrvDoesNotUnlockCannotBeCast() {
            CardBase blue = CardDeck.GetCard("nm_blackshuck"), red = CardDeck.GetCard("rm_dreadapostle"),
                purple = CardDeck.GetCard("nm_dragon"), white = CardDeck.GetCard("nm_frostling");
            Assert.True(CardBase.CheckCanCast(white, 10f, 0f));
            Assert.False(CardBase.CheckCanCast(blue, 10f, 0.19f));
            Assert.True(CardBase.CheckCanCast(blue, 10f, 0.2f));
            Assert.False(CardBase.CheckCanCast(red, 10f, 0.29f));
            Assert.True(CardBase.CheckCanCast(red, 10f, 0.3f));
            Assert.False(CardBase.CheckCanCast(purple, 10f, 0.59f));
            Assert.True(CardBase.CheckCanCast(purple, 10f, 0.6f));
            Assert.False(CardBase.CheckCanCast(white, white.cost - 0.1f, 1f));

            // In the duel the HRV comes from HRVReader through HRVWrapper to the mana accumulator.
            LoadPausedDuel(0.1f);
            Assert.False(Play(main, blue, Stack(main)));
            Assert.Contains(blue.GetCardGO(), main.GetCardsInHand());
            Assert.Equal(10f, main.GetCurrMana());

            // As the HRV moves into the blue band, the card in hand shows it can be cast (glow 1) rather than not (glow 2).
            GameObject[] glows = blue.GetCardGO().glows = new[] { null, new GameObject("Castable"), new GameObject("NotCastable") };
            reader.fakeHRV = 0.25f;
            Player.Frame();
            Assert.True(glows[1].activeSelf && !glows[2].activeSelf);
            main.SelectCard(blue.GetCardGO());
            Assert.True(main.TargetReleaseOnTargetable(Stack(main)));
            Assert.Equal(10f - blue.cost, main.GetCurrMana());
            Player.RunFrames(30);
            Assert.NotNull(CotSStack.GetToken(blue));
        }

        // A spell aimed at the stack (one that can't pass immunity) finds both players' stacks, which it may be cast on.
        [Fact]
        public void ASpellAimedAtTheStackFindsBothStacks() {
            LoadPausedDuel(0.7f);
            CardBase heal = CardDeck.GetCard("ns_pollinate");
            heal.targetType = CardBase.TARGET.STACK;
            CotSTargetable[] targets = CotSTargetable.S_GetValidTargets(heal);
            Assert.Equal(new[] { Stack(main), Stack(ai) }, targets);
            Assert.All(targets, t => Assert.True(CotSTargetable.S_CheckIsValidTarget(heal, t)));
            // A grenade's or a panic's own target search holds nothing the search before it found.
            Assert.Equal(new[] { Avatar(main) }, CotSTargetable.S_GetValidTargets(CardBase.TARGET.OWN_PLAYER, main));
            Assert.Equal(new[] { Avatar(ai) }, CotSTargetable.S_GetValidTargets(CardBase.TARGET.OPP_PLAYER, main));
        }

        [Fact]
        public void MercyCapsASpellsDamageSoThatTheMinionSurvives() {
            LoadPausedDuel(0.7f);
            CardMinion frostling = (CardMinion)CardDeck.GetCard("nm_frostling");
            Assert.True(Play(main, frostling, Stack(main)));
            CardBase peacemaker = CardDeck.GetCard("js_peacemaker");
            Assert.True(Play(main, peacemaker, Avatar(ai)));
            Player.RunFrames(30);
            Activate(peacemaker, Avatar(ai));
            Assert.True(ai.HasStatus(CardBase.EffectsData.EFFECT.MERCY));

            // The AI's 4 damage on the front of the player's stack, the 3-defence frostling, is capped to 2.
            CardBase fireball = CardDeck.GetCard("ns_fireball");
            Assert.True(Play(ai, fireball, Avatar(main)));
            Player.RunFrames(30);
            Activate(fireball, Stack(main));
            Assert.Equal(1, frostling.GetStat(CardBase.STAT.DEFTOTAL));
            Assert.NotNull(CotSStack.GetToken(frostling));
        }

        [Fact]
        public void MinionAttackAndDamageSpellResolveTheirHitsAndTriggersUntilTheMinionDies() {
            LoadPausedDuel(0.7f);
            // The player's 3/3 Black Shuck (ONDEATH: terrify the enemy), given an ONDAMAGED trigger too.
            CardMinion shuck = (CardMinion)CardDeck.GetCard("nm_blackshuck");
            shuck.effectTriggers = shuck.effectTriggers.Append(new EffectTriggers {
                trigger = EffectTriggers.TRIGGERS.ONDAMAGED, target = CardBase.TARGET.OPP_PLAYER, targetNum = CardSpell.TARGETNUM.SINGLE,
                effects = new[] { new CardBase.EffectsData { effect = CardBase.EffectsData.EFFECT.ADDMAGIC, val1 = -2 } }
            }).ToArray();
            Assert.True(Play(main, shuck, Stack(main)));
            CardMinion imp = (CardMinion)CardDeck.GetCard("nm_flameimp");
            Assert.True(Play(ai, imp, Stack(ai)));
            Player.RunFrames(30);
            Assert.Equal(3, shuck.GetStat(CardBase.STAT.DEFTOTAL));

            // The AI's 2/2 imp attacks the front of the player's stack: 2 damage, the ONDAMAGED trigger drains 2
            // of the AI's mana, and the shuck's counterattack of 3 kills the imp.
            float aiMana = ai.GetCurrMana();
            Activate(imp, null);
            Assert.Equal(1, shuck.GetStat(CardBase.STAT.DEFTOTAL));
            Assert.Equal(aiMana - 2, ai.GetCurrMana());
            Assert.Null(CotSStack.GetToken(imp));
            Assert.Null(imp.GetCardGO());

            // The AI's Smother deals the last point: at zero defence the shuck leaves the stack and the discard
            // takes it, and its ONDEATH trigger terrifies the AI.
            CardBase smother = CardDeck.GetCard("ns_smother");
            Assert.True(Play(ai, smother, Avatar(main)));
            Player.RunFrames(30);
            aiMana = ai.GetCurrMana();
            Activate(smother, Stack(main), false);
            Assert.Equal(0, shuck.GetStat(CardBase.STAT.DEFTOTAL));
            Assert.False(CotSStack.GetToken(shuck).IsActive());
            Assert.Equal(aiMana - 2, ai.GetCurrMana());
            Assert.True(ai.HasStatus(CardBase.EffectsData.EFFECT.TERRIFY));
            Player.RunFrames(90);
            Assert.Null(CotSStack.GetToken(shuck));
            Assert.Null(shuck.GetCardGO());
            Assert.False(Play(ai, CardDeck.GetCard("ns_smother"), Avatar(main)));
        }

        [Fact]
        public void MercyKeepsAMinionAliveThroughAllThreeGrenadeHits() {
            LoadPausedDuel(0.7f);
            CardMinion imp = (CardMinion)CardDeck.GetCard("nm_flameimp");
            Assert.True(Play(main, imp, Stack(main)));
            CardEqGrenade grenades = (CardEqGrenade)CardDeck.GetCard("fw_grenades");
            Assert.True(Play(ai, grenades, Avatar(ai)));
            Player.RunFrames(90);
            CardBase peacemaker = CardDeck.GetCard("js_peacemaker");
            Assert.True(Play(main, peacemaker, Avatar(ai)));
            Player.RunFrames(30);
            Activate(peacemaker, Avatar(ai));
            Assert.True(ai.HasStatus(CardBase.EffectsData.EFFECT.MERCY));

            // All three 1-damage grenade hits land on the player's 2-defence imp: together they leave it 1 defence.
            CotSAction.SubActions[] hits = grenades.DoAtkAction(new[] { CotSTargetable.GetTargetable(imp.GetCardGO()) });
            Assert.Equal(3, hits.Length);
            Assert.Equal(1f, hits.Sum(h => h.value));
        }

        [Fact]
        public void ArmourAbsorbsAHit() {
            LoadPausedDuel(0.7f);
            CardBase helm = CardDeck.GetCard("na_rockhelm");
            Assert.True(Play(main, helm, Avatar(main)));
            Player.RunFrames(90);
            Assert.True(main.playerCard.HasEQInSlot(1));
            Assert.Equal(23, main.health);
            CardGOController helmGO = helm.GetCardGO();
            helmGO.explosionPrefab = null; // a card with no explosion effect

            // 4 damage on the player: the 3-point helm takes 3 and breaks, 1 comes off the player's 20.
            CardBase fireball = CardDeck.GetCard("ns_fireball");
            Assert.True(Play(ai, fireball, Avatar(main)));
            Player.RunFrames(30);
            Activate(fireball, Stack(main));
            Assert.Equal(19, main.health);
            Assert.Equal(20, main.GetMaxHealth());
            Assert.False(main.playerCard.HasEQInSlot(1));
            Assert.False(helmGO.gameObject.activeSelf); // the broken helm's card, removed after its delay, is back in the pool
        }

        [Fact]
        public void AWeaponGivesThePlayerItsAttackOnce() {
            LoadPausedDuel(0.7f);
            Assert.True(Play(main, CardDeck.GetCard("nw_monkeykingsstaff"), Avatar(main)));
            Player.RunFrames(90);
            Assert.Equal(2, main.playerCard.GetStat(CardBase.STAT.ATKTOTAL));
        }

        [Fact]
        public void DissipateRemovesThePlayersEffectsButNotItsArmour() {
            LoadPausedDuel(0.7f);
            Assert.True(Play(main, CardDeck.GetCard("na_rockhelm"), Avatar(main)));
            Player.RunFrames(90);
            Assert.True(main.playerCard.HasEQInSlot(1));

            // The AI's Dissipate removes every effect from the player, but the helm and its 3 defence stay.
            CardBase dissipate = CardDeck.GetCard("ns_dissipate");
            Assert.True(Play(ai, dissipate, Avatar(main)));
            Player.RunFrames(30);
            Activate(dissipate, Avatar(main));
            Assert.True(main.playerCard.HasEQInSlot(1));
            Assert.Equal(23, main.health);
        }

        // With the draw pile and discards drawn dry, the timed draw finds no card and the duel goes on.
        [Fact]
        public void ATimedDrawFromAnEmptyDeckLetsTheDuelGoOn() {
            LoadPausedDuel(0.7f);
            var deck = ScoringTests.Private<CardDeck>(main, "deck");
            while (deck.DrawCard(false, -1, 0, true) != null) { }
            GlobalConsts.gamePause = false;
            Assert.True(System.Threading.Tasks.Task.Run(() => Player.RunUntil(() => false, CotSPlayerController.s_drawCardMaxTime + 1f)).Wait(TimeSpan.FromSeconds(20)), "the draw never ended");
        }

        [Fact]
        public void DeckRefillsItsEmptyDrawPileFromTheDiscards() {
            CardDeck deck = CardDeck.GenerateDeck(new[] { "ns_fireball", "nm_frostling" }, false);
            CardBase[] drawn = Enumerable.Range(0, deck.GetCardNum()).Select(i => deck.DrawCard()).ToArray();
            Assert.Equal(0, deck.GetCardNum());
            Assert.Null(deck.DrawCard());

            deck.PutIntoDiscard(drawn[0]);
            deck.PutIntoDiscard(drawn[1]);
            CardBase redrawn = deck.DrawCard();
            Assert.Contains(redrawn, drawn.Take(2));
            Assert.Equal(1, deck.GetCardNum());
        }
    }
}
