// Stores two accounts and a transaction's journal entries in PostgreSQL, then reads them back through
// a new context. The connection string comes from the first argument or XADAPTER_CONNECTION.
using Melrinix.X.Common.Infrastructure.EFCoreAdapter;
using Microsoft.EntityFrameworkCore;
using ProjectLegolas.Abstractions.Journal;
using ProjectLegolas.Abstractions.Transactions;
using ProjectLegolas.XAdapter.Data;
using ProjectLegolas.XAdapter.DTOs;
using ProjectLegolas.XAdapter.Entities;
using ProjectLegolas.XAdapter.Models;
using ProjectLegolas.XAdapter.Repositories;

var connection = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("XADAPTER_CONNECTION")
    ?? "Host=localhost;Username=postgres;Password=postgres;Database=xadapter_example";
var options = new DbContextOptionsBuilder<LedgerDbContext>().UseNpgsql(connection).Options;
var store = new TransactionStore();
var business = Guid.NewGuid();
var sale = new Sale(Guid.NewGuid());

using (var db = new LedgerDbContext(options)) {
    db.Database.EnsureCreated();
    var accessor = new EFCoreDataAccessor(db);
    var cash = new Account { BusinessId = business, Number = "1000", Name = "Cash", Debits = "{\"USD\": 250}" };
    new AccountRepository(accessor).Add(cash);
    await new AccountRepository<Account, AccountEntity>(accessor).AddAsync(new Account {
        BusinessId = business, ParentId = cash.Id, Number = "4000", Name = "Sales", Credits = "{\"USD\": 250}",
    });
    var journal = new JournalRepository(accessor, store);
    await journal.AppendAsync(sale, [
        new JournalEntryEntity { Id = Guid.NewGuid(), TransactionId = sale.Id },
        new JournalEntryEntity { Id = Guid.NewGuid(), TransactionId = sale.Id },
    ]);
    Console.WriteLine($"stored {await journal.SaveChangesAsync()} rows");
}

using (var db = new LedgerDbContext(options)) {
    var accessor = new EFCoreDataAccessor(db);
    var accounts = new AccountRepository<Account, AccountEntity>(accessor);
    foreach (var account in accounts.Get(new GetAccountsQuery<AccountEntity, Account> { BusinessId = business, Limit = 10 }))
        Console.WriteLine($"account {account.Number} {account.Name}: debits {account.Debits ?? "-"}, credits {account.Credits ?? "-"}");
    Console.WriteLine($"highest number: {accounts.GetMaxNumber(business)}");
    var journal = new JournalRepository(accessor, store);
    foreach (var entry in journal.GetOfTransaction(sale.Id))
        Console.WriteLine($"journal entry {entry.Id} of transaction {entry.TransactionId}");
    Console.WriteLine($"transactions in the store: {journal.GetTransactions<Sale>(new AllSales()).Length}");
}

record Sale(Guid Id) : ITransaction;

record AllSales : IGetTransactionsQuery;

/// <summary>
/// The caller's transaction store, kept in memory.
/// </summary>
class TransactionStore : ITransactionRepository {
    private readonly List<ITransaction> items = [];

    public void Add<T>(T transaction) where T : class, ITransaction => items.Add(transaction);
    public Task AddAsync<T>(T transaction) where T : class, ITransaction {
        Add(transaction);
        return Task.CompletedTask;
    }
    public T Find<T>(Guid id) where T : class, ITransaction => throw new NotSupportedException();
    public Task<T> FindAsync<T>(Guid id) where T : class, ITransaction => throw new NotSupportedException();
    public T[] Get<T>(IGetTransactionsQuery query) where T : class, ITransaction => items.OfType<T>().ToArray();
    public Task<T[]> GetAsync<T>(IGetTransactionsQuery query) where T : class, ITransaction => Task.FromResult(Get<T>(query));
}
