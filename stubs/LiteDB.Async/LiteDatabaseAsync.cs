// Stand-in for LiteDB.Async's LiteDatabaseAsync (the LiteDB.Async package is not served): an async face over a
// LiteDB 5.0.21 LiteDatabase; every call runs on the thread pool.
namespace LiteDB.Async;

/// <summary>
/// A LiteDB database whose collections are used through tasks.
/// </summary>
public class LiteDatabaseAsync : IDisposable
{
    #region Fields

    private readonly LiteDatabase _database;

    #endregion

    #region Constructors

    /// <summary>Opens (or creates) the database the connection string names.</summary>
    /// <param name="connectionString">A LiteDB connection string or a file name.</param>
    /// <param name="mapper">The mapper; <see cref="BsonMapper.Global"/> if null.</param>
    public LiteDatabaseAsync(string connectionString, BsonMapper? mapper = null)
    {
        _database = new LiteDatabase(connectionString, mapper);
    }

    #endregion

    #region Methods

    /// <summary>Gets the collection of that name (created on first insert).</summary>
    public ILiteCollectionAsync<T> GetCollection<T>(string name)
    {
        return new LiteCollectionAsync<T>(_database.GetCollection<T>(name));
    }

    /// <summary>Closes the database.</summary>
    public void Dispose()
    {
        _database.Dispose();
        GC.SuppressFinalize(this);
    }

    #endregion
}
