/*
 * Pairs a storage device name with its free space as a long.
 */
namespace PrireNia.Common.Dto
{
    public class StorageDeviceData
    {
        public string Name { get; set; }

        public long FreeSpace { get; set; }
    }
}
