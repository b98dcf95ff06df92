/*
 * Holds the recording's header as one free-text string.
 */
namespace ComtradeService.Models
{
    public class Header
    {
        public string Text { get; set; }
    }
}
