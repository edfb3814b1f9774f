namespace CommerceDeDetail.Tests;

/// <summary>
/// A temporary folder, with a StoreDataService on it, removed after the test.
/// </summary>
public sealed class TestFolder : IDisposable
{
    public TestFolder()
    {
        Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cdd-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path);
        Store = new StoreDataService(Path);
    }

    public string Path { get; }

    public StoreDataService Store { get; }

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(Path, true);
    }
}
