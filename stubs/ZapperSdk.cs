// STAND-IN for Zapper's SDK, which is not to be had here: only the members that the Zapper module calls.
namespace Zapper
{
    public class Setup
    {
        //THIS STAND-IN STARTS NO LISTENER, SO THERE IS NOTHING TO RELEASE
        public static void Uninitialize()
        {
        }
    }
}

namespace Zapper.QRCode.Enums
{
    //ISO 4217 CODES
    public enum Currency
    {
        ZAR = 710,
        USD = 840,
        GBP = 826,
        EUR = 978
    }
}
