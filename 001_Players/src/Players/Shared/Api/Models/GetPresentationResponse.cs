/*
 * Reply model for GetPresentation. JsonIgnore keeps PresentationData out of the JSON, and
 * GetPresentation fills it afterwards from the Meta string. On an instance that did not pass
 * through that method, it stays null.
 */
using Newtonsoft.Json;

namespace Players.Shared.Api.Models
{
    public class GetPresentationResponse
    {
        public int Id { get; set; }
        public string ThumbUri { get; set; }
        public MediaItemType MediaItemType { get; set; }
        public string Name { get; set; }

        [JsonIgnore]
        public PresentationData PresentationData { get; set; }
    
        public double Duration { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Meta { get; set; }

        public System.DateTimeOffset LastModifiedOn { get; set; }
        public bool IsDraft { get; set; }
    }

}
