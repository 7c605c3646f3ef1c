namespace Torritix.Obviria.Update
{
    /// <summary>
    ///     Progress of a scan, download or install, for callers that follow it.
    /// </summary>
    public class OperationProgress
    {
    }
}
