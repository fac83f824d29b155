/*
 * Debounces search input: each text change waits 500 ms, and the search bar's SearchCommand runs
 * with the new text only if the text stayed unchanged during that wait.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Talsalia.View
{
   public partial class LicensePlateCountryPickerPage : BindableContentPage
   {
      public LicensePlateCountryPickerPage()
      {
         InitializeComponent();

         Search.TextChanged += Search_TextChangedAsync;
      }

      async void Search_TextChangedAsync(object sender, TextChangedEventArgs e)
      {
         var searchBar = (SearchBar)sender;

         //Breifly delay text change event
         var stillTyping = await HasTextChangedInDelay();

         if (!stillTyping)
         {
            if (searchBar?.SearchCommand != null && searchBar.SearchCommand.CanExecute(e.NewTextValue))
               searchBar.SearchCommand.Execute(e.NewTextValue);
         }

         async Task<bool> HasTextChangedInDelay()
         {
            string txt = searchBar.Text;
            await Task.Delay(500);
            // Typing "ab" then "abc" within 500 ms makes the first wait see a change and skip, so
            // only "abc" reaches the command.
            return txt != searchBar.Text;
         }
      }
   }
}
