/*
 * Contract for configuring a web server from a ServiceDataConfig, removing its URL ACL, and
 * updating a config file, with progress callbacks.
 */
using AlsaNex.Setup.Shared.Models;
using System;

namespace AlsaNex.Shared.Services.Interfaces
{
    public interface IWebServerConfigurator
    {
        void Configure(ServiceDataConfig srvData, Action progressCallback);
        void DeleteUrlAcl(ServiceDataConfig srvData, Action progressCallback);
        void UpdateConfig(string filePath, ServiceDataConfig srvData);
    }
}
