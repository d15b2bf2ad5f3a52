/*
 * Contract that supplies the SMTP settings model.
 */
using AlsaNex.Shared.Models;

namespace AlsaNex.Shared.Services.Interfaces
{
    public interface ISMTPSettingService
    {
        SMTPSetting GetSMTPSetting();
    }
}
