/*
 * Progress of a resync as total and processed counts.
 */
namespace PrireNia.Common.Dto
{
    public class ResyncProgressData
    {
        public int Total { get; set; }

        public int Processed { get; set; }
    }
}
