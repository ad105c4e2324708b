/*
 * Generic account repository built on CRUDRepository, mapping TAccount models to TAccountEntity
 * rows with Map and back with ToModel. Writes build a new entity from each model and hand it to
 * the entity-typed Add and Update overloads inherited from the base class, and SaveChangesAsync
 * commits through the data accessor. Query-object reads pass through GetReadyToExecuteQuery, which
 * filters, sorts and pages in that order. A concrete GetAccountsQuery replaces each of those steps
 * with its own.
 */
using Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;
using Melrinix.X.Common.Infrastructure.Extensions;

using Microsoft.EntityFrameworkCore;

using ProjectLegolas.Abstractions.Accounts;
using ProjectLegolas.XAdapter.Data;
using ProjectLegolas.XAdapter.DTOs;
using ProjectLegolas.XAdapter.Entities;

namespace ProjectLegolas.XAdapter.Repositories;

public class AccountRepository<TAccount, TAccountEntity>
  : CRUDRepository<TAccountEntity, Guid>, IAccountRepository<TAccount>
  where TAccount : class, IAccount
  where TAccountEntity : AccountEntity, new() {
  public AccountRepository(Melrinix.X.Common.Infrastructure.Data.IDataAccessor dataAccessor)
    : base(dataAccessor) { }

  #region Read

  /// <summary>
  /// ToArray runs the query before Select, so ToModel is applied in memory to the loaded entities.
  /// </summary>
  public virtual TAccount[] Get(IGetAccountsQuery<TAccount> query) {
    return GetReadyToExecuteQuery(query)
      .ToArray()
      .Select(x => x.ToModel<TAccount>())
      .ToArray();
  }

  public virtual TAccount[] Get(IEnumerable<Guid> ids) {
    return
      DataAccessor
      .GetDataQuery<TAccountEntity, Guid>()
      .Where(x => ids.Contains(x.Id))
      .ToArray()
      .Select(x => x.ToModel<TAccount>())
      .ToArray();
  }

  public virtual async Task<TAccount[]> GetAsync(IGetAccountsQuery<TAccount> query) {
    var items = await GetReadyToExecuteQuery(query).ToArrayAsync();

    return
      items
      .Select(x => x.ToModel<TAccount>())
      .ToArray();
  }

  public virtual async Task<TAccount[]> GetAsync(IEnumerable<Guid> ids) {
    var items =
      await DataAccessor
      .GetDataQuery<TAccountEntity, Guid>()
      .Where(x => ids.Contains(x.Id))
      .ToArrayAsync();

    return
      items
      .Select(x => x.ToModel<TAccount>())
      .ToArray();
  }

  /// <summary>
  /// Returns the Number of the row with the highest Serial, not the largest Number, or null when no
  /// row matches. businessId.HasValue is passed to ConditionalWhere as the condition for the
  /// business filter.
  /// </summary>
  public virtual string? GetMaxNumber(Guid? businessId = null) {
    return
      DataAccessor
      .GetDataQuery<TAccountEntity, Guid>()
      .AsQueryable()
      .ConditionalWhere(businessId.HasValue, x => x.BusinessId == businessId!.Value)
      .OrderByDescending(x => x.Serial)
      .Select(x => x.Number)
      .FirstOrDefault();
  }

  public virtual async Task<string?> GetMaxNumberAsync(Guid? businessId = null) {
    return
      await DataAccessor
      .GetDataQuery<TAccountEntity, Guid>()
      .AsQueryable()
      .ConditionalWhere(businessId.HasValue, x => x.BusinessId == businessId!.Value)
      .OrderByDescending(x => x.Serial)
      .Select(x => x.Number)
      .FirstOrDefaultAsync();
  }

  #endregion

  #region Write

  public virtual void Add(TAccount account) {
    var item = new TAccountEntity();
    item.Map(account);
    // item is a TAccountEntity, so this call binds to the entity overload from CRUDRepository
    // rather than back to this method.
    Add(item);
  }

  public virtual Task AddAsync(TAccount account) {
    var item = new TAccountEntity();
    item.Map(account);
    return AddAsync(item);
  }

  /// <summary>
  /// Builds a fresh entity from the model without reading the stored row, so the entity handed to
  /// Update carries only what Map copies from the model.
  /// </summary>
  public virtual void Update(TAccount account) {
    var item = new TAccountEntity();
    item.Map(account);
    Update(item);
  }

  public virtual Task UpdateAsync(TAccount account) {
    var item = new TAccountEntity();
    item.Map(account);
    return UpdateAsync(item);
  }

  public virtual void UpdateRange(IEnumerable<TAccount> accounts) {
    // ToArray maps every model before UpdateRange receives them, and the entity array binds to the
    // inherited overload.
    var items = accounts.Select(x => {
      var item = new TAccountEntity();
      item.Map(x);

      return item;
    }).ToArray();

    UpdateRange(items);
  }

  public virtual Task UpdateRangeAsync(IEnumerable<TAccount> accounts) {
    var items = accounts.Select(x => {
      var item = new TAccountEntity();
      item.Map(x);

      return item;
    }).ToArray();

    return UpdateRangeAsync(items);
  }

  #region Explicit Implementation of IAccountRepository

  /// <summary>
  /// These are explicit implementations, so Find and FindAsync are only reachable through an
  /// IAccountRepository&lt;TAccount&gt; reference. Find returns null when no row has the id.
  /// </summary>
  TAccount? IAccountRepository<TAccount>.Find(Guid id) {
    return
      DataAccessor
      .GetDataQuery<TAccountEntity, Guid>()
      .FirstOrDefault(x => x.Id == id)
      ?.ToModel<TAccount>();
  }

  /// <summary>
  /// ContinueWith maps the loaded entity; if the lookup faulted, reading Result rethrows its error
  /// wrapped in an AggregateException.
  /// </summary>
  Task<TAccount?> IAccountRepository<TAccount>.FindAsync(Guid id) {
    return
      DataAccessor
      .GetDataQuery<TAccountEntity, Guid>()
      .FirstOrDefaultAsync(x => x.Id == id)
      .ContinueWith(x => x.Result?.ToModel<TAccount>());
  }
  #endregion

  #endregion

  #region Helpers

  protected virtual IQueryable<TAccountEntity> GetReadyToExecuteQuery(
    IGetAccountsQuery<TAccount> query) {

    IQueryable<TAccountEntity> queryables = GetQuery(query);

    queryables = GetSorted(query, queryables);

    queryables = GetPaged(query, queryables);

    return queryables;
  }

  protected virtual IQueryable<TAccountEntity> GetQuery(IGetAccountsQuery<TAccount> query) {
    IQueryable<TAccountEntity> queryables =
      DataAccessor
      .GetDataQuery<TAccountEntity, Guid>()
      .AsQueryable();

    // A concrete query supplies its own filter, and the property checks below are skipped for it.
    if (query is GetAccountsQuery<TAccountEntity, TAccount> concreteQuery)
      return concreteQuery.GetFiltered(queryables);

    // Each set criterion narrows the query with another Where, so they combine with AND; criteria
    // left null are skipped.
    if (query.Ids is not null) {
      queryables = queryables.Where(x => query.Ids.Contains(x.Id));
    }

    if (query.BusinessId.HasValue) {
      queryables = queryables.Where(x => x.BusinessId == query.BusinessId);
    }

    if (query.ExternalIds is not null) {
      queryables = queryables.Where(x => query.ExternalIds.Contains(x.ExternalId));
    }

    if (query.CreatedAtGTE.HasValue) {
      queryables = queryables.Where(x => x.CreatedAt >= query.CreatedAtGTE);
    }

    if (query.CreatedAtLTE.HasValue) {
      queryables = queryables.Where(x => x.CreatedAt <= query.CreatedAtLTE);
    }

    // Free text matches as a substring of either Name or Number.
    if (query.Query != null) {
      queryables = queryables.Where(x =>
      x.Name.Contains(query.Query) ||
      x.Number.Contains(query.Query));
    }

    if(query.ParentId != null) {
      queryables = queryables.Where(x => x.ParentId == query.ParentId);
    }

    if (query.Number != null) {
      queryables = queryables.Where(x => x.Number == query.Number);
    }

    return queryables;
  }

  protected virtual IQueryable<TAccountEntity> GetSorted(
    IGetAccountsQuery<TAccount> query,
    IQueryable<TAccountEntity> queryable) {

    if (query is GetAccountsQuery<TAccountEntity, TAccount> concreteQuery)
      return concreteQuery.GetSorted(queryable);

    // The default order is Serial ascending, so the Skip and Take in GetPaged act on a stable
    // sequence.
    return queryable.OrderBy(x => x.Serial);
  }

  protected virtual IQueryable<TAccountEntity> GetPaged(
    IGetAccountsQuery<TAccount> query,
    IQueryable<TAccountEntity> queryable) {

    if (query is GetAccountsQuery<TAccountEntity, TAccount> concreteQuery)
      return concreteQuery.GetSkipped(queryable);

    return
      queryable
      .Skip(query.Offset)
      .Take(query.Limit);
  }

  #endregion

  /// <summary>
  /// The write methods above do not call this themselves, so callers commit through it after Add or
  /// Update.
  /// </summary>
  public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) {
    return DataAccessor.SaveChangesAsync(cancellationToken);
  }
}
