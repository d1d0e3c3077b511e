/*
 * Pairs a presentation id with its name; ToString shows the name, or an empty string when it is
 * null.
 */
namespace Players.Shared.Api
{
    public class PreviewPresentationResponse
    {
        public int Id { get; set; }
        public string? Name { get; set; }

        public override string ToString()
        {
            return Name ?? "";
        }
    }
}
