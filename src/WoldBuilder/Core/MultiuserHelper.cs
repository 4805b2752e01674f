/*
 * Three shared string constants for multiuser enable, address and port.
 */
namespace WoldBuilder.Core
{
    public static class MultiuserHelper
    {
        public const string MULTIUSER_ENABLE = "MultiuserEnable";
        public const string MULTIUSER_ADDRESS = "MultiuserAddress";
        public const string MULTIUSER_PORT = "MultiuserPort";
    }
}
