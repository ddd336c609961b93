/*
 * Sign-in contract: Login and RefreshToken yield an AuthResult for an auth URI, and
 * ProcessResponse takes a returned URI.
 */
using System;
using System.Threading.Tasks;
using DeltaMasterApp.Core.Settings;

namespace DeltaMasterApp.Core.Services
{
    public interface IAuthService
    {
        event EventHandler ProcessCompleted;
        bool UsesNativeUi { get; }
        Task<AuthResult> Login(string authUri);
        Task<AuthResult> RefreshToken(string authUri, string refreshToken);

        void ProcessResponse(Uri uri);
    }
}
