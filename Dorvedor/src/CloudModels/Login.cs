/*
 * Reply model whose value is a Token, beside an error message and code.
 */
using Common;

namespace Dorvedor.CloudModels
{
    public class Login : BaseCloudModel
    {
        public Token value;
        public string error_message;
        public string error_code;
    }
}
