namespace EvvoVik
{
    public static class AssemblyInstance
    {
        static AssemblyInstance()
        {

        }

        public static void ExitInstance()
        {

        }

        /// <summary>
        /// 组件初始化
        /// </summary>
        public static bool InitInstance()
        {
            return true;
        }
    }
}
