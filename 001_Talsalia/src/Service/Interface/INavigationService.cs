/*
 * Declares navigation in which pages are named by string keys, covering push, pop, insert, remove,
 * pop-to-root and root replacement. Modal and non-modal navigation have separate methods, and most
 * of them have an overload without the animated flag. The pop methods return a string, and the
 * read-only properties expose the current key and whether going back or closing a modal is
 * possible.
 */
using System.Threading.Tasks;

namespace Talsalia.Service.Interface
{
    public interface INavigationService
    {
        void InsertPageBefore(string pageName, string beforeName);
        Task<string> PopAsync();
        Task<string> PopAsync(bool animated);
        Task<string> PopModalAsync();
        Task<string> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(string pageName);
        Task PushAsync(string pageName, bool animated);
        Task PushModalAsync(string pageName);
        Task PushModalAndWrapAsync(string pageName);
        Task PushModalAsync(string pageName, bool animated);
        Task PushModalAndWrapAsync(string pageName, bool animated);
        void RemovePage(string pageName);

        string CurrentPageKey { get; }

        Task ShowPageAsRootAsync(string pageName);

        bool CanGoBack { get; }

        bool CanCloseModal { get; }

        bool IsModal(string pageName);
    }
}
