/*
 * Declares two shapes of transaction storage: one repository that takes the transaction type on
 * each call, and a factory yielding repositories fixed to one transaction type. JournalRepository
 * accepts either and forwards adds, lookups by id and query reads to whichever it was built with.
 */
using ProjectLegolas.Abstractions.Journal;
using ProjectLegolas.Abstractions.Transactions;

namespace ProjectLegolas.XAdapter.Repositories;

public interface ITransactionRepository {
    void Add<TTransaction>(TTransaction transaction)
        where TTransaction : class, ITransaction;
    Task AddAsync<TTransaction>(TTransaction transaction)
        where TTransaction : class, ITransaction;

    TTransaction Find<TTransaction>(Guid id)
        where TTransaction : class, ITransaction;

    Task<TTransaction> FindAsync<TTransaction>(Guid id)
        where TTransaction : class, ITransaction;

    TTransaction[] Get<TTransaction>(IGetTransactionsQuery query)
        where TTransaction : class, ITransaction;
    Task<TTransaction[]> GetAsync<TTransaction>(IGetTransactionsQuery query)
        where TTransaction : class, ITransaction;
}

/// <summary>
/// JournalRepository calls Create on every transaction operation, with that call's type argument.
/// </summary>
public interface ITransactionRepositoryFactory {
    ITransactionRepository<TTransaction> Create<TTransaction>() where TTransaction : class, ITransaction;
}
public interface ITransactionRepository<TTransaction>
where TTransaction : class, ITransaction
{
    void Add(TTransaction transaction);
    Task AddAsync(TTransaction transaction);

    TTransaction Find(Guid id);

    Task<TTransaction> FindAsync(Guid id);

    /// <summary>
    /// Returns an array, so results are fully materialized rather than streamed.
    /// </summary>
    TTransaction[] Get(IGetTransactionsQuery query);
    Task<TTransaction[]> GetAsync(IGetTransactionsQuery query);
}
