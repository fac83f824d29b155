/*
 * Defines two document kinds; the default value 0 is TERMS_OF_SERVICE.
 */
namespace Talsalia.Service.Dto
{
    public enum TermsOfUseType
    {
        TERMS_OF_SERVICE,
        PRIVACY_POLICY
    }
}
