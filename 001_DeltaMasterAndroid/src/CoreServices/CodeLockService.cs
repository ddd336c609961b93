/*
 * Keeps a three-minute inactivity timer in memory and a single lock code in SecureStorage under a
 * fixed key.
 */
using System;
using System.Threading.Tasks;
using DeltaMasterApp.Mvx.Core.Services;
using Xamarin.Essentials;

namespace DeltaMaster.Android.CoreServices
{
    public class CodeLockService : ICodeLockService
    {
        public TimeSpan TimeOut { get; }
        private const string CodeKey = "code";
        private DateTime? _lastActivityTimestamp;

        public CodeLockService()
        {
            TimeOut = TimeSpan.FromMinutes(value: 3);
            _lastActivityTimestamp = null;
        }

        public void RenewTimeout()
        {
            _lastActivityTimestamp = DateTime.UtcNow;
        }

        public bool HasTimedOut()
        {
            // Timed out when never renewed, when more than three minutes have passed (renewed at
            // 12:00:00, true at 12:03:01), or when the clock now reads earlier than the stamp.
            return !_lastActivityTimestamp.HasValue || _lastActivityTimestamp.Value + TimeOut < DateTime.UtcNow
                || DateTime.UtcNow < _lastActivityTimestamp.Value;
        }

        public async Task<bool> IsCodeSet()
        {
            return await SecureStorage.GetAsync(CodeKey) != null;
        }

        public async Task ActivateCode(string code)
        {
            // Null or empty codes are ignored, which leaves any stored code in place.
            if (!string.IsNullOrEmpty(code))
                await SecureStorage.SetAsync(CodeKey, code);
        }

        public async Task<bool> IsCodeMatching(string code)
        {
            // With no stored code, only a null argument matches.
            return await SecureStorage.GetAsync(CodeKey) == code;
        }

        public void DeactivateCode()
        {
            SecureStorage.Remove(CodeKey);
        }
    }
}
