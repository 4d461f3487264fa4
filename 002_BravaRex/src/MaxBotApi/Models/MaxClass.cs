/*
 * Data classes that Newtonsoft.Json maps to and from snake_case JSON keys: one holds video strings
 * per mp4 resolution plus hls, the other a photo's id, token and url.
 */
using Newtonsoft.Json;

namespace MaxBotApi.Models
{
    /// <summary>
    /// A key missing from the JSON leaves its property null.
    /// </summary>
    public class VideoUrls
    {
        [JsonProperty("mp4_1080")]
        public string? Mp41080 { get; set; }

        [JsonProperty("mp4_720")]
        public string? Mp4720 { get; set; }

        [JsonProperty("mp4_480")]
        public string? Mp4480 { get; set; }

        [JsonProperty("mp4_360")]
        public string? Mp4360 { get; set; }

        [JsonProperty("mp4_240")]
        public string? Mp4240 { get; set; }

        [JsonProperty("mp4_144")]
        public string? Mp4144 { get; set; }

        [JsonProperty("hls")]
        public string? Hls { get; set; }
    }

    public class PhotoAttachmentPld
    {
        /// <summary>
        /// Non-nullable, so a missing photo_id leaves this at 0 rather than null.
        /// </summary>
        [JsonProperty("photo_id")]
        public long PhotoId { get; set; }

        [JsonProperty("token")]
        public string? Token { get; set; }

        [JsonProperty("url")]
        public string? Url { get; set; }
    }
}
