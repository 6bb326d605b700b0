/*
 * Sets the shared CGlobals.IsInitialized flag: InitInstance turns it on and reports success, and
 * ExitInstance turns it off.
 */
namespace EvvoVik
{
    public static class AssemblyInstance
    {
        static AssemblyInstance()
        {

        }

        public static void ExitInstance()
        {
            CGlobals.IsInitialized = false;
        }

        /// <summary>
        /// 组件初始化
        /// </summary>
        public static bool InitInstance()
        {
            CGlobals.IsInitialized = true;
            // Nothing here can fail, so the result is always true.
            return true;
        }
    }
}
