/*
 * Reply model whose value wraps a single ProfileInfo under profile.
 */
using Common;

namespace Dorvedor.CloudModels
{
    public class Profile : BaseCloudModel
    {
        public ProfileValue value;
    }

    public class ProfileValue
    {
        public ProfileInfo profile;
    }
}
