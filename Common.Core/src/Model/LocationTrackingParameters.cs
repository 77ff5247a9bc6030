namespace Common.Core.Model
{
    /// <summary>
    /// Location tracking settings the server returns for this device at start. The apps only pass
    /// it on in the LocationTrackingParametersReceived message; nothing reads its content yet.
    /// </summary>
    public class LocationTrackingParameters
    {
    }
}
