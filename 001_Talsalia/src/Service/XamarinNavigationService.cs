/*
 * Maps string page keys to page types and drives Xamarin.Forms navigation with them. RegisterPage
 * fills a dictionary guarded by a lock. Every push builds a fresh page from that map through
 * Activator.CreateInstance, so a page must be registered first and needs a public parameterless
 * constructor. Pops and CurrentPageKey go the other way, turning a page's runtime type back into
 * its key. The INavigation is fetched anew through the supplied delegate on every call, so each
 * operation acts on whatever navigation the delegate returns at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Talsalia.Service.Interface;
using Talsalia.View;
using Xamarin.Forms;

namespace Talsalia.Service
{
    public class XamarinNavigationService: INavigationService
    {
        /// <summary>
        /// Holds a delegate, not an INavigation, and invokes it on each call, so the service
        /// follows the navigation current at that time.
        /// </summary>
        private readonly Func<INavigation> _navigation;
        /// <summary>
        /// Map from key to page type; every read and write below happens under a lock on this
        /// dictionary.
        /// </summary>
        private readonly IDictionary<string, Type> _pagesTypes = new Dictionary<string, Type >();

        public XamarinNavigationService(Func<INavigation> navigation)
        {
            _navigation = navigation;
        }

        /// <summary>
        /// Adds the key only when it is absent, so registering an existing key again is ignored and
        /// the first type stays. A null or empty name, or a null type, throws
        /// ArgumentNullException.
        /// </summary>
        public void RegisterPage(string pageName, Type pageType)
        {
            if (string.IsNullOrEmpty(pageName))
            {
                throw new ArgumentNullException(nameof(pageName), "PageName is not specified");
            }

            if (pageType == null)
            {
                throw new ArgumentNullException(nameof(pageType), "PageType is not specified");
            }

            // Checking and adding under one lock keeps two concurrent registrations of the same
            // key from both reaching Add, which throws on a duplicate key.
            lock (_pagesTypes)
            {
                if (!_pagesTypes.ContainsKey(pageName))
                {
                    _pagesTypes.Add(pageName, pageType);
                }
            }
        }

        /// <summary>
        /// Builds a new page for a registered key on every call, and an unknown key throws
        /// InvalidOperationException. The "as Page" cast returns null when the registered type is
        /// not a Page.
        /// </summary>
        private Page CreatePageInstance(string pageName)
        {
            Page page = null;

            if (string.IsNullOrEmpty(pageName))
            {
                throw new ArgumentNullException(nameof(pageName), "PageName is not specified");
            }

            lock (_pagesTypes)
            {
                if (_pagesTypes.ContainsKey(pageName))
                {
                    page = Activator.CreateInstance(_pagesTypes[pageName]) as Page;
                }
                else
                {
                    throw new InvalidOperationException($"Page is not registered. PageName: {pageName}");
                }
            }

            return page;
        }

        /// <summary>
        /// Unlike the dictionary lookups, this compares the argument with the end of each stacked
        /// page's full type name, not with its registered key. SingleOrDefault returns null when
        /// nothing matches and throws when two or more pages match.
        /// </summary>
        private Page FindPageInNavigationStack(string pageName)
        {
            var navigation = _navigation();
            var page = navigation.NavigationStack.SingleOrDefault(p => p.GetType().GetTypeInfo().FullName.EndsWith(pageName));
            return page;
        }
        
        /// <summary>
        /// Creates a new instance for pageName and places it beneath the page found for beforeName
        /// in the navigation stack.
        /// </summary>
        public void InsertPageBefore(string pageName, string beforeName)
        {
            var navigation = _navigation();
            navigation.InsertPageBefore(CreatePageInstance(pageName), FindPageInNavigationStack(beforeName));
        }

        /// <summary>
        /// Pops the top page and maps its type back to a registered key; the result is null when
        /// nothing was popped or the type was never registered.
        /// </summary>
        public async Task<string> PopAsync()
        {
            var nav = _navigation();
            var page = await nav.PopAsync();

            string pageKey = null;
            if (page != null)
            {
                pageKey = FindPageByType(page.GetType());
            }

            return pageKey;
        }

        /// <summary>
        /// Same as PopAsync above, passing the animation flag through.
        /// </summary>
        public async Task<string> PopAsync(bool animated)
        {
            var nav = _navigation();
            var page = await nav.PopAsync(animated);

            string pageKey = null;
            if (page != null)
            {
                pageKey = FindPageByType(page.GetType());
            }

            return pageKey;
        }

        /// <summary>
        /// Pops only when the modal stack holds a page, so with no modal shown it returns null
        /// without calling PopModalAsync.
        /// </summary>
        public async Task<string> PopModalAsync()
        {
            string pageKey = null;

            var nav = _navigation();
            if (nav.ModalStack != null && nav.ModalStack.Count > 0)
            {
                var page = await nav.PopModalAsync();

                if (page != null)
                {
                    pageKey = FindPageByType(page.GetType());
                }
            }

            return pageKey;
        }

        /// <summary>
        /// Animated variant of the guarded modal pop above, with the same null result for an empty
        /// modal stack.
        /// </summary>
        public async Task<string> PopModalAsync(bool animated)
        {
            string pageKey = null;
            
            var nav = _navigation();
            if (nav.ModalStack != null && nav.ModalStack.Count > 0)
            {
                var page = await nav.PopModalAsync(animated);

                if (page != null)
                {
                    pageKey = FindPageByType(page.GetType());
                }
            }

            return pageKey;
        }

        /// <summary>
        /// Reverse lookup from type to key. Any guards Single: if no key has this type the result
        /// is null, but if two keys were registered with the same type, Single throws
        /// InvalidOperationException.
        /// </summary>
        private string FindPageByType(Type typeOfPage)
        {
            string pageKey = null;
            lock (_pagesTypes)
            {
                if (_pagesTypes.Any(x => x.Value == typeOfPage))
                {
                    pageKey = _pagesTypes.Single(x => x.Value == typeOfPage).Key;
                }
            }

            return pageKey;
        }

        public async Task PopToRootAsync()
        {
            var nav = _navigation();
            await nav.PopToRootAsync();
        }

        public async Task PopToRootAsync(bool animated)
        {
            var nav = _navigation();
            await nav.PopToRootAsync(animated);
        }

        /// <summary>
        /// The page is created before the push, so an unregistered key throws before the navigation
        /// stack changes.
        /// </summary>
        public async Task PushAsync(string pageName)
        {
            var nav = _navigation();
            await nav.PushAsync(CreatePageInstance(pageName));
        }

        public async Task PushAsync(string pageName, bool animated)
        {
            var nav = _navigation();
            await nav.PushAsync(CreatePageInstance(pageName), animated);
        }

        /// <summary>
        /// Each push makes a new page instance, even when a page of that type is already on a
        /// stack.
        /// </summary>
        public async Task PushModalAsync(string pageName)
        {
            var nav = _navigation();
            await nav.PushModalAsync(CreatePageInstance(pageName));               
        }

        public async Task PushModalAsync(string pageName, bool animated)
        {
            var nav = _navigation();
            await nav.PushModalAsync(CreatePageInstance(pageName), animated);      
        }

        /// <summary>
        /// Pushes the page modally inside a new TalsaliaNavigationPage instead of on its own.
        /// </summary>
        public async Task PushModalAndWrapAsync(string pageName)
        {
            var nav = _navigation();
            // The wrapper, not the created page, becomes the modal stack entry, so PopModalAsync
            // maps the wrapper's type, which gives null unless that type is registered.
            var navPage = new TalsaliaNavigationPage(CreatePageInstance(pageName));
            await nav.PushModalAsync(navPage);   
        }

        public async Task PushModalAndWrapAsync(string pageName, bool animated)
        {
            var nav = _navigation();
            var navPage = new TalsaliaNavigationPage(CreatePageInstance(pageName));
            await nav.PushModalAsync(navPage, animated);
        }

        /// <summary>
        /// Does nothing when no stacked page's full type name ends with pageName; more than one
        /// match throws from FindPageInNavigationStack.
        /// </summary>
        public void RemovePage(string pageName)
        {
            var nav = _navigation();
            var page = FindPageInNavigationStack(pageName);

            if (page != null)
            {
                nav.RemovePage(page);
            }
        }

        /// <summary>
        /// Key of the page on top: the top modal page if any modal is open, otherwise the top of
        /// the navigation stack. A NavigationPage found there is unwrapped to its CurrentPage
        /// first, so a wrapped modal reports the key of its inner page. Null when both stacks are
        /// empty or the type is unregistered.
        /// </summary>
        public string CurrentPageKey
        {
            get
            {
                string pageKey = null;

                var nav = _navigation();
                var page = nav.ModalStack.LastOrDefault();
                if (page != null)
                {
                    if (page is NavigationPage)
                    {
                        page = ((NavigationPage)page).CurrentPage;
                    }
                    pageKey = FindPageByType(page.GetType());
                }
                else
                {
                    page = nav.NavigationStack.LastOrDefault();
                    if (page != null)
                    {
                        if (page is NavigationPage)
                        {
                            page = ((NavigationPage)page).CurrentPage;
                        }
                        pageKey = FindPageByType(page.GetType());
                    }
                }

                return pageKey;
            }
        }

        /// <summary>
        /// Inserts the new page under the current bottom page, then pops everything above it
        /// without animation. For example, stack [A, B, C] becomes [X, A, B, C] and then [X].
        /// First() throws when the navigation stack is empty.
        /// </summary>
        public async Task ShowPageAsRootAsync(string pageName)
        {
            var newRootPage = CreatePageInstance(pageName);
            var nav = _navigation();
            nav.InsertPageBefore(newRootPage, nav.NavigationStack.First());
            await nav.PopToRootAsync(false);
        }

        /// <summary>
        /// True with two or more pages, for example a root plus one pushed page; a root alone gives
        /// false.
        /// </summary>
        public bool CanGoBack => _navigation().NavigationStack.Count > 1;

        /// <summary>
        /// True while at least one modal page is shown.
        /// </summary>
        public bool CanCloseModal =>  _navigation().ModalStack.Count > 0;

        /// <summary>
        /// Compares pageName with the short Type.Name of the top modal page, unwrapped from a
        /// NavigationPage. This differs from the registered keys and from the full-name suffix
        /// match used by FindPageInNavigationStack. Returns false when no modal is open.
        /// </summary>
        public bool IsModal(string pageName)
        {
            var isModal = false;

            var nav = _navigation();
            if (nav.ModalStack.Count > 0)
            {
                var page = nav.ModalStack.LastOrDefault();
                if (page != null)
                {
                    if (page is NavigationPage)
                    {
                        page = ((NavigationPage)page).CurrentPage;
                    }

                    if (page.GetType().Name == pageName)
                    {
                        isModal = true;
                    }
                }
            }

            return isModal;
        }
    }
}
