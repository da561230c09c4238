/*
 * Carries a message filter text and a sort-direction flag for log queries.
 */
namespace FileJugglerCore.Log {
    public class LiteDbLogQueryFilter {
        public LiteDbLogQueryFilter() {
        }

        public string Message { get; set; }

        public bool OrderDescending { get; set; }
    }
}
