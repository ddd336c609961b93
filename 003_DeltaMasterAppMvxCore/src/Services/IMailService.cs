/*
 * Declares sending the app log as an email attachment.
 */
namespace DeltaMasterApp.Mvx.Core.Services
{
    public interface IMailService
    {
        void SendLogAsEmailAttachment();
    }
}
