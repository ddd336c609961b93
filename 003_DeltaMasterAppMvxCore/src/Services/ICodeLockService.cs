/*
 * Declares a code lock with a timeout that can be renewed and checked, plus setting, matching and
 * clearing the code.
 */
using System;
using System.Threading.Tasks;

namespace DeltaMasterApp.Mvx.Core.Services
{
    public interface ICodeLockService
    {
        TimeSpan TimeOut { get; }
        void RenewTimeout();
        bool HasTimedOut();

        Task<bool> IsCodeSet();
        Task ActivateCode(string code);
        Task<bool> IsCodeMatching(string code);
        void DeactivateCode();
    }
}
