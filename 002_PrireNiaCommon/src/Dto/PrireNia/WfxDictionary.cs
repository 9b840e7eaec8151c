/*
 * Enumerations for product state, product type and time zone names; as the first members, OK and
 * None are the default (zero) values.
 */
namespace PrireNia.Common.Dto.PrireNia
{
    public enum ProductState
    {
        OK,
        OK_Cancelled,
        Suspended,
        Closed,
    }

    public enum ProductType
    {
        None,
        FaxForward,
        FaxToEmail,
        BroadcastFax,
        FaxRelay,
    }

    public enum TimeZoneName
    {
        Pacific,
        Mountain,
        Central,
        Eastern,
        Atlantic,
        Hawaii,
        Alaska,
        UTC,
    }
}
