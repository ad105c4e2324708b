using ProjectLegolas.Abstractions.Accounts;

namespace ProjectLegolas.XAdapter.Entities;

/// <summary>
/// Serial is numbered by the database on insert and never written by an update (Configs/AccountConfig.cs).
/// Debits and Credits hold JSON text in jsonb columns.
/// </summary>
public class AccountEntity {
    public Guid Id { get; set; }
    public long Serial { get; set; }
    public Guid BusinessId { get; set; }
    public string? ExternalId { get; set; }
    public Guid? ParentId { get; set; }
    public string Name { get; set; } = "";
    public string Number { get; set; } = "";
    public bool IsDeleted { get; set; }
    public DateTime CreatedAt { get; set; }
    public string? Debits { get; set; }
    public string? Credits { get; set; }

    public void Map(IAccount account) {
        Id = account.Id;
        BusinessId = account.BusinessId;
        ExternalId = account.ExternalId;
        ParentId = account.ParentId;
        Name = account.Name;
        Number = account.Number;
        IsDeleted = account.IsDeleted;
        CreatedAt = account.CreatedAt;
        Debits = account.Debits;
        Credits = account.Credits;
    }

    /// <summary>
    /// TAccount needs a public parameterless constructor.
    /// </summary>
    public TAccount ToModel<TAccount>() where TAccount : class, IAccount {
        var model = Activator.CreateInstance<TAccount>();
        model.Id = Id;
        model.BusinessId = BusinessId;
        model.ExternalId = ExternalId;
        model.ParentId = ParentId;
        model.Name = Name;
        model.Number = Number;
        model.IsDeleted = IsDeleted;
        model.CreatedAt = CreatedAt;
        model.Debits = Debits;
        model.Credits = Credits;
        return model;
    }
}
