// Stand-in for the maker's library Melrinix.X.Common (not served by any registry): the data access
// contract that the repositories call.
namespace Melrinix.X.Common.Infrastructure.Data;

public interface IDataAccessor {
    int SaveChanges();
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    IDataQuery<TEntity, TKey> GetDataQuery<TEntity, TKey>() where TEntity : class;
}

/// <summary>
/// The entities of one type: queried with LINQ, written through the staging methods.
/// </summary>
public interface IDataQuery<TEntity, TKey> : IQueryable<TEntity> where TEntity : class {
    void Add(TEntity entity);
    Task AddAsync(TEntity entity);
    void AddRange(IEnumerable<TEntity> entities);
    Task AddRangeAsync(IEnumerable<TEntity> entities);
    void Update(TEntity entity);
    Task UpdateAsync(TEntity entity);
}
