namespace Talsalia.Model
{
    /// <summary>
    /// One slide of the introduction shown on first start.
    /// </summary>
    public class OnBoardingPageModel
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string Image { get; set; }
    }
}
