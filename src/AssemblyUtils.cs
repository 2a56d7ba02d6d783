/*
 * Reads the company and product attributes of an assembly and builds per-user and machine-wide
 * config file paths from them, plus a registry key path used for product values.
 * GetCompanyAndProduct is the base the path helpers call; when either attribute is missing or
 * empty it fills in a fixed default, so the path methods always get non-null names to combine.
 * SetProductInfo stores one registry key path in a static field that the three registry properties
 * read under LocalMachine; until it is set they return an empty string or zero. The field is only
 * written while it is still null or empty, so the first call wins.
 */
using System;
using System.Reflection;

namespace CLRTools
{
    public static class AssemblyUtils
    {
        // Variables
        static string mProductRootKey;

        /// <summary>
        /// Uses the assembly that declares aType, so aType must not be null.
        /// </summary>
        public static bool GetCompanyAndProduct(Type aType, out string aCompany, out string aProduct)
        {
            return GetCompanyAndProduct(aType.Assembly, out aCompany, out aProduct);
        }

        /// <summary>
        /// Returns true only when both attributes were found non-empty during the scan; otherwise
        /// it returns false, with each missing or empty value replaced by its default.
        /// </summary>
        public static bool GetCompanyAndProduct(Assembly aAssembly, out string aCompany, out string aProduct)
        {
            aCompany = null;
            aProduct = null;
            // Look for the attributes.
            var attributes = Attribute.GetCustomAttributes(aAssembly);
            foreach (var attr in attributes)
            {
                // Exact type match, so subclasses of these attribute types are not recognised; an
                // attribute holding an empty string is stored but keeps the scan going and later
                // falls to the default.
                if (attr.GetType() == typeof(AssemblyCompanyAttribute))
                {
                    aCompany = ((AssemblyCompanyAttribute)(attr)).Company;
                }
                else if (attr.GetType() == typeof(AssemblyProductAttribute))
                {
                    aProduct = ((AssemblyProductAttribute)(attr)).Product;
                }
                // If we have both attributes, we are done.
                if (aCompany != null && aProduct != null && aCompany != string.Empty && aProduct != string.Empty)
                    return true;
            }
            // Defaults
            if (string.IsNullOrEmpty(aCompany))
            {
                aCompany = "Autodesk";
            }
            if (string.IsNullOrEmpty(aProduct))
            {
                aProduct = "Autodesk Galnedex Design";
            }

            // Reached whenever either value was missing or empty, even though both outputs now
            // hold usable strings.
            return false;
        }

        /// <summary>
        /// Builds ApplicationData\company\product\file for the current user; a null aFileName gives
        /// the product name plus .config, e.g. company Co and product Tool give
        /// ...\Co\Tool\Tool.config. Only the path is built; no folder or file is created.
        /// </summary>
        public static string GetAppDataConfigFile(Type aType, string aFileName)
        {
            String sCompany = null;
            String sProduct = null;


            // Get the application data path
            GetCompanyAndProduct(aType, out sCompany, out sProduct);

            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // the app data is arranged in company \ product \ filename
            appDataPath = System.IO.Path.Combine(appDataPath, sCompany);
            appDataPath = System.IO.Path.Combine(appDataPath, sProduct);
            // An empty aFileName is not null, so Path.Combine returns the product folder itself
            // rather than the default file.
            if (aFileName != null)
                appDataPath = System.IO.Path.Combine(appDataPath, aFileName);
            else
                appDataPath = System.IO.Path.Combine(appDataPath, sProduct + ".config");
            return appDataPath;
        }

        /// <summary>
        /// Same layout as GetAppDataConfigFile but rooted at CommonApplicationData, the
        /// machine-wide folder shared by all users.
        /// </summary>
        public static string GetCommonAppDataConfigFile(Type aType, string aFileName)
        {
            String sCompany = null;
            String sProduct = null;


            // Get the application data path
            GetCompanyAndProduct(aType, out sCompany, out sProduct);
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // the app data is arranged in company \ product \ filename
            appDataPath = System.IO.Path.Combine(appDataPath, sCompany);
            appDataPath = System.IO.Path.Combine(appDataPath, sProduct);
            if (aFileName != null)
                appDataPath = System.IO.Path.Combine(appDataPath, aFileName);
            else
                appDataPath = System.IO.Path.Combine(appDataPath, sProduct + ".config");
            return appDataPath;
        }

        /// <summary>
        /// Folder holding the file that aType's assembly was loaded from.
        /// </summary>
        public static string GetAppPath(Type aType)
        {
            return System.IO.Path.GetDirectoryName(Assembly.GetAssembly(aType).Location);
        }

        /// <summary>
        /// Builds the registry path once and ignores later calls, e.g. company Co, product Tool and
        /// release 1 give Software\Co\Tool\1.
        /// </summary>
        public static void SetProductInfo(string aCompany, string aProduct, string aRelease)
        {
            if (string.IsNullOrEmpty(mProductRootKey))
            {
                mProductRootKey = @"Software\" + aCompany +
                                           @"\" + aProduct +
                                           @"\" + aRelease;
            }
        }

        /// <summary>
        /// Reads SerialNumber under the stored key. A missing key makes OpenSubKey return null so
        /// GetValue throws, and a non-string value makes the cast throw; the catch turns every such
        /// failure into an empty string.
        /// </summary>
        public static string ProductSerialNumber
        {
            get
            {
                if (string.IsNullOrEmpty(mProductRootKey))
                {
                    return string.Empty;
                }
                else
                {
                    try
                    {
                        using (Microsoft.Win32.RegistryKey lKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(mProductRootKey, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            object rootValue = lKey.GetValue("SerialNumber");
                            if (rootValue == null)
                            {
                                return string.Empty;
                            }

                            return (string)rootValue;
                        }
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Reads Locale as a culture name and converts it to its LCID, e.g. "de-DE" gives 1031.
        /// Zero comes back when the key is unset, the value is missing, or GetCultureInfo throws
        /// for an unknown name.
        /// </summary>
        public static int ProductInstalledLocale
        {
            get
            {
                if (string.IsNullOrEmpty(mProductRootKey))
                {
                    return 0;
                }
                else
                {
                    try
                    {
                        using (Microsoft.Win32.RegistryKey lKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(mProductRootKey, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            object rootValue = lKey.GetValue("Locale");
                            if (rootValue == null)
                            {
                                return 0;
                            }

                            return System.Globalization.CultureInfo.GetCultureInfo((string)rootValue).LCID;
                        }
                    }
                    catch
                    {
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as ProductSerialNumber, but reads ProductLine from a CadManagerControl
        /// subkey beneath the stored key.
        /// </summary>
        public static string ProductLine
        {
            get
            {
                if (string.IsNullOrEmpty(mProductRootKey))
                {
                    return string.Empty;
                }
                else
                {
                    try
                    {
                        using (Microsoft.Win32.RegistryKey lKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(mProductRootKey + @"\CadManagerControl", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            object rootValue = lKey.GetValue("ProductLine");
                            if (rootValue == null)
                            {
                                return string.Empty;
                            }

                            return (string)rootValue;
                        }
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
            }
        }
    }
}
