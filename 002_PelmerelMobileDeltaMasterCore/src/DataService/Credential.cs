using System.Net;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
    /// <summary>
    /// User name and password for the server; ToString never shows the password.
    /// </summary>
    public class Credential
    {
        public string Username { get; }

        public string Password { get; }

        public Credential()
        {
        }

        public Credential(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public NetworkCredential ToNetworkCredential()
        {
            return new NetworkCredential(Username, Password);
        }

        public override string ToString() => Username ?? "";
    }
}
