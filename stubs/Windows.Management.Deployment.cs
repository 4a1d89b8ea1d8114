// Stands in for the WinRT Windows.Management.Deployment.PackageManager and PackageTypes
// (Windows.winmd). The installed packages live in memory, per user SID, in Packages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel;

namespace Windows.Management.Deployment
{
    [Flags]
    public enum PackageTypes : uint
    {
        None = 0,
        Main = 1,
        Framework = 2,
    }

    public class PackageManager
    {
        public static readonly Dictionary<string, List<Package>> Packages = new Dictionary<string, List<Package>>();

        public IEnumerable<Package> FindPackagesForUserWithPackageTypes(string userSecurityId, PackageTypes packageTypes)
        {
            lock (Packages)
                return Packages.TryGetValue(userSecurityId, out var list)
                    ? list.Where(p => packageTypes.HasFlag(p.IsFramework ? PackageTypes.Framework : PackageTypes.Main)).ToList()
                    : new List<Package>();
        }

        /// <summary>
        /// The real call returns an IAsyncOperationWithProgress; here the removal is done before
        /// it returns.
        /// </summary>
        public Task RemovePackageAsync(string packageFullName)
        {
            lock (Packages)
                foreach (var list in Packages.Values)
                    list.RemoveAll(p => p.Id.FullName == packageFullName);
            return Task.CompletedTask;
        }
    }
}
