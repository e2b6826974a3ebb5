// Stand-in for the vendor's Peru runtime: file URIs, path helpers and temp files. Inside namespace
// Peru the class System hides the namespace, so the framework is named as global::System.
namespace Peru
{
    /// <summary>A file path as a file URI; ToString gives the URI text that the native mail library reads.</summary>
    public class Uri
    {
        internal readonly global::System.Uri Value;

        public Uri(string nativePath)
        {
            Value = new global::System.Uri(global::System.IO.Path.GetFullPath(nativePath));
        }

        public override string ToString()
        {
            return Value.AbsoluteUri;
        }
    }

    public static class Pathes
    {
        public static Uri NativePathToUri(string nativePath)
        {
            return new Uri(nativePath);
        }

        public static string UriToNativePath(Uri uri)
        {
            return uri.Value.LocalPath;
        }

        /// <summary>The extension with its dot.</summary>
        public static string GetFileExtension(Uri uri)
        {
            return global::System.IO.Path.GetExtension(UriToNativePath(uri));
        }

        public static string GetFileNameWithoutExtension(Uri uri)
        {
            return global::System.IO.Path.GetFileNameWithoutExtension(UriToNativePath(uri));
        }

        public static string GetFilename(Uri uri)
        {
            return global::System.IO.Path.GetFileName(UriToNativePath(uri));
        }
    }

    public static class System
    {
        private static readonly global::System.Collections.Generic.List<string> createdTempFiles = new global::System.Collections.Generic.List<string>();

        /// <summary>Creates an empty file in the temp folder and remembers it.</summary>
        public static Uri CreateTempFile(string prefix, string extension)
        {
            string path = global::System.IO.Path.Combine(global::System.IO.Path.GetTempPath(), prefix + "-" + global::System.Guid.NewGuid().ToString("N") + extension);
            global::System.IO.File.Create(path).Dispose();
            lock (createdTempFiles)
                createdTempFiles.Add(path);
            return new Uri(path);
        }

        public static void DeleteAllCreatedTempFiles()
        {
            lock (createdTempFiles)
            {
                createdTempFiles.ForEach(global::System.IO.File.Delete);
                createdTempFiles.Clear();
            }
        }
    }

    public static class LogManager
    {
        /// <summary>There is no native log manager: zero.</summary>
        public static global::System.IntPtr GetGlobalLogmanagerInstancePtr()
        {
            return global::System.IntPtr.Zero;
        }
    }
}
