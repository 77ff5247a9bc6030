namespace Common.Core.Model
{
    /// <summary>
    /// An attachment file fetched for opening (server method GETATTACHMENT); only
    /// AttachmentHelper.Open consumes it.
    /// </summary>
    public class AttachmentTempFile
    {
    }
}
