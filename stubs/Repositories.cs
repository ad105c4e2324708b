// Stand-in for the maker's library Melrinix.X.Common (not served by any registry): the repository
// bases that stage writes through an IDataAccessor.
using Melrinix.X.Common.Infrastructure.Data;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;

public class CRRepository<TEntity, TKey>(IDataAccessor dataAccessor) where TEntity : class {
    protected readonly IDataAccessor DataAccessor = dataAccessor;

    public virtual void Add(TEntity entity) => DataAccessor.GetDataQuery<TEntity, TKey>().Add(entity);

    public virtual Task AddAsync(TEntity entity) => DataAccessor.GetDataQuery<TEntity, TKey>().AddAsync(entity);
}

public class CRUDRepository<TEntity, TKey>(IDataAccessor dataAccessor)
    : CRRepository<TEntity, TKey>(dataAccessor) where TEntity : class {
    public virtual void Update(TEntity entity) => DataAccessor.GetDataQuery<TEntity, TKey>().Update(entity);

    public virtual Task UpdateAsync(TEntity entity) => DataAccessor.GetDataQuery<TEntity, TKey>().UpdateAsync(entity);

    public virtual void UpdateRange(IEnumerable<TEntity> entities) {
        foreach (var entity in entities)
            Update(entity);
    }

    public virtual async Task UpdateRangeAsync(IEnumerable<TEntity> entities) {
        foreach (var entity in entities)
            await UpdateAsync(entity);
    }
}
