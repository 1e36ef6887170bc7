/*
 * Builds an activity lookup body that always starts with a default Authentication and carries the
 * event to query under the "Event" key.
 */
using Newtonsoft.Json;

namespace PeachModels.Models
{
    public class GetActivityDetail
    {
        [JsonProperty("Authentication")]
        public Authentication Authentication { get; set; } = new Authentication();

        [JsonProperty("Event")]
        public PeachEvent PeachEvent { get; set; }

        /// <summary>
        /// The only constructor, so every instance is created with its event already supplied.
        /// </summary>
        public GetActivityDetail(PeachEvent peachEvent)
        {
            this.PeachEvent = peachEvent;
        }
    }
}
