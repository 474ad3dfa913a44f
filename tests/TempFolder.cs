using System;
using System.IO;
using System.Reflection;

namespace tablestarter.Tests
{
    /// <summary>
    /// A new temp folder; Settings' and Logs' private paths can be pointed into it.
    /// </summary>
    class TempFolder
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// Sets the field to the file in this folder, joined by separator; returns its own path.
        /// </summary>
        public string PointAt(Type owner, string field, string separator, string fileName)
        {
            owner.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path + separator + fileName);
            return System.IO.Path.Combine(Path, fileName);
        }
    }
}
