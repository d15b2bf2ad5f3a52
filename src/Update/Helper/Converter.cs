/*
 * Converts a text flag to a boolean, accepting TRUE, 1 or YES in any case.
 */
namespace Update.Helper
{
    /// <summary>
    /// Helping converting value
    /// </summary>
    public class Converter
    {
        public static bool StringToBoolean(string value)
        {
            bool result = false;
            // A null value throws here; "on" gives false.
            string boolValue = value.ToUpper();
            if (boolValue== "TRUE" ||boolValue=="1" || boolValue=="YES")
            {
                result = true;
            }
            return result;
        }

    }
}
