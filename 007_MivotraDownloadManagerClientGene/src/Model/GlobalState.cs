using System;
using Mivotra.DownloadManager.Client.Generated.Model;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// Defines GlobalState
    /// </summary>
    public enum GlobalState
    {
        /// <summary>
        /// Enum INACTIVE for value: INACTIVE
        /// </summary>
        INACTIVE = 1,

        /// <summary>
        /// Enum DOWNLOADING for value: DOWNLOADING
        /// </summary>
        DOWNLOADING = 2,

        /// <summary>
        /// Enum DOWNLOADED for value: DOWNLOADED
        /// </summary>
        DOWNLOADED = 3,

        /// <summary>
        /// Enum ACTIONREQUIRED for value: ACTION_REQUIRED
        /// </summary>
        ACTIONREQUIRED = 4

    }
    /// <summary>
    /// Converts <see cref="GlobalState"/> to and from the JSON value
    /// </summary>
    public static class GlobalStateValueConverter
    {
        /// <summary>
        /// Parses a given value to GlobalState
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static GlobalState FromString(string value)
        {
            if (value.Equals("INACTIVE"))
                return GlobalState.INACTIVE;

            if (value.Equals("DOWNLOADING"))
                return GlobalState.DOWNLOADING;

            if (value.Equals("DOWNLOADED"))
                return GlobalState.DOWNLOADED;

            if (value.Equals("ACTION_REQUIRED"))
                return GlobalState.ACTIONREQUIRED;

            throw new NotImplementedException($"Could not convert value to type GlobalState: '{value}'");
        }

        /// <summary>
        /// Parses a given value to GlobalState?
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static GlobalState? FromStringOrDefault(string value)
        {
            if (value.Equals("INACTIVE"))
                return GlobalState.INACTIVE;

            if (value.Equals("DOWNLOADING"))
                return GlobalState.DOWNLOADING;

            if (value.Equals("DOWNLOADED"))
                return GlobalState.DOWNLOADED;

            if (value.Equals("ACTION_REQUIRED"))
                return GlobalState.ACTIONREQUIRED;

            return null;
        }

        /// <summary>
        /// Converts the enum value to the Json value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToJsonValue(GlobalState value)
        {
            if (value == GlobalState.INACTIVE)
                return "INACTIVE";

            if (value == GlobalState.DOWNLOADING)
                return "DOWNLOADING";

            if (value == GlobalState.DOWNLOADED)
                return "DOWNLOADED";

            if (value == GlobalState.ACTIONREQUIRED)
                return "ACTION_REQUIRED";

            throw new NotImplementedException($"Value could not be handled: '{value}'");
        }
    }
}
