// Stand-in for ConnectorLib's JSON messages between the Crowd Control app and a game: a request
// for an effect from viewers, and the game's response to it.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ConnectorLib.JSON
{
    /// <summary>Someone taking part in a request: a viewer who sent it, or the stream it targets.</summary>
    public class Target
    {
        [JsonProperty("name")] public string name;
        [JsonProperty("service", NullValueHandling = NullValueHandling.Ignore)] public string service;
    }

    public class EffectRequest
    {
        [JsonProperty("id")] public string ID;
        [JsonProperty("code")] public string code;
        [JsonProperty("viewers")] public Target[] viewers;
        [JsonProperty("targets")] public Target[] targets;
        /// <summary>How long a timed effect runs, in milliseconds; 0 leaves the effect's own length.</summary>
        [JsonProperty("duration")] public long duration;
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EffectStatus
    {
        Success,
        Failure,
        Finished,
    }

    public class EffectResponse
    {
        [JsonProperty("id")] public string id;
        [JsonProperty("status")] public EffectStatus status;
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)] public string message;
        /// <summary>For a timed effect that started: how long it runs, in milliseconds.</summary>
        [JsonProperty("timeRemaining")] public long timeRemaining;

        public static EffectResponse Success(string id, string message = null) => new() { id = id, status = EffectStatus.Success, message = message };
        public static EffectResponse Failure(string id, string message = null) => new() { id = id, status = EffectStatus.Failure, message = message };
        public static EffectResponse Finished(string id, string message = null) => new() { id = id, status = EffectStatus.Finished, message = message };
    }
}
