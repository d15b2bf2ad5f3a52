/*
 * Names the two configuration sections: application settings and connection strings.
 */
namespace AlsaNex.Shared.Services
{
    using AlsaNex.Shared.Services.Interfaces;

    public enum AppConfigurationSection
    {
        AppSettings,
        ConnectionStrings
    }
}
