/*
 * Login token type; adds nothing to BaseTokenModel.
 */
using Common;

namespace Dorvedor
{
    public class Token : BaseTokenModel { }
}
