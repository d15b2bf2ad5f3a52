/*
 * Builds a Log over the concrete hosting system and file operations.
 */
namespace AlsaNex.Shared.Services.Log
{
    public class LogFactory
    {
        public static ILog Create(string logFilePath)
        {
            return new Log(new HostingSystem(), new FileOperation(), logFilePath);

        }
    }
}
