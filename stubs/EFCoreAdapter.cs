// Stand-in for the maker's library Melrinix.X.Common (not served by any registry): an IDataAccessor
// that does the work through a DbContext's sets and SaveChanges.
using System.Collections;
using System.Linq.Expressions;
using Melrinix.X.Common.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter;

public class EFCoreDataAccessor(DbContext context) : IDataAccessor {
    public int SaveChanges() => context.SaveChanges();

    public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) =>
        context.SaveChangesAsync(cancellationToken);

    public IDataQuery<TEntity, TKey> GetDataQuery<TEntity, TKey>() where TEntity : class =>
        new DataQuery<TEntity, TKey>(context);
}

internal class DataQuery<TEntity, TKey>(DbContext context) : IDataQuery<TEntity, TKey>
    where TEntity : class {
    private readonly DbSet<TEntity> set = context.Set<TEntity>();
    private IQueryable<TEntity> Query => set;

    public Type ElementType => Query.ElementType;
    public Expression Expression => Query.Expression;
    public IQueryProvider Provider => Query.Provider;
    public IEnumerator<TEntity> GetEnumerator() => Query.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Add(TEntity entity) => set.Add(entity);
    public Task AddAsync(TEntity entity) => set.AddAsync(entity).AsTask();
    public void AddRange(IEnumerable<TEntity> entities) => set.AddRange(entities);
    public Task AddRangeAsync(IEnumerable<TEntity> entities) => set.AddRangeAsync(entities);

    /// <summary>
    /// An entity built apart from the one the context already tracks under the same key has its
    /// values copied onto the tracked one; any other is attached as modified.
    /// </summary>
    public void Update(TEntity entity) {
        var entry = context.Entry(entity);
        var tracked = entry.State == EntityState.Detached
            ? set.Local.FindEntryUntyped(entry.Metadata.FindPrimaryKey()!.Properties.Select(p => entry.Property(p.Name).CurrentValue))
            : null;
        if (tracked is null)
            set.Update(entity);
        else
            tracked.CurrentValues.SetValues(entity);
    }

    public Task UpdateAsync(TEntity entity) {
        Update(entity);
        return Task.CompletedTask;
    }
}
