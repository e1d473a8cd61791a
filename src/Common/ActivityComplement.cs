/*
 * Json.NET data object carrying an activity's state and optional comments; because serialization
 * is opt-in, only members marked JsonProperty are written, so FollowUp is left out of the JSON,
 * State is written by enum name and Comments is omitted when null.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using Newtonsoft.Json.Converters;

namespace SmartMonkey.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ActivityComplement
    {
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty]
        public ActivityComplementState State{ get; set; }
        public CollaborationFollowupActionType FollowUp { get; set; }

        [DefaultValue("")]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Comments { get; set; }
    }
}
