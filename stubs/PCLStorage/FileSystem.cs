// Stand-in for PCLStorage: the app's local storage as folders and files on System.IO.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists,
        OpenIfExists
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    /// <summary>
    /// PCLStorage's IFolder also has Name, Path and members to get, list and delete files and
    /// folders, which this stub leaves out.
    /// </summary>
    public interface IFolder
    {
        /// <summary>
        /// PCLStorage's create methods also take an optional CancellationToken, which these
        /// signatures leave out.
        /// </summary>
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
    }

    public interface IFile
    {
        string Path { get; }
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new LocalFileSystem();

        private class LocalFileSystem : IFileSystem
        {
            private const string DATA_FOLDER_VARIABLE = "JUMPMAT_DATA";
            private const string DATA_FOLDER_NAME = "JumpMatTablet";

            /// <summary>
            /// The app's data folder: JUMPMAT_DATA when set, else a folder under the user's local
            /// application data. Created when missing.
            /// </summary>
            public IFolder LocalStorage
            {
                get
                {
                    var path = Environment.GetEnvironmentVariable(DATA_FOLDER_VARIABLE);
                    if (string.IsNullOrEmpty(path))
                    {
                        path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DATA_FOLDER_NAME);
                    }

                    Directory.CreateDirectory(path);
                    return new Folder(path);
                }
            }
        }
    }

    public static class FileExtensions
    {
        public static Task WriteAllTextAsync(this IFile file, string contents)
        {
            // This stub writes synchronously and then returns an already completed task, whereas
            // PCLStorage opens the file and writes through a stream asynchronously.
            File.WriteAllText(file.Path, contents);
            return Task.CompletedTask;
        }
    }

    internal class Folder : IFolder
    {
        private readonly string m_path;

        public Folder(string path)
        {
            m_path = path;
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var path = ChoosePath(desiredName, option, Directory.Exists);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }

            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new Folder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = ChoosePath(desiredName, option, File.Exists);
            if (option == CreationCollisionOption.OpenIfExists && File.Exists(path))
            {
                return Task.FromResult<IFile>(new LocalFile(path));
            }

            File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult<IFile>(new LocalFile(path));
        }

        /// <summary>
        /// The path to create under this folder: the desired name, or for GenerateUniqueName the
        /// first free "name (2).ext", "name (3).ext", ...; FailIfExists throws when the name is taken.
        /// </summary>
        private string ChoosePath(string desiredName, CreationCollisionOption option, Func<string, bool> exists)
        {
            var path = Path.Combine(m_path, desiredName);
            if (exists(path))
            {
                switch (option)
                {
                    case CreationCollisionOption.FailIfExists:
                        throw new IOException(string.Format("{0} already exists.", path));

                    case CreationCollisionOption.GenerateUniqueName:
                    {
                        var name = Path.GetFileNameWithoutExtension(desiredName);
                        var extension = Path.GetExtension(desiredName);
                        for (var number = 2; exists(path); number++)
                        {
                            path = Path.Combine(m_path, string.Format("{0} ({1}){2}", name, number, extension));
                        }
                    }
                    break;
                }
            }

            return path;
        }
    }

    internal class LocalFile : IFile
    {
        public LocalFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
