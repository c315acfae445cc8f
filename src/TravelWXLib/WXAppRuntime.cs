/*
 * Keeps the last signature saved, in one static value shared by every instance.
 */
namespace TravelWXLib
{
    public class WXAppRuntime
    {
        public static string LastSignature { get; private set; }

        public void SaveSignature(string signature)
        {
            LastSignature = signature;
        }
    }
}
