using Oculus.Platform.Models;
using System;

namespace Oculus.Platform {
  /// <summary>
  /// Defines methods for interacting with Leaderboards.
  /// </summary>
  public static class Leaderboards {
    /// <summary>
    ///
    /// Write a score for the logged in user. We'll only keep the user's best score.
    /// If a score for this user already exists, forceUpdate will overwrite it.
    ///
    /// Available to all apps.
    ///
    /// </summary>
    public static Request WriteEntry(string leaderboardName, long score, byte[] extraData = null, bool forceUpdate = false) {
      // Returns null instead of a Request when the platform core is not initialized, so callers
      // must null-check.
      if (!Core.IsInitialized()) {
        return null;
      }

      // The native call needs the byte count separately; a null extraData is sent with length 0.
      return new Request(CAPI.ovr_Leaderboard_WriteEntry(leaderboardName, score, extraData, (UInt32)((extraData != null) ? extraData.Length : 0), forceUpdate));
    }

    /// <summary>
    ///
    /// Read a page of LeaderboardEntries ranging from [offset, offset + limit - 1]
    /// Sorted in descending order by score.
    ///
    /// Available to all apps.
    ///
    /// </summary>
    public static Request<LeaderboardEntryList> GetEntries(string leaderboardName, int limit, LeaderboardFilterType filter, LeaderboardStartAt startAt) {
      // Same null return as WriteEntry when the core is not initialized.
      if (!Core.IsInitialized()) {
        return null;
      }

      return new Request<LeaderboardEntryList>(CAPI.ovr_Leaderboard_GetEntries(leaderboardName, limit, filter, startAt));
    }

    /// <summary>
    ///
    /// Read a page of LeaderboardEntries, starting just after the indicated rank.
    ///
    /// Available to all apps.
    ///
    /// </summary>
    public static Request<LeaderboardEntryList> GetEntriesAfterRank(string leaderboardName, int limit, UInt64 afterRank) {
      // Same null return as WriteEntry when the core is not initialized.
      if (!Core.IsInitialized()) {
        return null;
      }

      // Entries start just after afterRank, so passing a page's last rank continues from there.
      return new Request<LeaderboardEntryList>(CAPI.ovr_Leaderboard_GetEntriesAfterRank(leaderboardName, limit, afterRank));
    }

    /// <summary>
    ///
    /// If there are more LeaderboardEntries available when calling
    /// ovr_Leaderboard_GetEntries, you can get them by calling
    /// ovr_Leaderboard_GetNextEntries.
    ///
    /// If there is no next page, the handle we return will be invalid.
    ///
    /// Available to all apps.
    ///
    /// </summary>
    public static Request<LeaderboardEntryList> GetNextEntries(LeaderboardEntryList list) {
      // Same null return as WriteEntry when the core is not initialized.
      if (!Core.IsInitialized()) {
        return null;
      }

      // list must be non-null. The message type tags the response so it is handled as a next-page
      // result.
      return new Request<LeaderboardEntryList>(CAPI.ovr_HTTP_GetWithMessageType(list.NextUrl, (UInt32)Message.MessageType.Leaderboard_GetNextEntries));
    }

    /// <summary>
    ///
    /// If there are previous LeaderboardEntries available when calling
    /// ovr_Leaderboard_GetEntries, you can get them by calling
    /// ovr_Leaderboard_GetPreviousEntries.
    ///
    /// If there is no previous page, the handle we return will be invalid.
    ///
    /// Available to all apps.
    ///
    /// </summary>
    public static Request<LeaderboardEntryList> GetPreviousEntries(LeaderboardEntryList list) {
      if (!Core.IsInitialized()) {
        return null;
      }

      // The previous-page counterpart of GetNextEntries, tagged with its own message type.
      return new Request<LeaderboardEntryList>(CAPI.ovr_HTTP_GetWithMessageType(list.PreviousUrl, (UInt32)Message.MessageType.Leaderboard_GetPreviousEntries));
    }
  }
}
