// Stand-in for the maker's licence validator (CodeValidator), which can't be had here.
// It refuses every serial number and every licence code: no key format is known or made,
// so the licensed device count stays 0 and no expiry is set.
namespace CodeValidator
{
    public class ProductId
    {
        public enum ProductType
        {
            Analog_Series_Netware
        }
    }

    public class ShortCodeDetails
    {
        public ProductId.ProductType ProductCode;
    }

    public static class Validator
    {
        /// <summary>The serial's details, or null when it is not valid (always, here).</summary>
        public static ShortCodeDetails ValidateSerialCode(string serialCode)
        {
            return null;
        }

        /// <summary>Whether an AuthCode row is valid, with its device count and expiry (never, here).</summary>
        public static bool ValidateAuthCode(string authCode, out int devices, out System.DateTime expiryDate)
        {
            devices = 0;
            expiryDate = System.DateTime.MinValue;
            return false;
        }
    }
}
