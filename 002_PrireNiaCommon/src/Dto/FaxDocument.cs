namespace PrireNia.Common.Dto
{
    /// <summary>
    /// A fax in the account's list, named by its id and date.
    /// </summary>
    public class FaxDocument
    {
        public FaxIdItem ItemId { get; set; }
    }
}
