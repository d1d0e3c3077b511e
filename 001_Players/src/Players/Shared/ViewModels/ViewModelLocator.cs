/*
 * Exposes one shared, settable PlaylistPlayerViewModel instance for global lookup.
 */
namespace Players.Shared.ViewModels
{
    public static class ViewModelLocator
    {
        public static PlaylistPlayerViewModel PlaylistPlayer { get; set; }
    }
}
