// Stand-in for the maker's profile store (Dorrinex.Configuration): local files for a profile resource live in
// a folder under the program's data folder, Daten\Profile\<ProfileType>\<path>. Written from the callers.
using System;
using System.IO;

namespace Dorrinex.Configuration
{
    public enum ProfileType
    {
        PortalSicherungsablage
    }

    public enum ModuleNumber
    {
        None
    }

    public class ProfileContext
    {
        public ProfileContext(ProfileType profileType, ModuleNumber moduleNumber, string path)
        {
            ProfileType = profileType;
            ModuleNumber = moduleNumber;
            Path = path;
        }

        public ProfileType ProfileType { get; }
        public ModuleNumber ModuleNumber { get; }
        public string Path { get; }
    }

    public class ProfileResource
    {
        public ProfileResource(string fullPath) { FullPath = fullPath; }

        public string FullPath { get; }
    }

    public interface IProfileProvider
    {
        /// <summary>The local file for the resource; its folder exists afterwards.</summary>
        ProfileResource GetLocalFileForResource(ProfileContext context, string resourceName);
    }

    public static class ProfileHelper
    {
        public static IProfileProvider GetDefaultProfileProvider()
        {
            return new LocalProfileProvider(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Daten", "Profile"));
        }

        private class LocalProfileProvider : IProfileProvider
        {
            private readonly string _root;

            public LocalProfileProvider(string root) { _root = root; }

            public ProfileResource GetLocalFileForResource(ProfileContext context, string resourceName)
            {
                string folder = Path.Combine(_root, context.ProfileType.ToString(),
                    (context.Path ?? "").Replace('\\', Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(folder);
                return new ProfileResource(Path.Combine(folder, resourceName));
            }
        }
    }
}
