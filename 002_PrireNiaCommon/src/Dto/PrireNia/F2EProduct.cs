/*
 * Plain data holder for one product record: its id, name, type and state, inbound number, time
 * zone, billing and trial dates, and quantities.
 */
using System;

namespace PrireNia.Common.Dto.PrireNia
{
    public class F2EProduct
    {
        public Guid Id;
        public string Name;
        /// <summary>
        /// Held as text rather than as the ProductType enum declared alongside.
        /// </summary>
        public string ProductType;
        public string ProductState;
        public string InboundNumber;
        public string TimeZone;
        public DateTime CurrentBillingPeriodStart;
        public DateTime CurrentBillingPeriodEnd;
        public DateTime FreeTrialEnd;
        public int PeriodicQuantity;
        public int QuantityInbound;
        public int QuantityOutbound;
    }
}
