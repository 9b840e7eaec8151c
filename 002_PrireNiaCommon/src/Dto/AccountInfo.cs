namespace PrireNia.Common.Dto
{
    /// <summary>
    /// The account a user name signs in to.
    /// </summary>
    public class AccountInfo
    {
        public string AccountName { get; set; }
    }
}
