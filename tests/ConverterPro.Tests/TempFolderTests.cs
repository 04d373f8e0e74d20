using System;
using System.IO;

namespace ConverterPro.Tests
{
    // A temporary folder for a test's files, deleted after each test.
    public abstract class TempFolderTests : IDisposable
    {
        protected readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        protected string WriteFile(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }
    }
}
