/*
 * Setting keys that HelpSystem reads from the product's application settings. The local root keys
 * are tried first with a two-letter culture prefix such as de_, and rule pages are keyed by the
 * rule prefix plus a rule name.
 */
namespace CLRTools
{
    /// <summary>
    /// Types of help URLs for retrieval from HelpSystem.OpenHelpUrl.
    /// </summary>
    public static class HelpUrl
    {
        // Open help from ADVISER ADDIN
        public static string OpenAddinHelp = "addin";
        public static string RootURL = "help_root_url";
        public static string RootAddin = "help_root_addin";
        public static string OnlineRootURL = "online_help_root";
        public static string OnlineStagingRootURL = "online_staging_help_root";
        public static string MaterialsDialog = "help_dialog_materials";
        /// <summary>
        /// Rule-specific URLs are defined relative to this prefix
        /// </summary>
        public static string RulePrepend = "help_rule_";
    }
}
