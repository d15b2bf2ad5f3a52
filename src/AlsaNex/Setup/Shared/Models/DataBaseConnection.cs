/*
 * Pairs a database name with the name of its connection entry.
 */
namespace AlsaNex.Setup.Shared.Models
{
    public class DataBaseConnection
    {
        public string DataBaseName { get; set; }
        public string ConnectionName { get; set; }
    }
}
