using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace QuateFen.Tests
{
    /// <summary>
    /// A test that needs the SQLite engine. Its native library ships for x64 only, so elsewhere
    /// the test is skipped and says why.
    /// </summary>
    public sealed class SqliteFactAttribute : FactAttribute
    {
        public SqliteFactAttribute()
        {
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
                Skip = "SQLite's native library (SQLite.Interop.dll) exists for x64 only; this machine is "
                    + RuntimeInformation.ProcessArchitecture + ".";
        }
    }

    /// <summary>
    /// The program opens QuateFen.db in the current directory and builds one EF model per process,
    /// so every database test shares one fresh temporary directory.
    /// </summary>
    public sealed class FreshDirectory
    {
        public string Path { get; }

        public FreshDirectory()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "quatefen-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Path.Combine(Path, "localappdata"));
            Environment.CurrentDirectory = Path;
        }
    }

    [CollectionDefinition("QuateFen.db")]
    public sealed class DatabaseCollection : ICollectionFixture<FreshDirectory> { }
}
