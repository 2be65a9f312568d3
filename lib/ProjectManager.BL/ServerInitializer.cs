using System.Reflection;

namespace ProjectManager.BL
{
    public static class ServerInitializer
    {
        /// <summary>
        /// Loads the entity library, whose [Table] types MyContext looks for in the AppDomain.
        /// </summary>
        public static void EnsureInit()
        {
            Assembly.Load("ProjectManager.Cmn");
        }
    }
}
