/*
 * Builds help URLs from the product's application settings and opens them in the browser
 * registered for HTTP. The constructor reads the product assembly's configuration file once and
 * derives four roots: local help and add-in folders resolved as file URIs, and online context and
 * search roots that embed the release and the UI culture's three-letter Windows language name.
 * SearchHelp, OpenHelpUrl and OpenOfflineHelpDownloadUrl all end by starting the cached browser
 * executable with the URL as its argument. UpdateBaseUrl can later re-point the two local roots at
 * another folder, while the online roots keep their constructor values.
 */
using System;
using System.Reflection;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace CLRTools
{
    /// <summary>
    /// Implements retrieval of help system URLs in Offline and Online modes.
    /// </summary>
    internal class HelpSystem : IHelpSystem
    {
        /// <summary>
        /// Settings of the product's executable configuration. A missing key yields null from the
        /// indexer, so the following .Value throws; GetBaseUrl uses that throw to fall back to the
        /// culture-neutral key.
        /// </summary>
        private KeyValueConfigurationCollection mConfig               = null;
        /// <summary>
        /// mBaseURL and mBaseAddin hold absolute file URIs, mOnlineBaseURL ends in a slash,
        /// mSearchURL ends in a query holding a TOKEN placeholder, and mDefaultBrowser caches the
        /// browser path once it has been read.
        /// </summary>
        private string mBaseURL, mBaseAddin, mOnlineBaseURL, mSearchURL, mDefaultBrowser;
        /// <summary>
        /// Release segment inserted into the online URLs and the offline-download address.
        /// </summary>
        private string mOnlineHelpRelease;

        /// <summary>
        /// Constructor, provides assembly containing references URLs and write-access
        /// to the application's configuration file.
        /// </summary>
        /// <param name="aAssemblyOfProduct"></param>
        public HelpSystem(Assembly aAssemblyOfProduct, string aOnlineHelpRelease)
        {
            // Any failure is only traced, so fields assigned after the failing step keep their
            // null value.
            try
            {
                // Opens the configuration of the product assembly passed in, not the configuration
                // of this library.
                Configuration conf = ConfigurationManager.OpenExeConfiguration(aAssemblyOfProduct.Location);
                mConfig             = conf.AppSettings.Settings;
                mOnlineHelpRelease  = aOnlineHelpRelease;
                mBaseURL            = GetBaseUrl(HelpUrl.RootURL);
                mBaseAddin          = GetBaseUrl(HelpUrl.RootAddin);
                // Both online roots read the UI culture here, so a later culture change is not
                // reflected in them.
                mOnlineBaseURL      = GetOnlineUrl(aAssemblyOfProduct);
                mSearchURL          = GetSearchUrl(aAssemblyOfProduct);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message, "HelpSystem");
            }
        }

        private string GetBaseUrl(string aKey)
        {
            try
            {
                // Default - with current UI culture ...
                string lang = ThreadHelper.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
                lang        = lang + "_"  + aKey;
                Uri uri     = new Uri(Path.GetFullPath((Path.Combine(
                                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
                                    mConfig[lang].Value))));
                return uri.AbsoluteUri;
            }
            catch
            {
                // Fallback to the culture-neutral key; an exception thrown here propagates to the
                // caller.
                Uri uri     = new Uri(Path.GetFullPath((Path.Combine(
                                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
                                    mConfig[aKey].Value))));
                return uri.AbsoluteUri;
            }
        }

        /// <summary>
        /// Same culture-first lookup as the other overload, but the setting is resolved against the
        /// folder the caller supplies instead of this library's folder.
        /// </summary>
        private string GetBaseUrl(string sLocalHelpPath, string aKey)
        {
            try
            {   
                // Default - with current UI culture ...
                string lang = ThreadHelper.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
                lang        = lang + "_"  + aKey;
                Uri uri     = new Uri(Path.GetFullPath((Path.Combine(sLocalHelpPath, mConfig[lang].Value))));
                return uri.AbsoluteUri;
            }
            catch
            {
                Uri uri     = new Uri(Path.GetFullPath((Path.Combine(sLocalHelpPath, mConfig[aKey].Value))));
                return uri.AbsoluteUri;
            }
        }

        /// <summary>
        /// Online root = root setting value + fixed product segment + release + "/" + language +
        /// "/". For release 2019 and an English (US) UI culture the result ends in /2019/ENU/. The
        /// staging root setting is chosen whenever the staging environment variable is defined,
        /// whatever its value.
        /// </summary>
        private string GetOnlineUrl(Assembly aAssemblyOfProduct)
        {
            String lPrefix = ThreadHelper.CurrentUICulture.ThreeLetterWindowsLanguageName;
            string useStagingWiki = Environment.GetEnvironmentVariable("JALRANIX_STAGING_WIKI");
            return mConfig[useStagingWiki == null ? 
                HelpUrl.OnlineRootURL : HelpUrl.OnlineStagingRootURL
                ].Value + "SIMDFM/" + mOnlineHelpRelease + "/" + lPrefix + "/";
        }

        /// <summary>
        /// Same root as GetOnlineUrl, followed by a query whose literal TOKEN placeholder
        /// SearchHelp later replaces with the escaped search text.
        /// </summary>
        private string GetSearchUrl(Assembly aAssemblyOfProduct)
        {
            String lPrefix = ThreadHelper.CurrentUICulture.ThreeLetterWindowsLanguageName;

            string useStagingWiki = Environment.GetEnvironmentVariable("JALRANIX_STAGING_WIKI");

            return mConfig[useStagingWiki == null ? 
                HelpUrl.OnlineRootURL : HelpUrl.OnlineStagingRootURL
                ].Value + "SIMDFM/" + mOnlineHelpRelease + "/" + lPrefix + "/?query=TOKEN";
        }

        #region IHelpSystem Members

       /// <summary>
       /// Searches the help system for the given string. Single search can contain multiple queries.
       /// Wilcards (*) are allowed.
       /// </summary>
       /// <param name="aSearchString">Search string</param>
       /// <param name="aOnline">If true, use the manufacturer's online help system</param>
        public void SearchHelp(string aSearchString, bool aOnline)
        {
            try
            {
                // Spaces and characters that would end or split the query value, such as '&', '#',
                // '+' or '=', are escaped, so "mesh size" becomes mesh%20size. The '*' wildcard
                // passes through unchanged.
                aSearchString = Uri.EscapeDataString(aSearchString).Replace("%2A", "*");

                string lUrl;
                if (aOnline == true)
                {
                    // Replace substitutes every occurrence of TOKEN, so the search text appears
                    // once only if the root setting itself does not contain that text.
                    lUrl = mSearchURL.Replace("TOKEN", aSearchString);
                }
                else
                {
                    lUrl = mBaseURL + "/index.html?query=" + aSearchString;
                }
                // The browser executable is started directly with the URL as its argument. Any
                // failure, including reading the browser from the registry, is traced and
                // swallowed.
                new Process
                {
                    StartInfo = { FileName = getDefaultBrowser(), Arguments = lUrl }
                }.Start();
            }
            catch (Exception e)
            {
                Trace.WriteLine("SearchHelp error, " + e.Message, "HelpSystem");
            }

        }

        /// <summary>
        /// Opens the specified URL using the user's default browser.
        /// </summary>
        /// <param name="aUrl">Fully qualified URL</param>
        public void OpenFullUrl(string aUrl)
        {
            // Unlike SearchHelp, this method does not catch anything: a failure to read the
            // browser or to start it propagates, and OpenHelpUrl turns it into a false result.
            new Process
            {
                StartInfo = {
                        Arguments = aUrl,
                        FileName  = getDefaultBrowser()
                }
            }.Start();
        }

        /// <summary>
        /// Opens the specified help URL in the user's default browser.
        /// </summary>
        /// <param name="aUrl">help URL, corresponding to a help context ID</param>
        /// <param name="aOnline">optional flag indicating if URL is for online or local help system</param>
        public bool OpenHelpUrl(string aUrl, bool aOnline, bool aAddin, Control aParentCtrl)
        {
            // Holds the caller's cursor so that the finally block can restore it after the busy
            // cursor has been shown.
            Cursor lCurCur = null;
            try
            {
                if (aParentCtrl != null)
                {
                    lCurCur = aParentCtrl.Cursor;
                    aParentCtrl.Cursor = Cursors.AppStarting;
                }
                string lUrl;
                if (aOnline == true)
                {
                    lUrl = mOnlineBaseURL;
                    // Context names are looked up in settings in lower case. An unknown name
                    // throws on .Value and the method returns false, while an empty name opens the
                    // bare online root.
                    lUrl = string.IsNullOrEmpty(aUrl) ? lUrl : lUrl + "?contextId=" + mConfig[aUrl.ToLower()].Value;
                }
                else if (!aAddin) //help_root_url
                {
                    // Without a local index page the local help counts as absent, and the method
                    // returns false without opening anything.
                    lUrl = mBaseURL + "/index.html";
                    if (!IsUriValid(lUrl))
                    {
                        return false;
                    }

                    lUrl = mBaseURL;
                    // A known name maps to contexthelp/<setting value>.htm under the local root,
                    // and a missing page falls back to the index page. An unknown name still
                    // throws and returns false.
                    lUrl += string.IsNullOrEmpty(aUrl) ? "/index.html" : "/contexthelp/" + mConfig[aUrl.ToLower()].Value + ".htm";
                    if (!IsUriValid(lUrl))
                    {
                        lUrl = mBaseURL + "/index.html";
                    }
                }
                else //help_root_addin
                {
                    // Add-in help always opens its index page; aUrl is ignored and the file is not
                    // checked.
                    lUrl = mBaseAddin + "/index.html";
                }
                Trace.WriteLine("Help requested for item '" + aUrl + "' resolved to URL '" + lUrl + "'");
                OpenFullUrl(lUrl);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("OpenHelpUrl error, " + e.Message, "HelpSystem");
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early false returns, so the busy cursor
                // does not stay on the parent.
                if (lCurCur != null && aParentCtrl != null)
                    aParentCtrl.Cursor = lCurCur;
            }
        }
        
        /// <summary>
        /// Updates the applications IHelpSystem instance's mBaseUrl.
        /// </summary>
        /// <param name="sLocalHelpPath">Path to LocalHelp</param>
        public void UpdateBaseUrl(string sLocalHelpPath)
        {
            // Only the local roots are recomputed. An exception from the add-in lookup leaves
            // mBaseURL already changed and reaches the caller uncaught.
            this.mBaseURL   = GetBaseUrl(sLocalHelpPath, HelpUrl.RootURL);
            this.mBaseAddin = GetBaseUrl(sLocalHelpPath, HelpUrl.RootAddin);
        }

        /// <summary>
        /// Opens the web page for the files for Adviser Offline help download.
        /// </summary>
        public void OpenOfflineHelpDownloadUrl()
        {
            // The release string becomes the suffix of the download address, for example -2019
            // with the factory's release.
            OpenFullUrl(string.Format("www.vendor.example/adviser-offlinehelp-{0}",  this.mOnlineHelpRelease));
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Returns the default browser, i.e. the application associated with the
        /// HTTP command.
        /// </summary>
        /// <returns></returns>
        private string getDefaultBrowser()
        {
            // The browser path is read from the registry at most once per instance and reused
            // afterwards.
            if (mDefaultBrowser != null && mDefaultBrowser.Length > 0)
            {
                return mDefaultBrowser;
            }
            // Otherwise, fetch it from the registry ...
            Microsoft.Win32.RegistryKey lKey = null;
            try
            {
                // The key's default value is a command line such as "C:\Browser\browser.exe" -url
                // "%1".
                lKey            = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("HTTP\\shell\\open\\command", false);
                // Quotes are removed and the text lower-cased, so the example becomes
                // c:\browser\browser.exe -url %1.
                mDefaultBrowser = lKey.GetValue(null).ToString().ToLower().Replace("\"", "");
                // If arguments follow the executable, everything after the last ".exe" is cut off,
                // leaving c:\browser\browser.exe; a value that already ends in exe is kept whole.
                if (!mDefaultBrowser.EndsWith("exe"))
                {
                    mDefaultBrowser = mDefaultBrowser.Substring(0, mDefaultBrowser.LastIndexOf(".exe") + 4);
                }
            }
            finally
            {
                // The key is closed on every path, and exceptions still propagate to the caller.
                if (lKey != null)
                {
                    lKey.Close();
                }
            }
            return mDefaultBrowser;
        }

        /// <summary>
        /// Turns a file URI back into a local path and checks that the file exists. A string that
        /// is not an absolute URI throws UriFormatException, which OpenHelpUrl catches.
        /// </summary>
        private bool IsUriValid(string sUri)
        {
            Uri _url = new Uri(sUri);

            if (!File.Exists(_url.LocalPath))
                return false;
            else
                return true;

        }


        #endregion
    }
}
