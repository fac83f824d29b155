/*
 * Declares one method, CloseApplication, for implementers to end the app.
 */
namespace Talsalia.Service.Interface
{
    public interface ICloseApplication
    {
        void CloseApplication();
    }
}
