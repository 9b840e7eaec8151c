/*
 * Result of a finished resync: last check date and fax count.
 */
using System;

namespace PrireNia.Common.Dto
{
    public class ResyncFinishedData
    {
        public DateTime LastCheckDate { get; set; }

        public int FaxCount { get; set; }
    }
}
