// Stand-in for the Oculus platform service's data models: errors, leaderboard pages and entries,
// users, and the leaderboard filter and start-at choices.
using System.Collections.Generic;

namespace Oculus.Platform
{
	public enum LeaderboardFilterType { None, Friends }
	public enum LeaderboardStartAt { Top, CenteredOnViewer }
}

namespace Oculus.Platform.Models
{
	public class Error
	{
		public readonly int Code;
		public readonly int HttpCode;
		public readonly string Message;

		public Error(int code, string message, int httpCode)
		{
			Code = code;
			Message = message;
			HttpCode = httpCode;
		}

		public override string ToString() { return string.Format("Error {0} (http {1}): {2}", Code, HttpCode, Message); }
	}

	public class User
	{
		public string OculusID;
	}

	public class LeaderboardEntry
	{
		public int Rank;
		public long Score;
		public User User;
	}

	public class LeaderboardEntryList : List<LeaderboardEntry>
	{
		public string NextUrl;
		public string PreviousUrl;
	}
}
