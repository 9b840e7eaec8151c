/*
 * Shared constants: a REST base address, a negative free-space sentinel, a 500 MiB
 * (524,288,000-byte) minimum, a byte-to-gigabyte factor and a default file name template.
 */
namespace PrireNia.Common
{
    public static class Constants
    {
        public const string PrireNiaApiBaseUri = "https://api.faxprovider.example/REST";

        public const long UnknownFreeSpace = -1024 * 1024 * 1024;
        public const long MinFreeSpace = 500 * 1024 * 1024;

        public const double ByteToGigabyte = 1.0 / (1024 * 1024 * 1024);

        public const string DefaultFileNameTemplate = "Inbound-{ToNumber}-{Date}-{Time}";
    }
}
