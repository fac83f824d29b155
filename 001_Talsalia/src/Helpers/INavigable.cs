/*
 * Declares a pair of calls, Activate and Deactivate, that every implementer must provide.
 */
namespace Talsalia.Helpers
{
    public interface INavigable
    {
        void Activate();

        void Deactivate();
    }
}
