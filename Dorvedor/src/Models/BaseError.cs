/*
 * Pairs a status flag with a message text; this type has no logic.
 */
namespace Dorvedor.Models
{
    public class BaseError
    {
        public bool Status;
        public string Message;
    }
}
