/*
 * Four icon choices; the default value 0 is Home.
 */
namespace Talsalia.Service.Dto
{
    public enum PassIcon
    {
        Home,
        Work,
        Custom1,
        Custom2
    }
}
