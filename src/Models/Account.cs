using ProjectLegolas.Abstractions.Accounts;

namespace ProjectLegolas.XAdapter.Models;

public class Account : IAccount {
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid BusinessId { get; set; }
    public string? ExternalId { get; set; }
    public Guid? ParentId { get; set; }
    public string Name { get; set; } = "";
    public string Number { get; set; } = "";
    public bool IsDeleted { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string? Debits { get; set; }
    public string? Credits { get; set; }
}
