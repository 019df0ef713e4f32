// Stand-in for the game's server (https://game-server.example/api), written from what ServerInterface.cs posts and what its callers read back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public class User
{
	public string Save { get; set; } = "";
	public int LevelProgress { get; set; }
	public SortedDictionary<int, int> Scores { get; set; } = new SortedDictionary<int, int>();
	public long ChestOpenedAt { get; set; }
}

public class Message
{
	public long Id { get; set; }
	public string To { get; set; } = "";
	public string From { get; set; } = "";
	public string Kind { get; set; } = "";    // "hs" = a life sent, "hr" = a life requested
	public string Type { get; set; } = "";
	public long Sent { get; set; }
}

public class PushToken
{
	public string FacebookId { get; set; } = "";
}

public class Store
{
	public long NextMessageId { get; set; } = 1;
	public Dictionary<string, User> Users { get; set; } = new Dictionary<string, User>();
	public List<Message> Messages { get; set; } = new List<Message>();
	public Dictionary<string, PushToken> PushTokens { get; set; } = new Dictionary<string, PushToken>();
}

public static class GameServer
{
	// The timed ("daily") chest opens once a day; its countdown shows hours, minutes and seconds.
	const long ChestWaitSeconds = 24 * 60 * 60;

	static readonly JsonSerializerOptions FileOptions = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	static readonly JsonSerializerOptions ReplyOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	static Store store = new Store();
	static string dataPath;

	public static int Main(string[] args)
	{
		string portText = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
		dataPath = Environment.GetEnvironmentVariable("GAME_SERVER_DATA");
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--port" && i + 1 < args.Length)
				portText = args[++i];
			else if (args[i] == "--data" && i + 1 < args.Length)
				dataPath = args[++i];
			else
			{
				Console.Error.WriteLine("usage: GameServer [--port N] [--data FILE]");
				return 2;
			}
		}

		int port = 8080;
		if (!string.IsNullOrEmpty(portText) && (!int.TryParse(portText, out port) || port < 1 || port > 65535))
		{
			Console.Error.WriteLine("bad port: " + portText);
			return 2;
		}
		if (string.IsNullOrEmpty(dataPath))
			dataPath = "gameserver-data.json";
		dataPath = Path.GetFullPath(dataPath);

		try
		{
			if (File.Exists(dataPath))
				store = JsonSerializer.Deserialize<Store>(File.ReadAllText(dataPath), FileOptions) ?? new Store();
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("cannot read " + dataPath + ": " + e.Message);
			return 1;
		}

		HttpListener listener = new HttpListener();
		string prefix = "http://127.0.0.1:" + port + "/";
		listener.Prefixes.Add(prefix);
		try
		{
			listener.Start();
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("cannot listen on " + prefix + ": " + e.Message);
			return 1;
		}
		Console.WriteLine("listening on " + prefix);

		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			Handle(context);
		}
	}

	#region HTTP

	static void Handle(HttpListenerContext context)
	{
		int status = 200;
		string body = "{\"data\":false}";
		string names = "";
		try
		{
			HttpListenerRequest request = context.Request;
			if (request.HttpMethod != "POST" || request.Url.AbsolutePath.TrimEnd('/') != "/api")
			{
				status = 404;
			}
			else
			{
				string raw;
				using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
					raw = reader.ReadToEnd();
				string json = FormField(raw, "_jsonData");
				JsonArray calls = json == null ? null : JsonNode.Parse(json) as JsonArray;
				if (calls == null || calls.Count == 0)
				{
					status = 400;
				}
				else
				{
					names = string.Join(",", calls.Select(c => Str(c, "_f")));
					bool changed = false;
					JsonObject functions = new JsonObject();
					foreach (JsonNode call in calls)
						functions[Str(call, "_f")] = Run(Str(call, "_f"), call as JsonObject, ref changed);
					if (changed)
						Persist();
					body = new JsonObject { ["data"] = true, ["_functions"] = functions }.ToJsonString(ReplyOptions);
				}
			}
		}
		catch (JsonException)
		{
			status = 400;
		}
		catch (Exception e)
		{
			status = 500;
			Console.Error.WriteLine("error: " + e);
		}

		Console.WriteLine(status + " " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + names);
		try
		{
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("reply failed: " + e.Message);
		}
	}

	// WWWForm posts url-encoded form data.
	static string FormField(string body, string name)
	{
		foreach (string pair in body.Split('&'))
		{
			int eq = pair.IndexOf('=');
			if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == name)
				return WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
		return null;
	}

	#endregion

	#region Functions

	static JsonNode Run(string function, JsonObject call, ref bool changed)
	{
		long now = Now();
		string me = Str(call, "fId");
		bool hasIdentity = me.Length > 0 && Str(call, "fA").Length > 0;
		User user;
		store.Users.TryGetValue(me, out user);

		switch (function)
		{
			case "static/time":
				return JsonValue.Create(now);

			case "friend/level":
			{
				// Always "o": true with a list: the game's handler dereferences the list even when "o" is false.
				JsonArray progress = new JsonArray();
				foreach (string id in Csv(Str(call, "f")))
				{
					User friend;
					if (store.Users.TryGetValue(id, out friend) && friend.LevelProgress > 0)
						progress.Add(new JsonObject { ["fId"] = id, ["l"] = friend.LevelProgress.ToString(CultureInfo.InvariantCulture) });
				}
				return new JsonObject { ["o"] = true, ["b"] = progress };
			}

			case "user/pushToken":
			{
				string token = Str(call, "t");
				if (token.Length == 0)
					return Outcome(false);
				PushToken old;
				store.PushTokens.TryGetValue(token, out old);
				store.PushTokens[token] = new PushToken { FacebookId = hasIdentity ? me : (old != null ? old.FacebookId : "") };
				changed = true;
				return Outcome(true);
			}

			case "user/removePushToken":
			{
				bool removed = store.PushTokens.Remove(Str(call, "t"));
				changed |= removed;
				return Outcome(removed);
			}

			case "user/create":
			{
				if (!hasIdentity || user != null)
					return Outcome(false);
				store.Users[me] = new User { Save = Str(call, "s") };
				changed = true;
				return Outcome(true);
			}
		}

		// Every other function acts for a known player.
		if (!hasIdentity || user == null)
			return Outcome(false);

		switch (function)
		{
			case "user/recover":
				return new JsonObject { ["o"] = true, ["s"] = user.Save };

			case "user/save":
			{
				int level;
				if (!int.TryParse(Str(call, "l"), NumberStyles.Integer, CultureInfo.InvariantCulture, out level))
					return Outcome(false);
				// A save from behind the stored progress is old: keep ours and tell the game to reload it.
				if (level < user.LevelProgress)
					return new JsonObject { ["o"] = true, ["p"] = true };
				user.Save = Str(call, "s");
				user.LevelProgress = level;
				changed = true;
				return new JsonObject { ["o"] = true, ["p"] = false };
			}

			case "message/inbox":
			{
				JsonArray inbox = new JsonArray();
				foreach (Message m in store.Messages.Where(m => m.To == me).OrderBy(m => m.Id))
				{
					JsonObject item = new JsonObject { ["mId"] = m.Id.ToString(CultureInfo.InvariantCulture), ["fId"] = m.From, ["c"] = m.Kind, ["t"] = m.Sent };
					if (m.Type.Length > 0)
						item["l"] = m.Type;
					inbox.Add(item);
				}
				return new JsonObject { ["o"] = true, ["i"] = inbox };
			}

			case "message/accept":
			{
				HashSet<string> ids = new HashSet<string>(Csv(Str(call, "mId")));
				List<Message> accepted = store.Messages.Where(m => m.To == me && ids.Contains(m.Id.ToString(CultureInfo.InvariantCulture))).ToList();
				foreach (Message m in accepted)
				{
					store.Messages.Remove(m);
					// Accepting a friend's request for a life sends that friend a life.
					if (m.Kind == "hr")
						AddMessage(m.From, me, "hs", "", now);
				}
				changed |= accepted.Count > 0;
				return Outcome(accepted.Count > 0);
			}

			case "aid/sendAid":
			case "aid/sendRequest":
			{
				string kind = Str(call, "c");
				List<string> to = Csv(Str(call, "rId")).Where(id => id != me).ToList();
				if (kind.Length == 0 || to.Count == 0)
					return Outcome(false);
				foreach (string id in to)
					AddMessage(id, me, kind, Str(call, "l"), now);
				changed = true;
				return Outcome(true);
			}

			case "score/post":
			{
				List<string> levels = Csv(Str(call, "l"));
				List<string> scores = Csv(Str(call, "s"));
				JsonArray posted = new JsonArray();
				for (int i = 0; i < levels.Count && i < scores.Count; i++)
				{
					int level, score, best;
					if (!int.TryParse(levels[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out level) || level < 1
						|| !int.TryParse(scores[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out score))
						continue;
					if (!user.Scores.TryGetValue(level, out best) || score > best)
						user.Scores[level] = score;
					posted.Add(levels[i]);
				}
				changed |= posted.Count > 0;
				return new JsonObject { ["o"] = posted.Count > 0, ["l"] = posted };
			}

			case "score/board":
			{
				int level;
				if (!int.TryParse(Str(call, "l"), NumberStyles.Integer, CultureInfo.InvariantCulture, out level))
					return Outcome(false);
				JsonArray board = new JsonArray();
				foreach (string id in Csv(Str(call, "f")))
				{
					User friend;
					int score;
					if (store.Users.TryGetValue(id, out friend) && friend.Scores.TryGetValue(level, out score))
						board.Add(new JsonObject { ["fId"] = id, ["s"] = score });
				}
				return new JsonObject { ["o"] = true, ["l"] = level.ToString("000", CultureInfo.InvariantCulture), ["b"] = board };
			}

			case "score/userBoard":
			{
				JsonObject board = new JsonObject();
				foreach (string id in Csv(Str(call, "f")))
				{
					User friend;
					if (!store.Users.TryGetValue(id, out friend))
						continue;
					JsonArray list = new JsonArray();
					foreach (KeyValuePair<int, int> score in friend.Scores)
						list.Add(new JsonObject { ["l"] = score.Key.ToString("000", CultureInfo.InvariantCulture), ["s"] = score.Value });
					board[id] = list;
				}
				return new JsonObject { ["o"] = true, ["b"] = board };
			}

			case "chest/check":
				return new JsonObject { ["o"] = true, ["t"] = ChestWait(user, now) };

			case "chest/open":
				if (ChestWait(user, now) > 0)
					return Outcome(false);
				user.ChestOpenedAt = now;
				changed = true;
				return Outcome(true);
		}
		return Outcome(false);
	}

	static long ChestWait(User user, long now)
	{
		return user.ChestOpenedAt == 0 ? 0 : Math.Max(0, user.ChestOpenedAt + ChestWaitSeconds - now);
	}

	static void AddMessage(string to, string from, string kind, string type, long now)
	{
		store.Messages.Add(new Message { Id = store.NextMessageId++, To = to, From = from, Kind = kind, Type = type, Sent = now });
	}

	#endregion

	#region Helpers

	static JsonObject Outcome(bool o)
	{
		return new JsonObject { ["o"] = o };
	}

	static long Now()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	// The game's JSON writer may send any value as a string; numbers and booleans are read as their text.
	static string Str(JsonNode node, string key)
	{
		JsonNode value = (node as JsonObject)?[key];
		if (value == null)
			return "";
		string text;
		if (value is JsonValue && ((JsonValue)value).TryGetValue(out text))
			return text;
		return value.ToJsonString();
	}

	static List<string> Csv(string csv)
	{
		return csv.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Distinct().ToList();
	}

	static void Persist()
	{
		string temp = dataPath + ".tmp";
		File.WriteAllText(temp, JsonSerializer.Serialize(store, FileOptions));
		File.Move(temp, dataPath, true);
	}

	#endregion
}
