/*
 * Sends the game's deck and reply types through FullSerializerInterface both ways. It checks that
 * nested arrays, escaped quotes and nullable fields survive a round trip, that an unknown key in a
 * reply is skipped while field defaults stay, and that a wrong JSON type makes Deserialize throw.
 */
using System;
using Xunit;

namespace Tests {
    // The game's data through FullSerializerInterface on the FullSerializer stand-in.
    public class FullSerializerTests {
        /// <summary>
        /// One field is set and one is left null, so the test can see how each is written and read
        /// back.
        /// </summary>
        public class Counts { public int? n; public int? m; }

        [Fact]
        public void DeckDataWithCardsRoundTrips() {
            var deck = new DataLogging.DeckData { id = 3, name = "Fire \"deck\"", tribe = "nature", wins = 2,
                user_deck_cards = new[] { new DataLogging.DeckData.DeckCard { id = 1, deck_id = 3, user_card_id = 9,
                    user_card = new DataLogging.GetInventoryCardData { id = 9, card_id = 4,
                        card = new DataLogging.GetInventoryCardData.Card { id = 4, string_id = "ns_fireball" },
                        augments = new[] { new AugmentData { id = 5, augment = "{\"dmg\":2}", uses = 3 } } } } } };
            string json = FullSerializerInterface.Serialize(new[] { deck });

            var back = (DataLogging.DeckData[])FullSerializerInterface.Deserialize(typeof(DataLogging.DeckData[]), json);

            var card = back[0].user_deck_cards[0].user_card;
            Assert.Equal("Fire \"deck\"", back[0].name);
            Assert.Equal("ns_fireball", card.card.string_id);
            // The augment string is itself JSON, parsed by GetAugmentObj only after the outer
            // read, so its value shows that the escaped inner text came back intact.
            Assert.Equal(2, card.augments[0].GetAugmentObj().dmg);
            // Serializing the result again must give the same text, so no field was lost on the
            // way.
            Assert.Equal(json, FullSerializerInterface.Serialize(back));
        }

        [Fact]
        public void NullableFieldsGoThroughTheNullableConverter() {
            string json = FullSerializerInterface.Serialize(new Counts { n = 5 });

            var back = (Counts)FullSerializerInterface.Deserialize(typeof(Counts), json);

            // An unset nullable is written as an explicit null rather than left out.
            Assert.Equal("{\"n\":5,\"m\":null}", json);
            Assert.Equal(5, back.n);
            Assert.Null(back.m);
        }

        [Fact]
        public void ReplyWithExtraKeySkipsItAndKeepsDefaults() {
            var user = (DataLogging.GetUserData)FullSerializerInterface.Deserialize(typeof(DataLogging.GetUserData),
                "{\"id\":7,\"name\":\"bob\",\"created_at\":\"2020-01-01\",\"gold\":12}");

            Assert.Equal(7, user.id);
            Assert.Equal(12, user.gold);
            // The reply has no mmr, so this is the type's own initial value, which deserialization
            // leaves in place.
            Assert.Equal(1000, user.mmr);
        }

        [Fact]
        public void MalformedReplyThrows() {
            // The reply has a string where the type has a number.
            Assert.ThrowsAny<Exception>(() =>
                FullSerializerInterface.Deserialize(typeof(DataLogging.GetUserData), "{\"id\":\"7\"}"));
            // AugmentData catches the failure and falls back to empty stats.
            Assert.False(new AugmentData { augment = "{\"dmg\":\"two\"}" }.GetAugmentObj().HaveBoost());
        }
    }
}
