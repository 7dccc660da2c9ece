/*
 * Redirects XDG_DATA_HOME and XDG_CONFIG_HOME to new "local" and "roaming" folders under a unique
 * temporary root while a test runs, then restores the earlier values and deletes the root on
 * Dispose. Both folders exist before the variables point at them.
 */
using System;
using System.IO;

namespace EverDoc.Tests
{
    /// <summary>
    /// Points LocalApplicationData and ApplicationData (Mono: XDG_DATA_HOME, XDG_CONFIG_HOME) at a
    /// new temporary folder for the life of a test.
    /// </summary>
    public sealed class TempHome : IDisposable
    {
        /// <summary>
        /// Read when the object is made, before the constructor changes them; a null restores the
        /// variable as unset.
        /// </summary>
        private readonly string _oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "everdoc-test-" + Guid.NewGuid().ToString("N"));
        public string Local => Path.Combine(Root, "local");
        public string Roaming => Path.Combine(Root, "roaming");

        public TempHome()
        {
            Directory.CreateDirectory(Local);
            Directory.CreateDirectory(Roaming);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Local);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Roaming);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
