using Microsoft.EntityFrameworkCore;
using ProjectLegolas.Abstractions.Accounts;
using ProjectLegolas.Abstractions.Journal;
using ProjectLegolas.Abstractions.Transactions;
using ProjectLegolas.XAdapter.Data;
using ProjectLegolas.XAdapter.Repositories;

// Every test starts from an empty database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectLegolas.XAdapter.Tests;

public static class Db {
    /// <summary>
    /// Set XADAPTER_CONNECTION to point the tests at a different Postgres server.
    /// </summary>
    private static readonly string Connection =
        Environment.GetEnvironmentVariable("XADAPTER_CONNECTION")
        ?? "Host=localhost;Username=postgres;Password=postgres;Database=xadapter_tests";

    /// <summary>
    /// Does not reset anything; use it to reread data an earlier context saved.
    /// </summary>
    public static LedgerDbContext Open() =>
        new(new DbContextOptionsBuilder<LedgerDbContext>().UseNpgsql(Connection).Options);

    /// <summary>
    /// Drops and recreates the schema. Tests share one database, so they cannot run in parallel.
    /// </summary>
    public static LedgerDbContext Fresh() {
        var db = Open();
        db.Database.EnsureDeleted();
        db.Database.EnsureCreated();
        return db;
    }
}

/// <summary>
/// An IGetAccountsQuery that is not a GetAccountsQuery, so the repositories apply their own filters.
/// </summary>
public class PlainQuery(IGetAccountsQuery<Models.Account> query) : IGetAccountsQuery<Models.Account> {
    public IEnumerable<Guid>? Ids => query.Ids;
    public Guid? BusinessId => query.BusinessId;
    public IEnumerable<string?>? ExternalIds => query.ExternalIds;
    public DateTime? CreatedAtGTE => query.CreatedAtGTE;
    public DateTime? CreatedAtLTE => query.CreatedAtLTE;
    public string? Query => query.Query;
    public Guid? ParentId => query.ParentId;
    public string? Number => query.Number;
    public int Offset => query.Offset;
    public int Limit => query.Limit;
}

/// <summary>
/// An IAccount of a type the repositories did not define themselves.
/// </summary>
public class OtherAccount : IAccount {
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

public record Payment(Guid Id) : ITransaction;

public record AllTransactions : IGetTransactionsQuery;

/// <summary>
/// The caller's transaction store, kept in memory; Created counts the stores made by the factory.
/// </summary>
public class MemoryTransactions : ITransactionRepository, ITransactionRepositoryFactory {
    public readonly List<ITransaction> Items = [];
    public int Created;

    public void Add<T>(T transaction) where T : class, ITransaction => Items.Add(transaction);
    public Task AddAsync<T>(T transaction) where T : class, ITransaction {
        Add(transaction);
        return Task.CompletedTask;
    }
    /// <summary>
    /// No test is expected to look up a single transaction; reaching this fails the test.
    /// </summary>
    public T Find<T>(Guid id) where T : class, ITransaction => throw new NotSupportedException();
    public Task<T> FindAsync<T>(Guid id) where T : class, ITransaction => throw new NotSupportedException();
    /// <summary>
    /// Ignores the query and returns every item of type T in insertion order.
    /// </summary>
    public T[] Get<T>(IGetTransactionsQuery query) where T : class, ITransaction => Items.OfType<T>().ToArray();
    public Task<T[]> GetAsync<T>(IGetTransactionsQuery query) where T : class, ITransaction => Task.FromResult(Get<T>(query));

    /// <summary>
    /// Every typed store wraps this same list, so additions through any of them appear here.
    /// </summary>
    public ITransactionRepository<T> Create<T>() where T : class, ITransaction {
        Created++;
        return new Typed<T>(this);
    }

    private class Typed<T>(MemoryTransactions store) : ITransactionRepository<T> where T : class, ITransaction {
        public void Add(T transaction) => store.Add(transaction);
        public Task AddAsync(T transaction) => store.AddAsync(transaction);
        public T Find(Guid id) => store.Find<T>(id);
        public Task<T> FindAsync(Guid id) => store.FindAsync<T>(id);
        public T[] Get(IGetTransactionsQuery query) => store.Get<T>(query);
        public Task<T[]> GetAsync(IGetTransactionsQuery query) => store.GetAsync<T>(query);
    }
}
