namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Session
{
    /// <summary>
    /// Distinguishes ordinary sessions from export sessions and from offline-download sessions.
    /// </summary>
    public enum SessionType
    {
        Common,
        Export,
        Offline
    }
}
