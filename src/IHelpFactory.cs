/*
 * Creates one process-wide HelpSystem on first request and caches it. SetAssemblyOfProduct must
 * run before the first Instance call to have any effect, because the instance is built once with
 * whichever assembly is known at that moment.
 */
using System.Reflection;
namespace CLRTools
{
    public static class IHelpFactory
    {
        /// <summary>
        /// For the help factory to calculate the URLs to the online help, needs some mappings
        /// between CallingAssembly and product.
        /// </summary>
        /// <param name="aArg"></param>
        public static void SetAssemblyOfProduct(Assembly aArg)
        {
            mAssemblyOfProduct = aArg;
        }

        /// <summary>
        /// Fetches a IHelpSystem instance, initializing it on the fly if needed.
        /// </summary>
        public static IHelpSystem Instance()
        {
            if (mAssemblyOfProduct == null)
            {
                // Falls back to the assembly whose code called Instance; that assembly's
                // configuration file then supplies the help settings.
                mAssemblyOfProduct = Assembly.GetCallingAssembly();
            }
            if (mHelp == null)
            {
                mHelp = new HelpSystem(mAssemblyOfProduct, CurrentOnlineHelpRelease);
            }
            return mHelp;
        }

        private static IHelpSystem mHelp                = null;
        private static Assembly mAssemblyOfProduct      = null;
        /// <summary>
        /// Release used in every online and download URL.
        /// </summary>
        readonly static string CurrentOnlineHelpRelease = "2019";

    }
}
