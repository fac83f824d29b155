/*
 * Abstracts reading the current and device-default cultures and setting a new culture.
 */
using System.Globalization;

namespace Talsalia.Service.Interface
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        CultureInfo GetDeviceDefaultCultureInfo();
        
        void SetCultureInfoLocale(CultureInfo newCultureInfo);
    }
}
