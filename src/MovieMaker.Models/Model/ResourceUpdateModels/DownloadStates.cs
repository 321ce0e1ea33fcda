/*
 * Succeed equals Finished and NotDownload equals Unfinished, so each pair compares equal.
 */
namespace MovieMaker.Models.Model.ResourceUpdateModels
{
    public enum DownloadStates
    {
        Finished,
        Unfinished,
        Succeed = Finished,
        NotDownload = Unfinished
    }
}
