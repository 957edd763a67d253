using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Xunit;

//the tests share the registry
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlayBoxConfigurationUtility.Tests
{
    // Installs the edition's key for each test and deletes, when the test ends, the keys it made.
    public abstract class RegistryTest : IDisposable
    {
        protected const string AppKey = @"Software\Alnenix\SecureLockdown_v2_MA";
        protected const string ChromeOpts = AppKey + @"\ChromeLockdownOpts";
        private readonly List<Tuple<RegistryKey, string>> _made = new List<Tuple<RegistryKey, string>>();

        protected RegistryTest()
        {
            Make(Registry.LocalMachine, @"SOFTWARE\Alnenix\SecureLockdown_v2_MA").Close();
            Make(Registry.CurrentUser, AppKey).Close();
        }

        //creates the key; the first key of its path that was missing is deleted when the test ends
        protected RegistryKey Make(RegistryKey root, string path)
        {
            string[] parts = path.Split('\\');
            for (int i = 1; i <= parts.Length; i++)
            {
                string subKey = string.Join("\\", parts, 0, i);
                using (RegistryKey rk = root.OpenSubKey(subKey))
                {
                    if (rk == null)
                    {
                        _made.Add(Tuple.Create(root, subKey));
                        break;
                    }
                }
            }
            return root.CreateSubKey(path);
        }

        protected void SetValues(RegistryKey root, string path, params object[] namesAndValues)
        {
            using (RegistryKey rk = Make(root, path))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                    rk.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
            }
        }

        public void Dispose()
        {
            for (int i = _made.Count - 1; i >= 0; i--)
                _made[i].Item1.DeleteSubKeyTree(_made[i].Item2, false);
        }
    }
}
