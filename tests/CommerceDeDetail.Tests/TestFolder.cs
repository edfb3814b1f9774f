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

    /// <summary>
    /// A loopback port that is free now, for a test's own server.
    /// </summary>
    public static int FreeLoopbackPort()
    {
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(Path, true);
    }
}
