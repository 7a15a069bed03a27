// Stand-in for the Oculus platform service's native calls (CAPI): an in-memory leaderboard per
// name keeping each user's best score, ranked by score; pages Top or CenteredOnViewer with
// next/previous page urls. The signed-in user is OCULUS_USER_ID ("player" when unset) and is
// its own only friend. Each call returns a request id whose message is delivered next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using Oculus.Platform.Models;

namespace Oculus.Platform
{
	public static class CAPI
	{
		class Score { public string user; public long score; public long order; }

		const string UrlPrefix = "leaderboard://";
		static readonly Dictionary<string, List<Score>> boards = new Dictionary<string, List<Score>>();
		static long writes;

		static string Me
		{
			get
			{
				string id = Environment.GetEnvironmentVariable("OCULUS_USER_ID");
				return string.IsNullOrEmpty(id) ? "player" : id;
			}
		}

		static List<Score> Board(string name)
		{
			List<Score> board;
			if (!boards.TryGetValue(name, out board)) boards[name] = board = new List<Score>();
			return board;
		}

		/// <summary>
		/// Unlike the native init, this only marks Core as initialized; the app id and logging
		/// callback are ignored.
		/// </summary>
		public static void ovr_UnityInitWrapperWindows(string appId, IntPtr loggingCallback) { Core.Initialize(appId); }

		public static ulong ovr_Leaderboard_WriteEntry(string leaderboardName, long score, byte[] extraData, uint extraDataLength, bool forceUpdate)
		{
			string me = Me;
			List<Score> board = Board(leaderboardName);
			Score entry = board.Find(e => e.user == me);
			if (entry == null) board.Add(new Score { user = me, score = score, order = ++writes });
			else if (forceUpdate || score > entry.score) { entry.score = score; entry.order = ++writes; }
			return Callback.Post(new Message(Message.MessageType.Leaderboard_WriteEntry, null));
		}

		public static ulong ovr_Leaderboard_GetEntries(string leaderboardName, int limit, LeaderboardFilterType filter, LeaderboardStartAt startAt)
		{
			int offset = 0;
			if (startAt == LeaderboardStartAt.CenteredOnViewer)
			{
				string me = Me;
				offset = Ranked(leaderboardName, filter).FindIndex(e => e.user == me);
				if (offset < 0) return Callback.Post(new Message<LeaderboardEntryList>(Message.MessageType.Leaderboard_GetEntries, new LeaderboardEntryList(), null));
				offset = Math.Max(0, offset - limit / 2);
			}
			return Callback.Post(Page(leaderboardName, filter, offset, limit, Message.MessageType.Leaderboard_GetEntries));
		}

		public static ulong ovr_Leaderboard_GetEntriesAfterRank(string leaderboardName, int limit, ulong afterRank)
		{
			return Callback.Post(Page(leaderboardName, LeaderboardFilterType.None, (int)afterRank, limit, Message.MessageType.Leaderboard_GetEntriesAfterRank));
		}

		public static ulong ovr_HTTP_GetWithMessageType(string url, uint messageType)
		{
			Message.MessageType type = (Message.MessageType)messageType;
			if (url == null || !url.StartsWith(UrlPrefix))
				return Callback.Post(new Message<LeaderboardEntryList>(type, null, new Error(2, "No such page: " + url, 404)));
			string[] q = url.Substring(UrlPrefix.Length).Split('/');
			LeaderboardFilterType filter = (LeaderboardFilterType)Enum.Parse(typeof(LeaderboardFilterType), q[1]);
			return Callback.Post(Page(Uri.UnescapeDataString(q[0]), filter, int.Parse(q[2]), int.Parse(q[3]), type));
		}

		static List<Score> Ranked(string name, LeaderboardFilterType filter)
		{
			string me = Me;
			return Board(name).Where(e => filter == LeaderboardFilterType.None || e.user == me)
				.OrderByDescending(e => e.score).ThenBy(e => e.order).ToList();
		}

		static Message Page(string name, LeaderboardFilterType filter, int offset, int limit, Message.MessageType type)
		{
			List<Score> ranked = Ranked(name, filter);
			LeaderboardEntryList list = new LeaderboardEntryList();
			for (int i = offset; i < ranked.Count && i < offset + limit; i++)
				list.Add(new LeaderboardEntry { Rank = i + 1, Score = ranked[i].score, User = new User { OculusID = ranked[i].user } });
			if (offset + limit < ranked.Count) list.NextUrl = Url(name, filter, offset + limit, limit);
			if (offset > 0) list.PreviousUrl = Url(name, filter, Math.Max(0, offset - limit), limit);
			return new Message<LeaderboardEntryList>(type, list, null);
		}

		static string Url(string name, LeaderboardFilterType filter, int offset, int limit)
		{
			return UrlPrefix + Uri.EscapeDataString(name) + "/" + filter + "/" + offset + "/" + limit;
		}
	}
}
