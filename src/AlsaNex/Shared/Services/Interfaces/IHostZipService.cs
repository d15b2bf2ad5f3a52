/*
 * Contract for extracting files into an application directory, with callbacks before and after
 * progress.
 */
using System;

namespace AlsaNex.Shared.Services.Interfaces
{
    public interface IHostZipService
    {
        bool ExtractFiles(string directory, string appDir, Action beforeProgressCallback, Action afterProgressCallback);
    }
}
