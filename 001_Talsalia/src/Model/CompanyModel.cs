using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// The company that pays for a pass or a company booking, with its support contacts.
    /// </summary>
    public class CompanyModel
    {
        public long CustomerCompanyId { get; set; }
        public string CustomerCompanyName { get; set; }
        public string SupportEmail { get; set; }
        public string SupportPhone { get; set; }

        public CompanyModel()
        {
        }

        public CompanyModel(CustomerCompanyDto dto) : this()
        {
            LoadFormDto(dto);
        }

        /// <summary>
        /// True when the company gave an e-mail address or a phone number to contact.
        /// </summary>
        public bool HasSupportContact => !string.IsNullOrWhiteSpace(SupportEmail) || !string.IsNullOrWhiteSpace(SupportPhone);

        public void LoadFormDto(CustomerCompanyDto dto)
        {
            CustomerCompanyId = dto.CustomerCompanyId;
            CustomerCompanyName = dto.Name;
            SupportEmail = dto.SupportEmail;
            SupportPhone = dto.SupportPhone;
        }
    }
}
