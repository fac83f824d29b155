using Talsalia.Service.Dto;

namespace Talsalia.Service.Model
{
    /// <summary>
    /// A bank card registered to the user. An id of -1 stands for "no card".
    /// </summary>
    public class BankCard
    {
        public long BankCardInfoId { get; set; }
        public string CardNumberMask { get; set; }
        public short ExpirationDateYear { get; set; }
        public short ExpirationDateMonth { get; set; }

        public BankCard()
        {
        }

        public BankCard(BankCardDto dto) : this()
        {
            BankCardInfoId = dto.BankCardInfoId;
            CardNumberMask = dto.CardNumberMask;
            ExpirationDateYear = dto.ExpirationDateYear;
            ExpirationDateMonth = dto.ExpirationDateMonth;
        }

        /// <summary>
        /// The expiry as printed on the card, e.g. "04/27".
        /// </summary>
        public string ExpirationDateString => string.Format("{0:00}/{1:00}", ExpirationDateMonth, ExpirationDateYear % 100);

        public BankCardDto ToDto()
        {
            return new BankCardDto
            {
                BankCardInfoId = BankCardInfoId,
                CardNumberMask = CardNumberMask,
                ExpirationDateYear = ExpirationDateYear,
                ExpirationDateMonth = ExpirationDateMonth
            };
        }
    }
}
