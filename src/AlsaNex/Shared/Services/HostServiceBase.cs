/*
 * Holds the lowercased environment mode read from the variable named by the caller, empty when
 * unset, and a HybridDownloader that derived services use to build request URLs.
 */
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Setup.Shared;
using System;

namespace AlsaNex.Shared.Services
{
    public class HostServiceBase
    {
        protected readonly string AppEnv;
        protected readonly IHybridDownloader _hybridDownloader;
        public HostServiceBase(string variableName)
        {
            var modeEnv = Environment.GetEnvironmentVariable(variableName);
            AppEnv = String.IsNullOrEmpty(modeEnv) ? "" : modeEnv.ToLower();
            _hybridDownloader = new HybridDownloader();
        }  
    }
}
