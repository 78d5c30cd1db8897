/*
 * Lookup transactions, their search criteria with a nullable Oid, and slots, which name their
 * transaction by TransactionOid and carry a Number.
 */
namespace RentaRo.Api.Models
{
    // Lookup transaction models.
    public class TransactionLKRestModel
    {
        public int Oid { get; set; }
        public string Name { get; set; }
    }

    public class TransactionLKModelSearchCriteria
    {
        public int? Oid { get; set; }
        public string Name { get; set; }
    }

    public class SlotLKRestModel
    {
        public int Oid { get; set; }
        public int TransactionOid { get; set; }
        public int Number { get; set; }
    }
}
