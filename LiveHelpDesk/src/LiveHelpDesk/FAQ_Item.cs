/*
 * Holds one FAQ entry read from the server's JSON list, plus a page number that Program assigns
 * afterwards in groups of ten.
 */
namespace LiveHelpDesk
{
    public class FAQ_Item
    {
        public int page { get; set; }
        public string UniqueId { get; set; }
        public string title { get; set; }
        public string publishdate { get; set; }
        public string text { get; set; }
        public string url { get; set; }
        public string type { get; set; }
        public string productFaqUrl { get; set; }
    }
}
