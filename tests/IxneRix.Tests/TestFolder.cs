using System;
using System.IO;
using Xunit;

// The program reads APPDATA and temp from the environment, which all tests share.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxneRix.Tests
{
    /// <summary>
    /// Points APPDATA and temp at a fresh folder for each test.
    /// </summary>
    public abstract class TestFolder : IDisposable
    {
        protected readonly string m_folder = Path.Combine(Path.GetTempPath(), "ixnerix-" + Guid.NewGuid().ToString("N"));

        protected TestFolder()
        {
            Directory.CreateDirectory(m_folder);
            Environment.SetEnvironmentVariable("APPDATA", m_folder + "/appdata");
            Environment.SetEnvironmentVariable("temp", m_folder + "/temp");
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }
    }
}
