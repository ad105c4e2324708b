using ProjectLegolas.Abstractions.Transactions;

namespace ProjectLegolas.Abstractions.Journal;

/// <summary>
/// Handed on to the transaction store, which decides what it selects.
/// </summary>
public interface IGetTransactionsQuery { }

public interface IJournalRepository {
    TTransaction[] GetTransactions<TTransaction>(IGetTransactionsQuery query)
        where TTransaction : class, ITransaction;
    Task<TTransaction[]> GetTransactionsAsync<TTransaction>(IGetTransactionsQuery query)
        where TTransaction : class, ITransaction;
}
