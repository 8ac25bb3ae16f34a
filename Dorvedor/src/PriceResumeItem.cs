/*
 * Cost breakdown: monthly amount, deposit, service fee and total.
 */
namespace Dorvedor
{
    public class PriceResumeItem
    {
        public double Monthly;
        public double Deposit;
        public double ServiceFee;
        public double Total;
    }
}
