namespace DeltaMasterApp.Core.Settings
{
    /// <summary>
    /// The outcome of a single-sign-on login or token refresh.
    /// </summary>
    public class AuthResult
    {
        public bool IsAuthenticated { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }
}
