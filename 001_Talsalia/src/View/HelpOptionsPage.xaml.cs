/*
 * A Xamarin.Forms content page whose layout comes from XAML compiled at build time; building it
 * loads that markup, then sets one navigation option.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Talsalia.Resource;
using Talsalia.ViewModel;

namespace Talsalia.View
{
    [XamlCompilation ( XamlCompilationOptions.Compile )]
    public partial class HelpOptionsPage : ContentPage
    {
        #region Конструкторы

        public HelpOptionsPage ( )
        {
            // Creates the element tree declared in the XAML, so it runs before any other setup in
            // the constructor.
            InitializeComponent ( );

            /* Указываем текст кнопки "Назад" для страниц,
             * следующих из настоящей страницы
             */

            NavigationPage.SetBackButtonTitle ( this, TalsaliaResources.BackButtonText );
        }

        #endregion
    }
}
