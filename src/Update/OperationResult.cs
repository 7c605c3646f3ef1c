namespace Torritix.Obviria.Update
{
    /// <summary>
    ///     What a step of an update (scan, download, install) hands to the next one.
    /// </summary>
    public abstract class OperationResult
    {
    }
}
