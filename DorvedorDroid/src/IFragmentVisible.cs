/*
 * Declares one parameterless callback, BecameVisible, for implementers to handle becoming visible.
 */
namespace Dorvedor.Droid
{
    interface IFragmentVisible
    {
        void BecameVisible();
    }
}
