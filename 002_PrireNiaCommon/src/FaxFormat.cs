/*
 * Formats for fax files; Pdf, listed first, is the default value.
 */
namespace PrireNia.Common
{
    public enum FaxFormat
    {
        Pdf,
        Tiff,
        Jpeg,
        Png,
        Gif,
    }
}
