using System;

namespace PrireNia.Common.Dto
{
    /// <summary>
    /// A fax line of the account: its product id, name and inbound number.
    /// </summary>
    public class FaxDevice
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public long Number { get; set; }
    }
}
