// Stand-in for LiteDB.Async's ILiteCollectionAsync<T> (the LiteDB.Async package is not served): the collection
// calls the vault makes, each handed on to LiteDB 5.0.21's ILiteCollection<T> on the thread pool.
using System.Linq.Expressions;

namespace LiteDB.Async;

/// <summary>
/// A collection of documents of type <typeparamref name="T"/>, used through tasks.
/// </summary>
public interface ILiteCollectionAsync<T>
{
    /// <summary>Creates an index on the key unless it exists.</summary>
    Task<bool> EnsureIndexAsync<TKey>(Expression<Func<T, TKey>> keySelector, bool unique = false);

    /// <summary>Inserts a document and returns its id.</summary>
    Task<BsonValue> InsertAsync(T entity);

    /// <summary>Replaces the document with that id; false if there is none.</summary>
    Task<bool> UpdateAsync(BsonValue id, T entity);

    /// <summary>Deletes the document with that id; false if there is none.</summary>
    Task<bool> DeleteAsync(BsonValue id);

    /// <summary>The document with that id, or null.</summary>
    Task<T> FindByIdAsync(BsonValue id);

    /// <summary>The first document the predicate matches, or null.</summary>
    Task<T> FindOneAsync(Expression<Func<T, bool>> predicate);

    /// <summary>The documents the predicate matches, after skipping <paramref name="skip"/>, at most <paramref name="limit"/>.</summary>
    Task<IEnumerable<T>> FindAsync(Expression<Func<T, bool>> predicate, int skip = 0, int limit = int.MaxValue);

    /// <summary>All documents.</summary>
    Task<IEnumerable<T>> FindAllAsync();

    /// <summary>Counts all documents.</summary>
    Task<int> CountAsync();

    /// <summary>Counts the documents the predicate matches.</summary>
    Task<int> CountAsync(Expression<Func<T, bool>> predicate);

    /// <summary>Starts a query.</summary>
    ILiteQueryableAsync<T> Query();
}

/// <summary>
/// <see cref="ILiteCollectionAsync{T}"/> over a LiteDB collection.
/// </summary>
internal class LiteCollectionAsync<T> : ILiteCollectionAsync<T>
{
    #region Fields

    private readonly ILiteCollection<T> _collection;

    #endregion

    #region Constructors

    public LiteCollectionAsync(ILiteCollection<T> collection)
    {
        _collection = collection;
    }

    #endregion

    #region ILiteCollectionAsync

    public Task<bool> EnsureIndexAsync<TKey>(Expression<Func<T, TKey>> keySelector, bool unique = false) =>
        Task.Run(() => _collection.EnsureIndex(keySelector, unique));

    public Task<BsonValue> InsertAsync(T entity) => Task.Run(() => _collection.Insert(entity));

    public Task<bool> UpdateAsync(BsonValue id, T entity) => Task.Run(() => _collection.Update(id, entity));

    public Task<bool> DeleteAsync(BsonValue id) => Task.Run(() => _collection.Delete(id));

    public Task<T> FindByIdAsync(BsonValue id) => Task.Run(() => _collection.FindById(id));

    public Task<T> FindOneAsync(Expression<Func<T, bool>> predicate) => Task.Run(() => _collection.FindOne(predicate));

    public Task<IEnumerable<T>> FindAsync(Expression<Func<T, bool>> predicate, int skip = 0, int limit = int.MaxValue) =>
        Task.Run(() => (IEnumerable<T>)_collection.Find(predicate, skip, limit).ToList());

    public Task<IEnumerable<T>> FindAllAsync() => Task.Run(() => (IEnumerable<T>)_collection.FindAll().ToList());

    public Task<int> CountAsync() => Task.Run(() => _collection.Count());

    public Task<int> CountAsync(Expression<Func<T, bool>> predicate) => Task.Run(() => _collection.Count(predicate));

    public ILiteQueryableAsync<T> Query() => new LiteQueryableAsync<T>(_collection.Query());

    #endregion
}
