/*
 * Stores journal entries alongside their transaction and reads entries back by transaction id.
 * Entry work goes through the data accessor inherited from CRRepository. Transaction work goes
 * either to a shared ITransactionRepository or to one created per call by an
 * ITransactionRepositoryFactory, depending on the constructor used. Each method that touches
 * transactions checks that one of the two is present before using it.
 */
using Microsoft.EntityFrameworkCore;
using Melrinix.X.Common.Infrastructure.Data;
using Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;
using ProjectLegolas.Abstractions.Journal;
using ProjectLegolas.Abstractions.Transactions;
using ProjectLegolas.XAdapter.Data;
using ProjectLegolas.XAdapter.Entities;
using ProjectLegolas.XAdapter.Exceptions;

namespace ProjectLegolas.XAdapter.Repositories;
public class JournalRepository(
    IDataAccessor dataAccessor,
    ITransactionRepository transactionRepository
) : CRRepository<JournalEntryEntity, Guid>(dataAccessor), IJournalRepository {
    protected readonly ITransactionRepository TransactionRepository = transactionRepository;
    /// <summary>
    /// Only assigned by the factory constructor; when the primary constructor is used it stays
    /// null.
    /// </summary>
    protected readonly ITransactionRepositoryFactory TransactionRepositoryFactory;

    /// <summary>
    /// Chains to the primary constructor with a null repository, so the factory becomes the sole
    /// transaction source.
    /// </summary>
    public JournalRepository(
        IDataAccessor dataAccessor,
        ITransactionRepositoryFactory transactionRepositoryFactory
    ) : this(dataAccessor, transactionRepository: null!) {
        TransactionRepositoryFactory = transactionRepositoryFactory;
    }

    public virtual void Append<TTransaction>(
        TTransaction transaction,
        IEnumerable<JournalEntryEntity> entries
    ) where TTransaction : class, ITransaction {
        DataAccessor.GetDataQuery<JournalEntryEntity, Guid>().AddRange(entries);
        if (TransactionRepository == null && TransactionRepositoryFactory == null)
            throw new WtfException();
        // A set repository takes precedence; the factory is consulted only when the repository is
        // null, creating a repository typed for TTransaction on each call.
        if (TransactionRepository is null)
            TransactionRepositoryFactory.Create<TTransaction>().Add(transaction);
        else
            TransactionRepository.Add(transaction);
    }

    public virtual async Task AppendAsync<TTransaction>(
        TTransaction transaction,
        IEnumerable<JournalEntryEntity> entries
    ) where TTransaction : class, ITransaction {
        // The entries are awaited before the transaction is added, so the two adds run in
        // sequence, never concurrently.
        await DataAccessor.GetDataQuery<JournalEntryEntity, Guid>().AddRangeAsync(entries);
        if (TransactionRepository == null && TransactionRepositoryFactory == null)
            throw new WtfException();
        if (TransactionRepository is null)
            await TransactionRepositoryFactory.Create<TTransaction>().AddAsync(transaction);
        else
            await TransactionRepository.AddAsync(transaction);
    }

    /// <summary>
    /// Returns an empty array when no entry carries that transaction id.
    /// </summary>
    public virtual JournalEntryEntity[] GetOfTransaction(Guid transactionId) =>
        DataAccessor.GetDataQuery<JournalEntryEntity, Guid>()
            .Where(x => x.TransactionId == transactionId)
            .ToArray();
    /// <summary>
    /// ToArrayAsync is the EF Core async extension, so the data query must be backed by an EF Core
    /// provider.
    /// </summary>
    public virtual Task<JournalEntryEntity[]> GetOfTransactionAsync(Guid transactionId) =>
        DataAccessor.GetDataQuery<JournalEntryEntity, Guid>()
            .Where(x => x.TransactionId == transactionId)
            .ToArrayAsync();

    public virtual TTransaction[] GetTransactions<TTransaction>(
        IGetTransactionsQuery query
    ) where TTransaction : class, ITransaction {
        if (TransactionRepository == null && TransactionRepositoryFactory == null)
            throw new WtfException();
        if (TransactionRepository is null) {
            return TransactionRepositoryFactory.Create<TTransaction>().Get(query);
        }
        // The non-generic repository takes the type argument per call instead of per instance.
        return TransactionRepository.Get<TTransaction>(query);
    }

    public virtual Task<TTransaction[]> GetTransactionsAsync<TTransaction>(
        IGetTransactionsQuery query
    ) where TTransaction : class, ITransaction {
        if (TransactionRepository == null && TransactionRepositoryFactory == null)
            throw new WtfException();
        if (TransactionRepository is null) {
            return TransactionRepositoryFactory.Create<TTransaction>().GetAsync(query);
        }
        return TransactionRepository.GetAsync<TTransaction>(query);
    }

    public virtual Task<int> SaveChangesAsync(CancellationToken cancellationToken = new()) => DataAccessor.SaveChangesAsync(cancellationToken);
}
