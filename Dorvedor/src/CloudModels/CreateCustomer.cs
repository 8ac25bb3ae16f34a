/*
 * Reply model with a client token under value, beside an error message and code.
 */
using Common;

namespace Dorvedor.CloudModels
{
    public class PaymentToken : BaseCloudModel
    {
        public string error_message;
        public string error_code;
        public PaymentTokenValue value;
    }

    public class PaymentTokenValue
    {
        public string client_token;
    }

}
