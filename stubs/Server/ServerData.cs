// Stand-in for the game's REST server (the server itself is not rebuilt): its data, kept in memory, and
// the route table. Every reply carries the fields (names and JSON kinds) of the reply class the game
// parses it into, computed from what was sent and what is held here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ServerStandIn
{
	public class User
	{
		public int Id, Gold, Medals, Mmr = 1000, Terms, PreviousSeasonMedals, PreviousSeasonRank;
		public string ExternalId, Type, Name, Email, Passcode;
	}
	public class UserCard { public int Id, UserId, CardId; }
	public class Augment { public int Id, UserCardId, Uses; public string Text; }
	public class DeckCard { public int Id, UserCardId; }
	public class Deck
	{
		public int Id, UserId, Wins, Loses;
		public string Name = "New Deck", Tribe = "0";
		public List<DeckCard> Cards = new List<DeckCard>();
	}
	public class Sensor { public int Id, UserId; public string Name, Uidd, MacAddress; }
	public class Tablet { public int Id, UserId, SensorId; public string DeviceModel, DeviceName, DeviceType, DeviceUniqueIdentifier; }
	public class Season { public int Id; public string Name; public DateTime Start, End; }
	public class SeasonUser { public int Id, SeasonId, UserId, Wins, Losses, RivalId = -1, FinalMedals, FinalRank; }
	public class TribeScore { public int SeasonId, TribeId, Score; }
	public class SeasonReward { public int Id, SeasonId, UserId, ChestId, UserMedals, UserRank, Claimed; }
	public class Session { public int Id, UserId, SeasonId; public DateTime? Ended; }
	public class Beat
	{
		public int SessionId; public double Rr, Metric; public long Timestamp;
		public string BuildNumber;
	}
	public class TrialEvent { public int SessionId; public string Event; }
	public class Chest { public int Id, Price, GoldMin, GoldMax, CardsMin, CardsMax, MedalsMin, MedalsMax; public string Name; }
	public class Rank { public int Id, MedalsMin, MedalsMax; public string Name; }
	public class PasswordUser { public string Name, Setting, Hash; }
	public class Card { public int Id; public string StringId; public bool Hidden; public object Backend; }

	public class ServerData
	{
		public struct Reply { public int Status; public string ContentType, Body; }

		public const int MedalsPerWin = 30, MedalsPerLoss = 15;

		/// <summary>The build /api/get_version answers (ios_build and android_build); the game's gate compares it with Application.version.</summary>
		public string CurrentBuild = "1.0";
		public readonly string CardDataDir;
		public Random Rng = new Random();
		public TimeSpan SeasonLength = TimeSpan.FromDays(28);

		public readonly List<Card> Cards = new List<Card>();
		public readonly List<PasswordUser> PasswordUsers = new List<PasswordUser>();
		public readonly Dictionary<string, string> Tokens = new Dictionary<string, string>(); // API user name -> token
		public readonly List<User> Users = new List<User>();
		public readonly List<UserCard> UserCards = new List<UserCard>();
		public readonly List<Augment> Augments = new List<Augment>();
		public readonly List<Deck> Decks = new List<Deck>();
		public readonly List<Sensor> Sensors = new List<Sensor>();
		// The school's own sensors (the "school MT list"), apart from the sensors players save on their accounts;
		// connecting to one marks the device as a school tablet. None unless given (AddSchoolSensor, the option --school-sensors).
		public readonly List<Sensor> SchoolSensors = new List<Sensor>();
		public readonly List<Tablet> Tablets = new List<Tablet>();
		public readonly List<Season> Seasons = new List<Season>();
		public readonly List<SeasonUser> SeasonUsers = new List<SeasonUser>();
		public readonly List<TribeScore> TribeScores = new List<TribeScore>();
		public readonly List<SeasonReward> Rewards = new List<SeasonReward>();
		public readonly List<Session> Sessions = new List<Session>();
		public readonly List<Beat> Beats = new List<Beat>();
		public readonly List<TrialEvent> Events = new List<TrialEvent>();

		// Chest tiers: names as the game's CotSChestData ids, prices and contents as its table, a tier's medals
		// from its season score. Ranks use the same tiers, the first from 0 medals.
		public readonly List<Chest> Chests = new List<Chest>();
		public readonly List<Rank> Ranks = new List<Rank>();

		readonly Dictionary<Type, int> lastIds = new Dictionary<Type, int>(); // one id sequence a kind, as a database table's
		int Next<T>() { lastIds.TryGetValue(typeof(T), out int n); return lastIds[typeof(T)] = n + 1; }
		readonly Dictionary<string, Func<Request, object>> routes;
		static readonly JsonSerializerOptions json = new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public ServerData(string cardDataDir, string usersFile = null)
		{
			CardDataDir = cardDataDir;
			LoadCards();
			if (usersFile != null) LoadPasswordUsers(usersFile);
			object[,] tiers = { { "bronze", 100, 1, 100, 0, 1, 600 }, { "silver", 150, 100, 200, 1, 3, 1500 }, { "gold", 300, 200, 300, 3, 5, 2400 },
				{ "diamond", 600, 300, 400, 5, 8, 4500 }, { "arcane", 1000, 400, 600, 8, 10, 5200 }, { "mythic", 2000, 500, 1000, 10, 20, 10000 } };
			for (int i = 0; i < tiers.GetLength(0); i++)
			{
				bool last = i == tiers.GetLength(0) - 1;
				int max = last ? -1 : (int)tiers[i + 1, 6] - 1;
				string name = (string)tiers[i, 0];
				Chests.Add(new Chest { Id = i + 1, Name = name, Price = (int)tiers[i, 1], GoldMin = (int)tiers[i, 2], GoldMax = (int)tiers[i, 3],
					CardsMin = (int)tiers[i, 4], CardsMax = (int)tiers[i, 5], MedalsMin = (int)tiers[i, 6], MedalsMax = max });
				Ranks.Add(new Rank { Id = i + 1, Name = char.ToUpperInvariant(name[0]) + name.Substring(1), MedalsMin = i == 0 ? 0 : (int)tiers[i, 6], MedalsMax = max });
			}
			DateTime now = DateTime.UtcNow;
			Seasons.Add(new Season { Id = 1, Name = "Season 1", Start = now, End = now + SeasonLength });

			routes = new Dictionary<string, Func<Request, object>>
			{
				["POST /api-token-auth"] = TokenAuth,
				["GET /api/get_version"] = r => new { ios_build = CurrentBuild, android_build = CurrentBuild },
				["GET /api/cards/all_ids"] = r => Cards.Select(c => new { id = c.Id, string_id = c.StringId }),
				["GET /api/cards/all"] = r => Cards.Select(c => c.Backend),

				["GET /api/users/get"] = r => { User u = Users.Find(x => x.ExternalId == r.Q("external_id")); return u == null ? (object)new { error = "User not found" } : UserJson(u); },
				["POST /api/users/create"] = CreateUser,
				["POST /api/users/update"] = UpdateUser,
				["POST /api/users/update/terms"] = r => { User u = FormUser(r); u.Terms = r.FI("terms"); return UserJson(u); },
				["POST /api/users/update/mmr"] = r => { User u = FormUser(r); u.Mmr = r.FI("mmr"); return UserJson(u); },
				["POST /api/users/gold/add"] = r => { User u = FormUser(r); u.Gold += r.FI("gold"); return UserJson(u); },
				["POST /api/users/get_external_id"] = r =>
				{
					User u = ByEmail(r.F("email"));
					return u != null && u.Passcode == r.F("passcode").Trim() ? UserJson(u) : (object)new { error = "Invalid email or passcode" };
				},
				["POST /api/users/passcode"] = r =>
				{
					// Stands for mailing the passcode: it is made (once) and kept on the user.
					User u = ByEmail(r.F("email"));
					if (u == null) return new { error = "No account with that email" };
					EnsurePasscode(u);
					return new { id = u.Id, email = u.Email };
				},

				["GET /api/users/cards/all"] = r => { User u = QueryUser(r); return UserCards.Where(c => c.UserId == u.Id).Select(InvCardJson); },
				["POST /api/users/cards/add"] = AddCards,
				["POST /api/users/cards/remove"] = RemoveCards,
				["POST /api/users/cards/augment/add"] = r =>
				{
					UserCard uc = FindUserCard(r.JI("user_card_id"));
					Augment a = new Augment { Id = Next<Augment>(), UserCardId = uc.Id, Text = r.J("augment"), Uses = r.JI("uses") };
					Augments.Add(a);
					return AugmentJson(a);
				},
				["POST /api/users/cards/augment/remove"] = r =>
				{
					Augment a = Augments.Find(x => x.Id == r.FI("id"));
					if (a == null) throw new HttpError(404, "Augment not found");
					Augments.Remove(a);
					return new { status = "ok" };
				},
				["GET /api/users/decks/get"] = r => { User u = QueryUser(r); return Decks.Where(d => d.UserId == u.Id).Select(DeckJson); },
				["POST /api/users/decks/create"] = r =>
				{
					User u = FormUser(r);
					List<DeckCard> cards = DeckCards(r);
					Deck d = new Deck { Id = Next<Deck>(), UserId = u.Id, Cards = cards };
					Decks.Add(d);
					return DeckJson(d);
				},
				["POST /api/users/decks/cards/update"] = r => { Deck d = FindDeck(r.FI("deck_id")); d.Cards = DeckCards(r); return DeckJson(d); },
				["POST /api/users/decks/update"] = r =>
				{
					Deck d = FindDeck(r.JI("deck_id"));
					int wins = r.JI("wins"), loses = r.JI("loses");
					d.Wins = wins; d.Loses = loses; d.Tribe = r.J("tribe");
					if (r.JHas("name")) d.Name = r.J("name");
					return DeckJson(d);
				},

				["POST /api/users/rewards/game"] = GameReward,
				["POST /api/users/rewards/claim"] = ClaimReward,
				["GET /api/users/rewards/unclaimed"] = r => { User u = QueryUser(r); return Rewards.Where(w => w.UserId == u.Id && w.Claimed == 0).Select(RewardRecordJson); },
				["GET /api/chests/all"] = r => Chests.Select(ChestJson),
				["POST /api/chests/buy"] = r =>
				{
					Chest c = Chests.Find(x => x.Id == r.FI("chest_id"));
					if (c == null) throw new HttpError(404, "Chest not found");
					User u = FormUser(r);
					if (u.Gold < c.Price) return new { error = "Not enough gold" };
					u.Gold -= c.Price;
					return OpenChest(u, c);
				},
				["GET /api/ranks/all"] = r => Ranks.Select(k => new { id = k.Id, name = k.Name, medals_min = k.MedalsMin, medals_max = k.MedalsMax }),

				["GET /api/season/current"] = r => SeasonJson(Current),
				["GET /api/season/get"] = r => { Season s = Seasons.Find(x => x.Id == r.QI("id")); if (s == null) throw new HttpError(404, "Season not found"); return SeasonJson(s); },
				["GET /api/season/get_rank"] = r => LeaderboardJson(QueryUser(r)),
				["GET /api/season/leaderboard"] = r => Standings().Skip(Math.Max(0, Int(r.Q("start_position", "0")))).Take(Int(r.Q("num", "10"))).Select(su => LeaderboardJson(UserById(su.UserId))),
				["GET /api/season/specific_leaderboard"] = SpecificLeaderboard,
				["POST /api/season/users/add"] = r =>
				{
					User u = FormUser(r);
					SeasonUser su = Joined(u);
					if (su == null) SeasonUsers.Add(su = new SeasonUser { Id = Next<SeasonUser>(), SeasonId = Current.Id, UserId = u.Id });
					return SeasonUserJson(su);
				},
				["POST /api/season/users/rival/set"] = r =>
				{
					User u = FormUser(r);
					SeasonUser su = Joined(u);
					if (su == null) return NotJoined(u);
					List<SeasonUser> st = Standings();
					int rank = st.IndexOf(su) + 1;
					su.RivalId = rank > 1 ? st[rank - 2].UserId : 0; // the player just above; 0 for the first
					return SeasonUserJson(su);
				},
				["POST /api/season/users/rival/reward"] = r =>
				{
					User u = FormUser(r);
					SeasonUser su = Joined(u);
					if (su == null || su.RivalId <= 0) return new { error = "No rival" };
					if (u.Medals <= UserById(su.RivalId).Medals) return new { error = "Rival not beaten yet" };
					su.RivalId = -1;
					return new { medals = 0, chest_reward = OpenChest(u, ChestForMedals(u.Medals)) };
				},
				["GET /api/users/season/get"] = r => { User u = QueryUser(r); SeasonUser su = Joined(u); return su == null ? NotJoined(u) : SeasonUserJson(su); },
				["GET /api/season/tribes/all"] = r =>
				{
					string sid = r.Q("season_id", "");
					int id = sid == "" ? Current.Id : Int(sid);
					return TribeScores.Where(t => t.SeasonId == id).OrderByDescending(t => t.Score).ThenBy(t => t.TribeId).Select(TribeJson);
				},
				["POST /api/season/tribes/set"] = r =>
				{
					int tribe = r.FI("tribe_id"), score = r.FI("score");
					TribeScore t = TribeScores.Find(x => x.SeasonId == Current.Id && x.TribeId == tribe);
					if (t == null) TribeScores.Add(t = new TribeScore { SeasonId = Current.Id, TribeId = tribe });
					t.Score += score;
					return TribeJson(t);
				},

				["GET /api/users/sensors/get"] = r => { User u = QueryUser(r); return Sensors.Where(s => s.UserId == u.Id).Select(SensorJson); },
				["POST /api/users/sensors/create"] = r =>
				{
					User u = UserById(r.JI("user_id"));
					Sensor s = new Sensor { Id = Next<Sensor>(), UserId = u.Id, Name = r.J("name"), Uidd = r.J("uidd"), MacAddress = r.J("mac_address") };
					Sensors.Add(s);
					return SensorJson(s);
				},
				["POST /api/users/sensors/update"] = r =>
				{
					Sensor s = FindSensor(r.JI("sensor_id"));
					string name = r.J("name"), uidd = r.J("uidd"), mac = r.J("mac_address");
					s.Name = name; s.Uidd = uidd; s.MacAddress = mac;
					return SensorJson(s);
				},
				["DELETE /api/users/sensors/remove"] = r => { Sensors.Remove(FindSensor(r.QI("sensor_id"))); return new { status = "ok" }; },
				["GET /api/sensors/registered/all"] = r => SchoolSensors.Select(s => new { id = s.Id, uidd = s.Uidd ?? "", mac_address = s.MacAddress ?? "" }),
				["POST /api/tablets/register"] = r =>
				{
					User u = FormUser(r);
					Sensor s = SchoolSensors.Find(x => x.Id == r.FI("sensor_id"));
					if (s == null) throw new HttpError(404, "School sensor " + r.F("sensor_id") + " not found");
					Tablet t = new Tablet { Id = Next<Tablet>(), UserId = u.Id, SensorId = s.Id, DeviceModel = r.F("deviceModel"), DeviceName = r.F("deviceName"),
						DeviceType = r.F("deviceType"), DeviceUniqueIdentifier = r.F("deviceUniqueIdentifier") };
					Tablets.Add(t);
					Console.WriteLine("tablet " + t.Id + " registered: user " + u.Id + ", school sensor " + s.Id + " (" + s.MacAddress + "), device " + t.DeviceName);
					return new { id = t.Id, user_id = t.UserId, sensor_id = t.SensorId, status = "ok" };
				},

				["POST /api/session/start"] = r =>
				{
					User u = FormUser(r);
					Session s = new Session { Id = Next<Session>(), UserId = u.Id, SeasonId = Current.Id };
					Sessions.Add(s);
					return new { id = s.Id, season_id = s.SeasonId };
				},
				["POST /api/session/end"] = r =>
				{
					Session s = Sessions.Find(x => x.Id == r.FI("id"));
					if (s == null) throw new HttpError(404, "Session not found");
					s.Ended = DateTime.UtcNow;
					return new { id = s.Id, season_id = s.SeasonId };
				},
				["POST /api/session/gamedata"] = r =>
				{
					foreach (JsonElement e in Batch(r))
						Beats.Add(new Beat { SessionId = GetInt(e, "session_id"), Rr = Num(e, "rr"), Timestamp = (long)Num(e, "timestamp"),
							Metric = Num(e, "metric"), BuildNumber = Str(e, "build_number") });
					return new { status = "ok" };
				},
				["POST /api/session/events"] = r =>
				{
					foreach (JsonElement e in Batch(r))
						Events.Add(new TrialEvent { SessionId = GetInt(e, "session_id"), Event = Str(e, "event") });
					return new { status = "ok" };
				},

				// The old password login: plain-text replies, no token.
				["GET /mhvg/getset"] = r => { PasswordUser p = PasswordUsers.Find(x => x.Name == r.Q("username")); return p == null ? "" : p.Setting; },
				// The request names its user by the setting its hash begins with (the one /mhvg/getset gave); that user's hash is checked.
				["GET /mhvg/auth"] = r => { string h = r.Q("hash") ?? ""; PasswordUser p = PasswordUsers.Find(x => h.StartsWith(x.Setting)); return p != null && p.Hash == h ? "1" : "0"; },
			};
		}

		// ---------------------------------------------------------------- dispatch

		public Reply Handle(Request r)
		{
			lock (this)
			{
				while (DateTime.UtcNow >= Current.End) EndSeason(Current.End);
				Func<Request, object> h;
				if (!routes.TryGetValue(r.Method + " " + r.Path, out h))
				{
					bool pathKnown = routes.Keys.Any(k => k.EndsWith(" " + r.Path));
					return Error(pathKnown ? 405 : 404, pathKnown ? "Method not allowed" : "Not found");
				}
				if (r.Path.StartsWith("/api/"))
				{
					string auth = r.Authorization ?? "";
					if (!auth.StartsWith("Token ") || !Tokens.ContainsValue(auth.Substring(6)))
						return new Reply { Status = 401, ContentType = "application/json", Body = "{\"detail\":\"Invalid token.\"}" };
				}
				object body = h(r);
				if (body is string)
					return new Reply { Status = 200, ContentType = "text/plain; charset=utf-8", Body = (string)body };
				return new Reply { Status = 200, ContentType = "application/json", Body = JsonSerializer.Serialize(body, json) };
			}
		}

		public static Reply Error(int status, string message)
		{
			return new Reply { Status = status, ContentType = "application/json", Body = JsonSerializer.Serialize(new { error = message }, json) };
		}

		// ---------------------------------------------------------------- reads for tests

		public Season Current { get { return Seasons[Seasons.Count - 1]; } }
		public User FindUser(string externalId) { lock (this) return Users.Find(u => u.ExternalId == externalId); }
		public Card CardById(int id) { return Cards.Find(c => c.Id == id); }
		public List<string> CardStringIdsOf(int userId) { lock (this) return UserCards.Where(c => c.UserId == userId).Select(c => CardById(c.CardId).StringId).ToList(); }
		public List<Deck> DecksOf(int userId) { lock (this) return Decks.Where(d => d.UserId == userId).ToList(); }
		public List<Beat> BeatsOf(int sessionId) { lock (this) return Beats.Where(b => b.SessionId == sessionId).ToList(); }
		public List<TrialEvent> EventsOf(int sessionId) { lock (this) return Events.Where(b => b.SessionId == sessionId).ToList(); }

		/// <summary>The token /api-token-auth/ gives this API account (a test can hand it to CachedDataLogging.SetAuthHeader).</summary>
		public string TokenFor(string apiUser)
		{
			lock (this)
			{
				if (!Tokens.ContainsKey(apiUser)) Tokens[apiUser] = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
				return Tokens[apiUser];
			}
		}

		/// <summary>Ends the current season now (it would end by itself after SeasonLength): rewards, previous-season figures, medals reset.</summary>
		public void EndCurrentSeason() { lock (this) EndSeason(DateTime.UtcNow); }

		public void SetSeasonLength(TimeSpan length) { lock (this) { SeasonLength = length; Current.End = Current.Start + length; } }

		public void AddSchoolSensor(string macAddress) { lock (this) SchoolSensors.Add(new Sensor { Id = Next<Sensor>(), MacAddress = macAddress }); }

		// ---------------------------------------------------------------- loading

		void LoadCards()
		{
			Dictionary<string, JsonElement> found = new Dictionary<string, JsonElement>();
			foreach (string sub in new[] { "Base", "RewardCards" }) // the game looks in Base first
			{
				string dir = CardDataDir == null ? null : Path.Combine(CardDataDir, sub);
				if (dir == null || !Directory.Exists(dir)) continue;
				foreach (string f in Directory.GetFiles(dir, "*.json"))
				{
					JsonElement e = JsonDocument.Parse(File.ReadAllText(f)).RootElement.Clone();
					string id = Str(e, "cardId") ?? Path.GetFileNameWithoutExtension(f);
					if (!found.ContainsKey(id)) found[id] = e;
				}
			}
			foreach (string id in found.Keys.OrderBy(k => k, StringComparer.Ordinal))
				Cards.Add(MakeCard(Cards.Count + 1, id, found[id]));
		}

		// A card's row as /api/cards/all gives it (the fields CardConsolidatingController compares with the card).
		static Card MakeCard(int id, string stringId, JsonElement e)
		{
			string type = Str(e, "type") ?? "SPELL";
			List<string> tags = e.TryGetProperty("cardTags", out JsonElement t) && t.ValueKind == JsonValueKind.Array ? t.EnumerateArray().Select(x => x.ToString()).ToList() : new List<string>();
			List<int> values = e.TryGetProperty("values", out JsonElement v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(x => (int)x.GetDouble()).ToList() : new List<int>();
			int dmg = values.Count > 0 ? values[0] : 0, def = values.Count > 1 ? values[1] : 0;
			string rowType; int durability = 0;
			if (type == "MINION") { rowType = tags.Contains("CHAMPION") ? "champion" : tags.Contains("GHOST") ? "creature ghost" : "creature"; durability = def; }
			else if (type == "EQUIPMENT") { rowType = Str(e, "subType") == "DEF" ? "armour" : "weapon"; durability = values.Count > 2 ? values[2] : 0; }
			else rowType = type.ToLowerInvariant();
			int effectValue = 0;
			if (e.TryGetProperty("addEffects", out JsonElement fx) && fx.ValueKind == JsonValueKind.Array && fx.GetArrayLength() > 0)
				effectValue = (int)Num(fx[0], "val1");
			bool hidden = e.TryGetProperty("hidden", out JsonElement h) && h.ValueKind == JsonValueKind.True;
			return new Card
			{
				Id = id, StringId = stringId, Hidden = hidden,
				Backend = new
				{
					id, type = rowType, rarity = Str(e, "rarity") ?? "COMMON", school = Str(e, "element") ?? "NEUTRAL", natural_gem_colour = Str(e, "gemColor") ?? "WHITE",
					name = Str(e, "dispName") ?? "", description = Str(e, "description") ?? "", effect_text = Str(e, "spellbookDesc") ?? "", effect_value = effectValue,
					damage = dmg, defence = def, durability, casting_cost = (int)Num(e, "cost"), casting_time = Num(e, "castTime"), total_value = dmg + def, chest_reward = hidden ? 0 : 1
				}
			};
		}

		void LoadPasswordUsers(string file)
		{
			foreach (string line in File.ReadAllLines(file))
			{
				string l = line.Trim();
				if (l.Length == 0 || l.StartsWith("#")) continue;
				string[] p = l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (p.Length != 3) throw new FormatException(file + ": expected 'name setting hash': " + line);
				PasswordUsers.Add(new PasswordUser { Name = p[0], Setting = p[1], Hash = p[2] });
			}
		}

		// ---------------------------------------------------------------- handlers

		object TokenAuth(Request r)
		{
			// Any named API account gets a token (the same one each time); /api/ calls must then carry it.
			string name = r.F("username"), password = r.F("password");
			if (name.Length == 0 || password.Length == 0) throw new HttpError(400, "Unable to log in with provided credentials.");
			return new { token = TokenFor(name) };
		}

		object CreateUser(Request r)
		{
			string eid = r.F("external_id");
			if (eid.Length == 0) throw new HttpError(400, "external_id is empty");
			if (Users.Exists(u => u.ExternalId == eid)) throw new HttpError(400, "User already exists");
			string email = r.Form.ContainsKey("email") ? r.F("email") : null;
			if (email != null && ByEmail(email) != null) throw new HttpError(400, "Email already in use");
			User n = new User { Id = Next<User>(), ExternalId = eid, Type = r.F("type"), Name = r.F("name"), Email = email };
			if (email != null) EnsurePasscode(n);
			Users.Add(n);
			return UserJson(n);
		}

		object UpdateUser(Request r)
		{
			User u = UserById(r.JI("user_id"));
			if (r.JHas("email"))
			{
				string email = r.J("email");
				User other = ByEmail(email);
				if (other != null && other != u) return new { error = "Email already in use" };
				u.Email = email;
				EnsurePasscode(u);
			}
			else if (r.JHas("name")) u.Name = r.J("name");
			else throw new HttpError(400, "Nothing to update");
			return UserJson(u);
		}

		object AddCards(Request r)
		{
			User u = FormUser(r);
			List<int> ids = r.FInts("card_ids[]");
			foreach (int id in ids) if (CardById(id) == null) throw new HttpError(404, "Card " + id + " not found");
			return ids.Select(id => AddCardJson(NewUserCard(u, id))).ToList();
		}

		object RemoveCards(Request r)
		{
			List<UserCard> gone = r.FInts("ids[]").Select(FindUserCard).ToList();
			foreach (UserCard uc in gone)
			{
				UserCards.Remove(uc);
				Augments.RemoveAll(a => a.UserCardId == uc.Id);
				foreach (Deck d in Decks) d.Cards.RemoveAll(dc => dc.UserCardId == uc.Id);
			}
			return new { status = "ok" };
		}

		object GameReward(Request r)
		{
			User u = FormUser(r);
			bool win = r.FI("win") != 0;
			SeasonUser su = Joined(u);
			if (win)
			{
				u.Medals += MedalsPerWin;
				if (su != null) su.Wins++;
				return new { medals = MedalsPerWin, chest_reward = OpenChest(u, ChestForMedals(u.Medals)) };
			}
			int lost = Math.Min(MedalsPerLoss, u.Medals); // medals don't go below 0
			u.Medals -= lost;
			if (su != null) su.Losses++;
			return new { medals = lost };
		}

		object ClaimReward(Request r)
		{
			User u = FormUser(r);
			SeasonReward w = Rewards.Find(x => x.Id == r.FI("reward_id") && x.UserId == u.Id);
			if (w == null) throw new HttpError(404, "Reward not found");
			if (w.Claimed != 0) return new { error = "Reward already claimed" };
			w.Claimed = 1;
			return OpenChest(u, Chests.Find(c => c.Id == w.ChestId));
		}

		object SpecificLeaderboard(Request r)
		{
			Season s = Seasons.Find(x => x.Id == r.QI("season_id"));
			if (s == null) return new object[0];
			int start = Math.Max(0, Int(r.Q("start_position", "0"))), num = Int(r.Q("num", "10"));
			List<SeasonUser> list = s == Current ? Standings() : SeasonUsers.Where(x => x.SeasonId == s.Id).OrderBy(x => x.FinalRank).ToList();
			return list.Skip(start).Take(num).Select(su =>
			{
				User u = UserById(su.UserId);
				bool live = s == Current;
				return new { id = su.Id, rank = live ? list.IndexOf(su) + 1 : su.FinalRank, wins = su.Wins, losses = su.Losses, medals = live ? u.Medals : su.FinalMedals,
					user = LeaderboardJson(u), season_id = s.Id, user_id = u.Id, season_name = s.Name };
			}).ToList();
		}

		// ---------------------------------------------------------------- rules

		/// <summary>Rolls a chest's gold and cards (drawn from the cards not marked hidden) and gives them to the user.</summary>
		object OpenChest(User u, Chest c)
		{
			int gold = Rng.Next(c.GoldMin, c.GoldMax + 1), n = Rng.Next(c.CardsMin, c.CardsMax + 1);
			List<Card> pool = Cards.Where(k => !k.Hidden).ToList();
			List<UserCard> got = new List<UserCard>();
			for (int i = 0; i < n && pool.Count > 0; i++) got.Add(NewUserCard(u, pool[Rng.Next(pool.Count)].Id));
			u.Gold += gold;
			return new
			{
				gold, chest = ChestJson(c),
				cards = new { total = got.Count, ids = got.Select(g => g.CardId), string_ids = got.Select(g => CardById(g.CardId).StringId) },
				user_cards = got.Select(AddCardJson), type = c.Name
			};
		}

		/// <summary>The highest tier whose medals the user has reached; the first tier below them all.</summary>
		public Chest ChestForMedals(int medals)
		{
			Chest c = Chests[0];
			foreach (Chest k in Chests) if (medals >= k.MedalsMin) c = k;
			return c;
		}

		/// <summary>The current season's players, best first (medals, then who came first).</summary>
		public List<SeasonUser> Standings()
		{
			int sid = Current.Id;
			return SeasonUsers.Where(s => s.SeasonId == sid).OrderByDescending(s => UserById(s.UserId).Medals).ThenBy(s => s.UserId).ToList();
		}

		void EndSeason(DateTime at)
		{
			Season s = Current;
			List<SeasonUser> st = Standings();
			for (int i = 0; i < st.Count; i++)
			{
				User u = UserById(st[i].UserId);
				st[i].FinalMedals = u.Medals;
				st[i].FinalRank = i + 1;
				Rewards.Add(new SeasonReward { Id = Next<SeasonReward>(), SeasonId = s.Id, UserId = u.Id, ChestId = ChestForMedals(u.Medals).Id, UserMedals = u.Medals, UserRank = i + 1 });
			}
			foreach (User u in Users)
			{
				SeasonUser su = st.Find(x => x.UserId == u.Id);
				u.PreviousSeasonMedals = su == null ? 0 : su.FinalMedals;
				u.PreviousSeasonRank = su == null ? 0 : su.FinalRank;
				u.Medals = 0;
			}
			s.End = at;
			Seasons.Add(new Season { Id = s.Id + 1, Name = "Season " + (s.Id + 1), Start = at, End = at + SeasonLength });
		}

		// ---------------------------------------------------------------- lookups

		User UserById(int id)
		{
			User u = Users.Find(x => x.Id == id);
			if (u == null) throw new HttpError(404, "User " + id + " not found");
			return u;
		}
		User FormUser(Request r) { return UserById(r.FI("user_id")); }
		User QueryUser(Request r) { return UserById(r.QI("user_id")); }
		User ByEmail(string email) { return Users.Find(u => u.Email != null && string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase)); }
		UserCard FindUserCard(int id)
		{
			UserCard uc = UserCards.Find(x => x.Id == id);
			if (uc == null) throw new HttpError(404, "User card " + id + " not found");
			return uc;
		}
		Deck FindDeck(int id)
		{
			Deck d = Decks.Find(x => x.Id == id);
			if (d == null) throw new HttpError(404, "Deck " + id + " not found");
			return d;
		}
		Sensor FindSensor(int id)
		{
			Sensor s = Sensors.Find(x => x.Id == id);
			if (s == null) throw new HttpError(404, "Sensor " + id + " not found");
			return s;
		}
		SeasonUser Joined(User u) { return SeasonUsers.Find(s => s.SeasonId == Current.Id && s.UserId == u.Id); }
		List<DeckCard> DeckCards(Request r) { return r.FInts("user_card_ids[]").Select(id => new DeckCard { Id = Next<DeckCard>(), UserCardId = FindUserCard(id).Id }).ToList(); }

		UserCard NewUserCard(User u, int cardId)
		{
			UserCard uc = new UserCard { Id = Next<UserCard>(), UserId = u.Id, CardId = cardId };
			UserCards.Add(uc);
			return uc;
		}

		void EnsurePasscode(User u)
		{
			if (u.Passcode == null) u.Passcode = Rng.Next(0, 1000000).ToString("000000");
		}

		static int Int(string s)
		{
			int v;
			if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) throw new HttpError(400, "Not a whole number: " + s);
			return v;
		}

		static List<JsonElement> Batch(Request r)
		{
			if (!r.JHas("data") || r.Json.GetProperty("data").ValueKind != JsonValueKind.Array) throw new HttpError(400, "Missing JSON array data");
			List<JsonElement> l = r.Json.GetProperty("data").EnumerateArray().ToList();
			foreach (JsonElement e in l) GetInt(e, "session_id"); // a bad entry rejects the batch before anything is kept
			return l;
		}

		static string Str(JsonElement e, string key)
		{
			JsonElement v;
			if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(key, out v) || v.ValueKind == JsonValueKind.Null) return null;
			return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
		}
		static double Num(JsonElement e, string key)
		{
			string s = Str(e, key);
			double d;
			return s != null && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
		}
		static int GetInt(JsonElement e, string key)
		{
			string s = Str(e, key);
			if (s == null) throw new HttpError(400, "Missing " + key);
			return Int(s);
		}

		// ---------------------------------------------------------------- replies (field names as the game's reply classes)

		static object UserJson(User u)
		{
			return new { id = u.Id, name = u.Name, external_id = u.ExternalId, medals = u.Medals, gold = u.Gold, mmr = u.Mmr, terms = u.Terms, email = u.Email };
		}
		object InvCardJson(UserCard uc)
		{
			return new { id = uc.Id, card_id = uc.CardId, card = new { id = uc.CardId, string_id = CardById(uc.CardId).StringId },
				augments = Augments.Where(a => a.UserCardId == uc.Id).Select(AugmentJson).ToList() };
		}
		static object AugmentJson(Augment a) { return new { id = a.Id, user_card_id = a.UserCardId, augment = a.Text, uses = a.Uses }; }
		static object AddCardJson(UserCard uc) { return new { user_id = uc.UserId, card_id = uc.CardId, id = uc.Id }; }
		object DeckJson(Deck d)
		{
			return new { id = d.Id, name = d.Name, tribe = d.Tribe, wins = d.Wins, loses = d.Loses,
				user_deck_cards = d.Cards.Select(dc => new { id = dc.Id, deck_id = d.Id, user_card_id = dc.UserCardId, user_card = InvCardJson(FindUserCard(dc.UserCardId)) }).ToList() };
		}
		static object ChestJson(Chest c)
		{
			return new { id = c.Id, name = c.Name, price = c.Price, medals_min = c.MedalsMin, medals_max = c.MedalsMax,
				contents = new { gold_min = c.GoldMin, gold_max = c.GoldMax, cards_min = c.CardsMin, cards_max = c.CardsMax } };
		}
		static object SeasonJson(Season s)
		{
			return new { id = s.Id, name = s.Name, start = s.Start.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture), end = s.End.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
				seconds_remaining = (int)Math.Max(0, (s.End - DateTime.UtcNow).TotalSeconds) };
		}
		object LeaderboardJson(User u)
		{
			SeasonUser su = Joined(u);
			return new { id = u.Id, external_id = u.ExternalId, name = u.Name, medals = u.Medals, gold = u.Gold, rank = su == null ? 0 : Standings().IndexOf(su) + 1,
				previous_season_medals = u.PreviousSeasonMedals, previous_season_rank = u.PreviousSeasonRank, joined_current_seasson = su == null ? 0 : 1 };
		}
		static object SeasonUserJson(SeasonUser su) { return new { id = su.Id, user_id = su.UserId, wins = su.Wins, losses = su.Losses, season_id = su.SeasonId, rival_id = su.RivalId }; }
		static object NotJoined(User u) { return new { user_id = u.Id, wins = 0, losses = 0, season_id = -1, rival_id = -1, error = "User has not joined the current season" }; }
		object RewardRecordJson(SeasonReward w)
		{
			return new { id = w.Id, season_id = w.SeasonId, user_id = w.UserId, chest_id = w.ChestId, user_medals = w.UserMedals, user_rank = w.UserRank, claimed = w.Claimed,
				chest = new { id = w.ChestId, type = Chests.FindIndex(c => c.Id == w.ChestId) } };
		}
		static object TribeJson(TribeScore t) { return new { season_id = t.SeasonId, tribe_id = t.TribeId, score = t.Score }; }
		static object SensorJson(Sensor s) { return new { id = s.Id, name = s.Name, uidd = s.Uidd, mac_address = s.MacAddress }; }
	}
}
