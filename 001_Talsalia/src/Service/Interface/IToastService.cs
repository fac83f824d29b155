/*
 * Abstracts showing a short text message through a single Show method.
 */
namespace Talsalia.Service.Interface
{
    public interface IToastService
    {
        void Show(string message);
    }
}
