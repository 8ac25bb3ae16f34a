/*
 * Reply model whose value holds one price breakdown, kept as doubles for total, property, security
 * deposit and service fee.
 */
using Common;

namespace Dorvedor.CloudModels
{
    public class ServiceSummary : BaseCloudModel
    {
        public ServiceValue value;
    }

    public class ServiceValue
    {
        public PriceInfo service_cost;
    }
    public class PriceInfo
    {
        public double total;
        public double property;
        public double security_deposit;
        public double service_fee;
    }
}
