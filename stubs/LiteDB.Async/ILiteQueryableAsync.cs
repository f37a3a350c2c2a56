// Stand-in for LiteDB.Async's ILiteQueryableAsync<T> and ILiteQueryableResultAsync<T> (the LiteDB.Async package is
// not served): a LiteDB 5.0.21 query built up as it is, run on the thread pool by ToListAsync.
using System.Linq.Expressions;

namespace LiteDB.Async;

/// <summary>
/// A query whose filter and order can still be set.
/// </summary>
public interface ILiteQueryableAsync<T> : ILiteQueryableResultAsync<T>
{
    /// <summary>Adds a filter.</summary>
    ILiteQueryableAsync<T> Where(Expression<Func<T, bool>> predicate);

    /// <summary>Orders by the key, ascending.</summary>
    ILiteQueryableAsync<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector);

    /// <summary>Orders by the key, descending.</summary>
    ILiteQueryableAsync<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);
}

/// <summary>
/// A query whose page can be set and whose result can be read.
/// </summary>
public interface ILiteQueryableResultAsync<T>
{
    /// <summary>Skips that many documents.</summary>
    ILiteQueryableResultAsync<T> Skip(int offset);

    /// <summary>Returns at most that many documents.</summary>
    ILiteQueryableResultAsync<T> Limit(int limit);

    /// <summary>Runs the query.</summary>
    Task<List<T>> ToListAsync();
}

/// <summary>
/// <see cref="ILiteQueryableAsync{T}"/> over a LiteDB query.
/// </summary>
internal class LiteQueryableAsync<T> : ILiteQueryableAsync<T>
{
    #region Fields

    private ILiteQueryable<T> _query;
    private ILiteQueryableResult<T> _result;

    #endregion

    #region Constructors

    public LiteQueryableAsync(ILiteQueryable<T> query)
    {
        _query = query;
        _result = query;
    }

    #endregion

    #region ILiteQueryableAsync

    public ILiteQueryableAsync<T> Where(Expression<Func<T, bool>> predicate)
    {
        _query = _query.Where(predicate);
        _result = _query;
        return this;
    }

    public ILiteQueryableAsync<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector)
    {
        _query = _query.OrderBy(keySelector);
        _result = _query;
        return this;
    }

    public ILiteQueryableAsync<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector)
    {
        _query = _query.OrderByDescending(keySelector);
        _result = _query;
        return this;
    }

    public ILiteQueryableResultAsync<T> Skip(int offset)
    {
        _result = _result.Skip(offset);
        return this;
    }

    public ILiteQueryableResultAsync<T> Limit(int limit)
    {
        _result = _result.Limit(limit);
        return this;
    }

    public Task<List<T>> ToListAsync() => Task.Run(() => _result.ToList());

    #endregion
}
