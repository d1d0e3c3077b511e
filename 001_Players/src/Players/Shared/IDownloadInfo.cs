/*
 * The in T makes it contravariant, so IDownloadInfo<object> can also serve as
 * IDownloadInfo<string>.
 */
namespace Players.Shared
{
    public interface IDownloadInfo<in T>
    {
        void SendInfo(T value);
    }
}
