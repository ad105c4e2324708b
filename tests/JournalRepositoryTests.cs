using Melrinix.X.Common.Infrastructure.EFCoreAdapter;
using ProjectLegolas.XAdapter.Entities;
using ProjectLegolas.XAdapter.Exceptions;
using ProjectLegolas.XAdapter.Repositories;

namespace ProjectLegolas.XAdapter.Tests;

public class JournalRepositoryTests {
    /// <summary>
    /// Each entry gets a new Id and points at the given payment, so all count entries belong to
    /// that one transaction.
    /// </summary>
    private static JournalEntryEntity[] Entries(Payment payment, int count) =>
        Enumerable.Range(0, count).Select(_ => new JournalEntryEntity { Id = Guid.NewGuid(), TransactionId = payment.Id }).ToArray();

    /// <summary>
    /// The same jobs run through a transaction store handed in, or through a factory's store.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task AppendsAndReadsEntriesAndTransactions(bool factory) {
        var store = new MemoryTransactions();
        Payment first = new(Guid.NewGuid()), second = new(Guid.NewGuid());
        using (var db = Db.Fresh()) {
            var journal = factory
                ? new JournalRepository(new EFCoreDataAccessor(db), (ITransactionRepositoryFactory)store)
                : new JournalRepository(new EFCoreDataAccessor(db), (ITransactionRepository)store);
            journal.Append(first, Entries(first, 2));
            await journal.AppendAsync(second, Entries(second, 1));
            // Two entries plus one make three; the payments go to the in-memory store, so only
            // entries are expected in the count.
            Assert.Equal(3, await journal.SaveChangesAsync());
            // Payment is a record, so this compares by Id, in the order the store received them.
            Assert.Equal([first, second], journal.GetTransactions<Payment>(new AllTransactions()));
            Assert.Equal([first, second], await journal.GetTransactionsAsync<Payment>(new AllTransactions()));
        }
        // Four calls reach the transaction store, and each is expected to build a fresh one from
        // the factory; a store passed in directly never triggers Create.
        Assert.Equal(factory ? 4 : 0, store.Created);

        // Open, not Fresh, so the rows saved above survive and are read back through a new
        // context.
        using (var db = Db.Open()) {
            var journal = new JournalRepository(new EFCoreDataAccessor(db), (ITransactionRepository)store);
            Assert.Equal(2, journal.GetOfTransaction(first.Id).Length);
            Assert.Equal(second.Id, Assert.Single(await journal.GetOfTransactionAsync(second.Id)).TransactionId);
            // An unknown transaction yields an empty array, not null or an exception.
            Assert.Empty(journal.GetOfTransaction(Guid.NewGuid()));
            Assert.Empty(await journal.GetOfTransactionAsync(Guid.NewGuid()));
        }
    }

    [Fact]
    public async Task ThrowsWithoutStoreOrFactory() {
        using var db = Db.Fresh();
        // Casting null selects the store constructor, leaving neither a store nor a factory.
        var journal = new JournalRepository(new EFCoreDataAccessor(db), (ITransactionRepository)null!);
        var payment = new Payment(Guid.NewGuid());
        Assert.Throws<WtfException>(() => journal.Append(payment, Entries(payment, 1)));
        await Assert.ThrowsAsync<WtfException>(() => journal.AppendAsync(payment, Entries(payment, 1)));
        Assert.Throws<WtfException>(() => journal.GetTransactions<Payment>(new AllTransactions()));
        await Assert.ThrowsAsync<WtfException>(() => journal.GetTransactionsAsync<Payment>(new AllTransactions()));
    }
}
