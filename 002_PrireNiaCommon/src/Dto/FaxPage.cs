namespace PrireNia.Common.Dto
{
    /// <summary>
    /// One downloaded file of a fax, in the format it was asked in.
    /// </summary>
    public class FaxPage
    {
        public byte[] Bytes { get; set; }

        public FaxFormat Format { get; set; }
    }
}
