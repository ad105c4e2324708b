using ProjectLegolas.Abstractions.Accounts;
using ProjectLegolas.XAdapter.Entities;

namespace ProjectLegolas.XAdapter.DTOs;

/// <summary>
/// A query that the account repositories let filter, sort and page itself; derive from it to change
/// any of the three.
/// </summary>
public class GetAccountsQuery<TEntity, TModel> : IGetAccountsQuery<TModel>
    where TEntity : AccountEntity
    where TModel : class, IAccount {
    public IEnumerable<Guid>? Ids { get; set; }
    public Guid? BusinessId { get; set; }
    public IEnumerable<string?>? ExternalIds { get; set; }
    public DateTime? CreatedAtGTE { get; set; }
    public DateTime? CreatedAtLTE { get; set; }
    public string? Query { get; set; }
    public Guid? ParentId { get; set; }
    public string? Number { get; set; }
    public int Offset { get; set; }
    public int Limit { get; set; }

    public virtual IQueryable<TEntity> GetFiltered(IQueryable<TEntity> queryable) {
        if (Ids != null)
            queryable = queryable.Where(x => Ids.Contains(x.Id));
        if (BusinessId.HasValue)
            queryable = queryable.Where(x => x.BusinessId == BusinessId);
        if (ExternalIds != null)
            queryable = queryable.Where(x => ExternalIds.Contains(x.ExternalId));
        if (CreatedAtGTE.HasValue)
            queryable = queryable.Where(x => x.CreatedAt >= CreatedAtGTE);
        if (CreatedAtLTE.HasValue)
            queryable = queryable.Where(x => x.CreatedAt <= CreatedAtLTE);
        if (Query != null)
            queryable = queryable.Where(x => x.Name.Contains(Query) || x.Number.Contains(Query));
        if (ParentId.HasValue)
            queryable = queryable.Where(x => x.ParentId == ParentId);
        if (Number != null)
            queryable = queryable.Where(x => x.Number == Number);
        return queryable;
    }

    public virtual IQueryable<TEntity> GetSorted(IQueryable<TEntity> queryable) =>
        queryable.OrderBy(x => x.Serial);

    public virtual IQueryable<TEntity> GetSkipped(IQueryable<TEntity> queryable) =>
        queryable.Skip(Offset).Take(Limit);
}
