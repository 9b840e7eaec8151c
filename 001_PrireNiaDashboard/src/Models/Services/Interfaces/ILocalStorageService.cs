/*
 * Contract for locally stored user data: the saved user name, support and help links, and the
 * inherited lock screen settings, which it can also write. It also stores a PIN as a SecureString
 * and reads ad HTML.
 */
using System.Security;

namespace PrireNia.Dashboard.Models.Services.Interfaces
{
    public interface ILocalStorageService: ILockScreenSettings
    {
        string UserName { get; }
        string EmailSupportAddress { get; }
        string UserGuideUrl { get; }
        string FaqUrl { get; }

        void WriteUserName(string userName);
        void ClearUserName();
        void WriteLockScreenEnabled(bool enabled);
        void WriteLockScreenDelay(int delay);

        void WritePin(SecureString pin);

        string ReadAdHtml();
    }
}
