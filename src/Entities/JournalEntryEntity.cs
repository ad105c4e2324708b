namespace ProjectLegolas.XAdapter.Entities;

public class JournalEntryEntity {
    public Guid Id { get; set; }
    public Guid TransactionId { get; set; }
}
