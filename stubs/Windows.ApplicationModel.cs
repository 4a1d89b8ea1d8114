// Stands in for the WinRT types Windows.ApplicationModel.Package, PackageId and
// Windows.Storage.StorageFolder (Windows.winmd), with only the members the Apps tab reads.
namespace Windows.ApplicationModel
{
    public class Package
    {
        public Package(string name, string fullName, bool isFramework, string installedPath)
        {
            Id = new PackageId { Name = name, FullName = fullName };
            IsFramework = isFramework;
            InstalledLocation = new Storage.StorageFolder { Path = installedPath };
        }

        public PackageId Id { get; }
        public bool IsFramework { get; }
        public Storage.StorageFolder InstalledLocation { get; }
    }

    public class PackageId
    {
        public string Name { get; internal set; }
        public string FullName { get; internal set; }
    }
}

namespace Windows.Storage
{
    public class StorageFolder
    {
        public string Path { get; internal set; }
    }
}
