/*
 * Holds one process-wide assembly path in a static field that any caller can read or overwrite.
 */
namespace AccessLevelManagement
{
    internal class CGlobal
    {
        private static string sAssemblyPath;

        public static string AssemblyPath
        {
            get
            {
                return sAssemblyPath;
            }

            set
            {
                sAssemblyPath = value;
            }
        }
    }
}
