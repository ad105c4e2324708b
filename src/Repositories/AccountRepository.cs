/*
 * Stores and reads accounts through an IDataAccessor. It turns M.Account models into
 * E.AccountEntity rows with Map on the way in, and back into models with ToModel on the way out.
 * Every method asks the accessor for the same entity query set, so the write methods only hand
 * entities to it, and the caller commits them with SaveChanges or SaveChangesAsync. The generic
 * methods accept any IAccount type at compile time but check at run time that the value or query
 * is for M.Account, and throw otherwise. Query-object reads run through GetReadyToExecuteQuery,
 * which filters, sorts and pages in that order.
 */
using E = ProjectLegolas.XAdapter.Entities;
using M = ProjectLegolas.XAdapter.Models;

namespace ProjectLegolas.XAdapter.Repositories;

using System.Linq;
using Abstractions.Accounts;
using Data;
using Melrinix.X.Common.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;
using ProjectLegolas.XAdapter.DTOs;

public class AccountRepository : IAccountRepository
{
    #region Constructors and Destructors

    public AccountRepository(IDataAccessor dataAccessor)
    {
        DataAccessor = dataAccessor;
    }

    #endregion

    #region Instance Properties

    /// <summary>
    /// Shared by every method; each call fetches a fresh query set from it rather than holding one.
    /// </summary>
    protected readonly IDataAccessor DataAccessor;

    #endregion

    #region Public Methods

    /// <summary>
    /// Neither Add nor Update in this class saves anything, so these two must be called to commit
    /// what the other methods handed to the accessor.
    /// </summary>
    public virtual int SaveChanges() => DataAccessor.SaveChanges();

    public virtual Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
        => DataAccessor.SaveChangesAsync(cancellationToken);

    public virtual void Add<TAccount>(TAccount account) where TAccount : class, IAccount
    {
        // Only M.Account instances pass; a null account also fails this pattern test and gets the
        // same ArgumentException.
        if (account is not M.Account)
        {
            throw new ArgumentException("Invalid account type", nameof(account));
        }

        var entity = new E.AccountEntity();

        entity.Map(account);

        DataAccessor.GetDataQuery<E.AccountEntity, Guid>().Add(entity);
    }

    public virtual Task AddAsync<TAccount>(TAccount account) where TAccount : class, IAccount
    {
        if (account is not M.Account)
        {
            throw new ArgumentException("Invalid account type", nameof(account));
        }

        var entity = new E.AccountEntity();

        entity.Map(account);

        return DataAccessor.GetDataQuery<E.AccountEntity, Guid>().AddAsync(entity);
    }


    public virtual TAccount? Find<TAccount>(Guid id) where TAccount : class, IAccount
    {
        // Returns null when no row has this id, because ToModel is reached only through the
        // null-conditional call.
        var entity = DataAccessor.GetDataQuery<E.AccountEntity, Guid>().FirstOrDefault(x => x.Id == id);

        return entity?.ToModel<TAccount>();
    }

    public virtual async Task<TAccount?> FindAsync<TAccount>(Guid id) where TAccount : class, IAccount
    {
        var entity = await DataAccessor.GetDataQuery<E.AccountEntity, Guid>()
            .Where(x => x.Id == id)
            .FirstOrDefaultAsync();

        return entity?.ToModel<TAccount>();
    }

    public virtual TAccount[] Get<TAccount>(IGetAccountsQuery<TAccount> query) where TAccount : class, IAccount
    {
        // The as-cast yields null both for a null query and for one whose runtime type does not
        // implement IGetAccountsQuery<M.Account>, and both cases throw below.
        var q = query as IGetAccountsQuery<M.Account>;
        if (q == null)
        {
            throw new ArgumentException("Invalid query type", nameof(query));
        }

        return GetReadyToExecuteQuery(q)
            .Select(x => x.ToModel<TAccount>())
            .ToArray();
    }

    public virtual async Task<TAccount[]> GetAsync<TAccount>(IGetAccountsQuery<TAccount> query)
        where TAccount : class, IAccount
    {
        var q = query as IGetAccountsQuery<M.Account>;
        if (q == null)
        {
            throw new ArgumentException("Invalid query type", nameof(query));
        }

        // Rows are loaded with ToArrayAsync first, so ToModel runs in memory over the fetched
        // entities.
        return (await GetReadyToExecuteQuery(q)
                    .ToArrayAsync()
                    .ConfigureAwait(false))
                .Select(x => x.ToModel<TAccount>())
                .ToArray()
            ;
    }

    public virtual TAccount[] Get<TAccount>(IEnumerable<Guid> ids) where TAccount : class, IAccount
    {
        // Matches with ids.Contains(x.Id), so an empty ids sequence yields an empty array.
        return DataAccessor.GetDataQuery<E.AccountEntity, Guid>()
            .Where(x => ids.Contains(x.Id))
            .Select(x => x.ToModel<TAccount>())
            .ToArray();
    }

    public virtual async Task<TAccount[]> GetAsync<TAccount>(IEnumerable<Guid> ids) where TAccount : class, IAccount
    {
        return (await DataAccessor.GetDataQuery<E.AccountEntity, Guid>()
                    .Where(x => ids.Contains(x.Id))
                    .ToArrayAsync()
                    .ConfigureAwait(false))
                .Select(x => x.ToModel<TAccount>())
                .ToArray()
            ;
    }

    /// <summary>
    /// This non-generic overload always maps to M.Account and returns the results typed as
    /// IAccount.
    /// </summary>
    public virtual async Task<IAccount[]> GetAsync(IEnumerable<Guid> ids)
    {
        return (await DataAccessor.GetDataQuery<E.AccountEntity, Guid>()
                    .Where(x => ids.Contains(x.Id))
                    .ToArrayAsync()
                    .ConfigureAwait(false))
                .Select(x => x.ToModel<M.Account>())
                .ToArray()
            ;
    }

    public virtual IAccount[] Get(IEnumerable<Guid> ids)
    {
        return DataAccessor.GetDataQuery<E.AccountEntity, Guid>()
            .Where(x => ids.Contains(x.Id))
            .Select(x => x.ToModel<M.Account>())
            .ToArray();
    }

    public virtual void Update<TAccount>(TAccount account) where TAccount : class, IAccount
    {
        if (account is not M.Account)
        {
            throw new ArgumentException("Invalid account type", nameof(account));
        }

        var q = DataAccessor.GetDataQuery<E.AccountEntity, Guid>();

        // Loads the stored row first so that Map writes onto that entity. A missing id throws
        // ArgumentException before anything is changed.
        var entity = q.FirstOrDefault(x => x.Id == account.Id)
                     ?? throw new ArgumentException("Account not found", nameof(account))
            ;

        entity.Map(account);
        
        q.Update(entity);
    }

    public virtual async Task UpdateAsync<TAccount>(TAccount account) where TAccount : class, IAccount
    {
        if (account is not M.Account)
        {
            throw new ArgumentException("Invalid account type", nameof(account));
        }

        var q = DataAccessor.GetDataQuery<E.AccountEntity, Guid>();

        var entity = await q.FirstOrDefaultAsync(x => x.Id == account.Id)
                         .ConfigureAwait(false)
                     ?? throw new ArgumentException("Account not found", nameof(account))
            ;

        entity.Map(account);

        await q.UpdateAsync(entity);
    }

    public virtual void UpdateRange<TAccount>(IEnumerable<TAccount> accounts) where TAccount : class, IAccount
    {
        var q = DataAccessor.GetDataQuery<E.AccountEntity, Guid>();

        // Collects every id so that all matching rows come back in one query instead of one lookup
        // per account.
        var ids = accounts.Select(x => x.Id).ToArray();

        var entities = q.Where(x => ids.Contains(x.Id)).ToArray()
            .ToDictionary(x => x.Id);

        // Checks run per account inside the loop, so an invalid type or unknown id throws
        // InvalidOperationException only after earlier accounts have already been mapped and
        // passed to Update. If the same id appears twice, both accounts are mapped onto the one
        // entity from the dictionary, in sequence order.
        foreach (var account in accounts)
        {
            if (account is not M.Account)
            {
                throw new InvalidOperationException("Invalid account type");
            }

            if (!entities.TryGetValue(account.Id, out var entity))
            {
                throw new InvalidOperationException("Account not found");
            }

            entity.Map(account);
            q.Update(entity);
        }
    }

    public virtual async Task UpdateRangeAsync<TAccount>(IEnumerable<TAccount> accounts) where TAccount : class, IAccount
    {
        var q = DataAccessor.GetDataQuery<E.AccountEntity, Guid>();

        var ids = accounts.Select(x => x.Id).ToArray();

        var entities = (await q.Where(x => ids.Contains(x.Id)).ToArrayAsync().ConfigureAwait(false))
            .ToDictionary(x => x.Id);

        foreach (var account in accounts)
        {
            if (account is not M.Account)
            {
                throw new InvalidOperationException("Invalid account type");
            }

            if (!entities.TryGetValue(account.Id, out var entity))
            {
                throw new InvalidOperationException("Account not found");
            }

            entity.Map(account);
            await q.UpdateAsync(entity);
        }
    }
    
    public virtual string? GetMaxNumber<TAccount>() where TAccount : class, IAccount
    {
        // This is an exact type comparison, so a type derived from M.Account is rejected as well.
        if (typeof(TAccount) != typeof(M.Account))
        {
            throw new ArgumentException("Invalid account type", nameof(TAccount));
        }

        // Picks the row with the highest Serial and returns its Number, not the largest Number.
        // With rows Serial 7 / Number "A-9" and Serial 8 / Number "A-2", the result is "A-2". An
        // empty table yields null.
        return DataAccessor.GetDataQuery<E.AccountEntity, Guid>()
            .OrderByDescending(x => x.Serial)
            .Select(x => x.Number)
            .FirstOrDefault();
    }

    public virtual Task<string?> GetMaxNumberAsync<TAccount>() where TAccount : class, IAccount
    {
        if (typeof(TAccount) != typeof(M.Account))
        {
            throw new ArgumentException("Invalid account type", nameof(TAccount));
        }

        return DataAccessor.GetDataQuery<E.AccountEntity, Guid>()
            .OrderByDescending(x => x.Serial)
            .Select(x => x.Number)
            .FirstOrDefaultAsync();
    }
    
    #endregion

    #region Instance Methods


    /// <summary>
    /// Order matters: paging comes last so that Skip and Take count rows in sorted order. With
    /// Offset 20 and Limit 10 under the default sort, this returns rows 21 to 30 by Serial.
    /// </summary>
    protected virtual IQueryable<E.AccountEntity> GetReadyToExecuteQuery(IGetAccountsQuery<M.Account> query)
    {
        var q = GetQuery(query);
        q = GetSorted(query, q);
        q = GetPaged(query, q);

        return q;
    }

    protected virtual IQueryable<E.AccountEntity> GetQuery(IGetAccountsQuery<M.Account> query)
    {
        var q = DataAccessor.GetDataQuery<E.AccountEntity, Guid>().AsQueryable();

        // A concrete GetAccountsQuery supplies its own filter, and none of the property checks
        // below are applied to it.
        if (query is GetAccountsQuery<E.AccountEntity, M.Account> concreteQuery)
        {
            return concreteQuery.GetFiltered(q);
        }

        // Each set criterion adds another Where, so all of them must hold together; criteria left
        // null are skipped.
        if (query.Ids != null)
        {
            q = q.Where(x => query.Ids.Contains(x.Id));
        }

        if (query.BusinessId.HasValue)
        {
            q = q.Where(x => x.BusinessId == query.BusinessId);
        }

        if (query.ExternalIds != null)
        {
            q = q.Where(x => query.ExternalIds.Contains(x.ExternalId));
        }

        // Both date bounds are inclusive, so equal CreatedAtGTE and CreatedAtLTE values select
        // rows created at exactly that instant.
        if (query.CreatedAtGTE.HasValue)
        {
            q = q.Where(x => x.CreatedAt >= query.CreatedAtGTE);
        }

        if (query.CreatedAtLTE.HasValue)
        {
            q = q.Where(x => x.CreatedAt <= query.CreatedAtLTE);
        }

        // Free text matches as a substring of either Name or Number.
        if (query.Query != null)
        {
            q = q.Where(x => x.Name.Contains(query.Query) ||
                             x.Number.Contains(query.Query)
            );
        }

        if (query.ParentId.HasValue)
        {
            q = q.Where(x => x.ParentId == query.ParentId);
        }

        if (query.Number != null)
        {
            q = q.Where(x => x.Number == query.Number);
        }

        return q;
    }

    protected virtual IQueryable<E.AccountEntity> GetSorted(
        IGetAccountsQuery<M.Account> query,
        IQueryable<E.AccountEntity> queryable)
    {
        if (query is GetAccountsQuery<E.AccountEntity, M.Account> concreteQuery)
        {
            return concreteQuery.GetSorted(queryable);
        }

        // Without a concrete query, results are always ordered by Serial ascending, which gives
        // paging a stable order.
        return queryable.OrderBy(x => x.Serial);
    }

    protected virtual IQueryable<E.AccountEntity> GetPaged(
        IGetAccountsQuery<M.Account> query,
        IQueryable<E.AccountEntity> queryable)
    {
        if (query is GetAccountsQuery<E.AccountEntity, M.Account> concreteQuery)
        {
            return concreteQuery.GetSkipped(queryable);
        }

        // Offset and Limit are used exactly as the query holds them.
        return queryable
            .Skip(query.Offset)
            .Take(query.Limit);
    }

    #endregion
}
