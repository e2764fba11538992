namespace AccessLevelManagement
{
    internal class CGlobal
    {
        private static string sAssemplyPath;

        public static string AssemplyPath
        {
            get
            {
                return sAssemplyPath;
            }

            set
            {
                sAssemplyPath = value;
            }
        }
    }
}
