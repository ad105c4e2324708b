namespace ProjectLegolas.Abstractions.Accounts;

public interface IAccount {
    Guid Id { get; set; }
    Guid BusinessId { get; set; }
    string? ExternalId { get; set; }
    Guid? ParentId { get; set; }
    string Name { get; set; }
    string Number { get; set; }
    bool IsDeleted { get; set; }
    DateTime CreatedAt { get; set; }
    string? Debits { get; set; }
    string? Credits { get; set; }
}

/// <summary>
/// A null filter is not applied. Offset and Limit page the sorted result.
/// </summary>
public interface IGetAccountsQuery<TAccount> where TAccount : class, IAccount {
    IEnumerable<Guid>? Ids { get; }
    Guid? BusinessId { get; }
    IEnumerable<string?>? ExternalIds { get; }
    DateTime? CreatedAtGTE { get; }
    DateTime? CreatedAtLTE { get; }
    string? Query { get; }
    Guid? ParentId { get; }
    string? Number { get; }
    int Offset { get; }
    int Limit { get; }
}

public interface IAccountRepository {
    int SaveChanges();
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    void Add<TAccount>(TAccount account) where TAccount : class, IAccount;
    Task AddAsync<TAccount>(TAccount account) where TAccount : class, IAccount;
    TAccount? Find<TAccount>(Guid id) where TAccount : class, IAccount;
    Task<TAccount?> FindAsync<TAccount>(Guid id) where TAccount : class, IAccount;
    TAccount[] Get<TAccount>(IGetAccountsQuery<TAccount> query) where TAccount : class, IAccount;
    Task<TAccount[]> GetAsync<TAccount>(IGetAccountsQuery<TAccount> query) where TAccount : class, IAccount;
    TAccount[] Get<TAccount>(IEnumerable<Guid> ids) where TAccount : class, IAccount;
    Task<TAccount[]> GetAsync<TAccount>(IEnumerable<Guid> ids) where TAccount : class, IAccount;
    IAccount[] Get(IEnumerable<Guid> ids);
    Task<IAccount[]> GetAsync(IEnumerable<Guid> ids);
    void Update<TAccount>(TAccount account) where TAccount : class, IAccount;
    Task UpdateAsync<TAccount>(TAccount account) where TAccount : class, IAccount;
    void UpdateRange<TAccount>(IEnumerable<TAccount> accounts) where TAccount : class, IAccount;
    Task UpdateRangeAsync<TAccount>(IEnumerable<TAccount> accounts) where TAccount : class, IAccount;
    string? GetMaxNumber<TAccount>() where TAccount : class, IAccount;
    Task<string?> GetMaxNumberAsync<TAccount>() where TAccount : class, IAccount;
}

public interface IAccountRepository<TAccount> where TAccount : class, IAccount {
    TAccount[] Get(IGetAccountsQuery<TAccount> query);
    TAccount[] Get(IEnumerable<Guid> ids);
    Task<TAccount[]> GetAsync(IGetAccountsQuery<TAccount> query);
    Task<TAccount[]> GetAsync(IEnumerable<Guid> ids);
    string? GetMaxNumber(Guid? businessId = null);
    Task<string?> GetMaxNumberAsync(Guid? businessId = null);
    void Add(TAccount account);
    Task AddAsync(TAccount account);
    void Update(TAccount account);
    Task UpdateAsync(TAccount account);
    void UpdateRange(IEnumerable<TAccount> accounts);
    Task UpdateRangeAsync(IEnumerable<TAccount> accounts);
    TAccount? Find(Guid id);
    Task<TAccount?> FindAsync(Guid id);
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
