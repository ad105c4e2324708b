// Stand-in for the maker's library Melrinix.X.Common (not served by any registry): query helpers.
using System.Linq.Expressions;

namespace Melrinix.X.Common.Infrastructure.Extensions;

public static class QueryableExtensions {
    /// <summary>
    /// Applies the predicate only when the condition holds.
    /// </summary>
    public static IQueryable<T> ConditionalWhere<T>(
        this IQueryable<T> source, bool condition, Expression<Func<T, bool>> predicate) =>
        condition ? source.Where(predicate) : source;
}
