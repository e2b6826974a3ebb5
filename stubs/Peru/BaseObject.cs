// Stand-in for the vendor's Peru runtime: holds the handle of a native object. The native mail
// library has no export that frees its objects, so Dispose only lets go of the handle.
namespace Peru
{
    public class BaseObject : global::System.IDisposable
    {
        protected BaseObject(global::System.IntPtr instance)
        {
            Instance = instance;
        }

        public global::System.IntPtr Instance { get; private set; }

        public void Dispose()
        {
            Instance = global::System.IntPtr.Zero;
        }
    }
}
