/*
 * Identifies the target page by its System.Type, not by name or instance.
 */
namespace Talsalia.Messages
{
    using System;

    public class ChangeSelectedMenuItem
    {
        public Type SelectedPageType { get; set; }
    }
}
