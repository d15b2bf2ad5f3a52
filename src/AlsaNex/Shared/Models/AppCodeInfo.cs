/*
 * Pairs an application code with two flags: customer application and server side.
 */
namespace AlsaNex.Shared.Models
{
    public class AppCodeInfo
    {
        public string ApplicationCode { get; set; }
        public bool IsCustomerApplication { get; set; }
        public bool IsServerSide { get; set; }
    }

}
