/*
 * Declares a single asynchronous call that returns version information as a VersionInfoDto.
 */
using System.Threading.Tasks;
using Talsalia.Service.Dto;

namespace Talsalia.Service.Interface
{
    public interface IVersionCheck
    {
        Task<VersionInfoDto> CheckVersionAsync();
    }
}
