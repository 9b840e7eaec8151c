using System;

namespace PrireNia.Common.Dto
{
    /// <summary>
    /// The fax service's id of a fax and the date it was sent or received.
    /// </summary>
    public class FaxIdItem
    {
        public string Id { get; set; }

        public DateTime Date { get; set; }
    }
}
