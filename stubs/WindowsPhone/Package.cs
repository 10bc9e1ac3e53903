// Stand-in for WinRT's Windows.ApplicationModel.Package: the installed app's version (the program's own
// assembly's).
using System;
using System.Reflection;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        internal PackageId()
        {
        }

        public PackageVersion Version
        {
            get
            {
                // Unlike WinRT, which reads the app's manifest, this stub takes the running
                // assembly's version, and an unset build or revision becomes 0.
                Version v = (Assembly.GetEntryAssembly() ?? typeof(PackageId).Assembly).GetName().Version ?? new Version(1, 0, 0, 0);
                return new PackageVersion { Major = (ushort)v.Major, Minor = (ushort)v.Minor, Build = (ushort)Math.Max(v.Build, 0), Revision = (ushort)Math.Max(v.Revision, 0) };
            }
        }
    }

    public sealed class Package
    {
        private static readonly Package ms_current = new Package();
        private readonly PackageId m_id = new PackageId();

        public static Package Current
        {
            get { return ms_current; }
        }

        public PackageId Id
        {
            get { return m_id; }
        }
    }
}
