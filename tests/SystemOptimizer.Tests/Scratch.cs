using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The cleaners share the temp folder, the home folder and the registry: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SystemOptimizerV8.Tests
{
    /// <summary>
    /// The cleaners delete what they find, so every test first makes sure that HOME, TMPDIR and
    /// MONO_REGISTRY_PATH lie in one scratch folder (the README's test command sets them).
    /// </summary>
    public abstract class ScratchTest
    {
        protected readonly string Home = Environment.GetEnvironmentVariable("HOME") ?? "";

        protected static string LicenseFile { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SystemOptimizer", "license.json"); } }

        protected ScratchTest()
        {
            string registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "";
            string root = registry.Length > 1 ? Path.GetDirectoryName(registry.TrimEnd('/')) : "";
            if (root.Length < 2 || !Inside(Path.GetTempPath(), root) || !Inside(Home, root))
                throw new InvalidOperationException("Run the tests with HOME, TMPDIR and MONO_REGISTRY_PATH in one scratch folder, as the README says.");
        }

        private static bool Inside(string path, string root) { return path.TrimEnd('/').StartsWith(root + "/"); }

        protected static string MakeFile(string path, long size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var f = File.Create(path)) f.SetLength(size);
            return path;
        }

        protected static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        protected static T Field<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        protected static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }
    }
}
