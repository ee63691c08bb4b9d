/*
 * JSON payload for one device installation; the attributes fix the camelCase names Newtonsoft.Json
 * writes and reads.
 */
namespace PushDemo.Models
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class DeviceInstallation
    {
        [JsonProperty("installationId")]
        public string InstallationId { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("pushChannel")]
        public string PushChannel { get; set; }

        [JsonProperty("tags")]
        public List<string> Tags { get; set; } = new List<string>();
    }
}
