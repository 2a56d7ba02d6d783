/*
 * Wraps a native library, reached through the nested NativeMethods P/Invoke declarations, that
 * holds a product-information handle describing this application. StartCIP and StartCER each
 * create the handle on first use when given a main assembly and fill it through InitProdInfo, then
 * pass it to the library's start call or attach a window handle to it. ExitCERCIP notifies the
 * library, releases the handle and frees the GDI bitmap made from the icon. The handle, the icon
 * bitmap and the started flag are static, so one handle is shared by the whole process.
 * InitProdInfo also calls AssemblyUtils.SetProductInfo, which fixes the registry key the serial
 * number is then read from.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Diagnostics;

namespace CLRTools
{
    public static class CERCIPInterop
    {
        // Variables
        static IntPtr mProdInfo = IntPtr.Zero;
        /// <summary>
        /// GDI bitmap handle from Bitmap.GetHbitmap, kept so ExitCERCIP can free it with
        /// DeleteObject.
        /// </summary>
        static IntPtr mGDIAppIcon = IntPtr.Zero;
        /// <summary>
        /// Makes StartCIP send OnStartApp once until ExitCERCIP clears the flag.
        /// </summary>
        static bool mCIPInit = false;


        #region Public methods

        /// <summary>
        /// If a handle already exists, for instance from StartCER, it is reused and the arguments
        /// are ignored. If the native library cannot create a handle, the method returns without
        /// setting the started flag, so a later call tries again.
        /// </summary>
        public static void StartCIP(
             System.Reflection.Assembly aMainAssembly = null,
             string aReleaseString = null,
             string aBuildString = null,
             Type aType = null,
             Bitmap aIcon = null
            )
        {
            if (mCIPInit)
            {
                return;
            }

            if ((aMainAssembly != null) && (mProdInfo == IntPtr.Zero))
            {
                mProdInfo = NativeMethods.CreateProductInfo();
                if (mProdInfo == IntPtr.Zero)
                {
                    return;
                }
                InitProdInfo(mProdInfo, aMainAssembly, aReleaseString, aBuildString, aType, aIcon);
            }


            Debug.Assert(mProdInfo != IntPtr.Zero);

            // Runs after InitProdInfo, so the library receives a filled handle.
            NativeMethods.OnStartApp(mProdInfo);

            mCIPInit = true;
        }

        /// <summary>
        /// Shares the handle with StartCIP: whichever runs first creates and fills it, and the
        /// other reuses it. It has no started flag, so each call registers the given window handle
        /// again.
        /// </summary>
        public static void StartCER(IntPtr aHandle,
            System.Reflection.Assembly aMainAssembly,
            string aReleaseString,
             string aBuildString,
             Type aType,
             Bitmap aIcon)
        {
            if ((aMainAssembly != null) && (mProdInfo == IntPtr.Zero))
            {
                mProdInfo = NativeMethods.CreateProductInfo();
                if (mProdInfo == IntPtr.Zero)
                {
                    return;
                }
                InitProdInfo(mProdInfo, aMainAssembly, aReleaseString, aBuildString, aType, aIcon);
            }


            Debug.Assert(mProdInfo != IntPtr.Zero);

            NativeMethods.SetCERHandle(mProdInfo, aHandle);
        }

        /// <summary>
        /// The started flag is cleared first so StartCIP can run again after exit.
        /// </summary>
        public static void ExitCERCIP()
        {
            mCIPInit = false;

            if (mProdInfo != IntPtr.Zero)
            {
                // OnExitApp is called before ReleaseProductInfo so it still gets a live handle;
                // the field is then zeroed so a later start creates a fresh one.
                NativeMethods.OnExitApp(mProdInfo);
                NativeMethods.ReleaseProductInfo(mProdInfo);
                mProdInfo = IntPtr.Zero;
            }

            if (mGDIAppIcon != IntPtr.Zero)
            {
                // The native side was given only the bitmap's handle, so the GDI object is deleted
                // here rather than when InitProdInfo returns.
                CLRTools.NativeMethods.DeleteObject(mGDIAppIcon);
                mGDIAppIcon = IntPtr.Zero;
            }
        }
        #endregion

        #region Local methods

        // Initialize and setup the product information:
        // The MinCIP DLL requires SO much information that's not otherwise needed.  We
        // provide the ability to get the information by decorating the main assembly with
        // custom attributes.

        static void InitProdInfo(IntPtr aProdInfo, System.Reflection.Assembly aMainAssembly,
            string aReleaseString,
            string aBuildString,
            Type aType,
            Bitmap aIcon)
        {

            string path = aMainAssembly.Location;

            if (path != null)
            {
                NativeMethods.SetCompleteModulePath(aProdInfo, path);
                // The folder form ends in a backslash, e.g. C:\App\bin\tool.exe gives C:\App\bin\.
                NativeMethods.SetModulePath(aProdInfo, Path.GetDirectoryName(path) + @"\");
                NativeMethods.SetDumpFile(aProdInfo, Path.Combine(Path.GetTempPath(), "SimDFM_minidump.dmp"));
            }
            // Locale comes from ThreadHelper.CurrentUICulture, so the UI culture must be set
            // before initialisation.
            NativeMethods.SetLocaleId(aProdInfo, ThreadHelper.CurrentUICulture.LCID);
            string tls = ThreadHelper.CurrentUICulture.ThreeLetterWindowsLanguageName;
            // Localized resource file looked for in a subfolder named by the three-letter Windows
            // language name, beside the main assembly, e.g. bin\DEU\.
            string file = Path.Combine(Path.GetDirectoryName(path), tls, "MC3Res.dll");

            // Alternate files are enabled only when the low byte of the LCID, its primary
            // language, is not 9 and the localized file exists. LCID 0x0407 gives 0x07, so with
            // the file present the code and alternate files are set; 0x0409 gives 0x09 and always
            // takes the empty code.
            if (((ThreadHelper.CurrentUICulture.LCID & 0x000000FF) == 0x00000009) || !File.Exists(file))
            {
                NativeMethods.SetLocaleCode(aProdInfo, string.Empty);
                NativeMethods.SetUseAltFiles(aProdInfo, false);
            }
            else
            {
                NativeMethods.SetLocaleCode(aProdInfo, tls);
                NativeMethods.SetUseAltFiles(aProdInfo, true);
            }

            NativeMethods.SetServerName(aProdInfo, "https://errorreport.autodesk.com");

            NativeMethods.SetReleaseVer(aProdInfo, aReleaseString);
            NativeMethods.SetBuildNumber(aProdInfo, aBuildString);

            String company = null;
            String product = null;
            // Without a type, the attributes are read from the main assembly itself.
            AssemblyUtils.GetCompanyAndProduct(aType != null ? aType.Assembly : aMainAssembly, out company, out product);
            // GetCompanyAndProduct never leaves these null, so the names and the key below always
            // have text.
            NativeMethods.SetCompanyName(aProdInfo, company);
            NativeMethods.SetProductName(aProdInfo, product);
            // Same Software\company\product\release shape that SetProductInfo builds, so both
            // sides point at one key unless SetProductInfo already ran with other values.
            NativeMethods.SetRegKey(aProdInfo, @"Software\" + company + @"\" + product + @"\" + aReleaseString);
            AssemblyUtils.SetProductInfo(company, product, aReleaseString);

            // Must follow SetProductInfo, because ProductSerialNumber reads the key stored there
            // and returns an empty string while it is unset or missing.
            NativeMethods.SetSerialNum(aProdInfo, AssemblyUtils.ProductSerialNumber);

            NativeMethods.SetUseAppIcon(aProdInfo, true);

            if (aIcon != null)
            {
                mGDIAppIcon = aIcon.GetHbitmap();
                NativeMethods.SetIconId(aProdInfo, mGDIAppIcon);
            }

            string lCIPBeta = System.Environment.GetEnvironmentVariable("CIP_BETA");
            // Beta only when CIP_BETA is exactly "1"; values such as "true" or " 1", or no
            // variable at all, count as not beta.
            NativeMethods.SetIsBeta(aProdInfo, (!string.IsNullOrEmpty(lCIPBeta)) && (lCIPBeta.Equals("1")));

            NativeMethods.SetOnlyCreateDump(aProdInfo, false);

            string file_name;
            MachineInfo info = new MachineInfo();
            // MachineInfo picks the 64bit or 32bit subfolder of the config path built below.
            if (info.Is64BitCPU)
            {
                file_name = @"64bit\upiconfig.xml";
            }
            else
            {
                file_name = @"32bit\upiconfig.xml";
            }

            string upiPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), @"..\..\UPI\simdfmdata", file_name));

            // The setting is optional: without the file no config path is passed to the library.
            if (File.Exists(upiPath))
            {
                NativeMethods.SetDevConfig(aProdInfo, upiPath);
            }

        }

        #endregion

        public static void InstrumentCommandFired(string aCommandId, bool aSource, string aCommandStr)
        {
        }

        public static void FileStateFired(string aStateName, string aFilePath, bool aSuccess)
        {
        }

        /// <summary>
        /// P/Invoke declarations for the native library, all stdcall. Every setter and the start,
        /// exit and release calls take the handle from CreateProductInfo as first argument;
        /// CreateProductInfo and the three getters take none. LPTStr strings are marshalled as
        /// UTF-16 on Windows.
        /// </summary>
        static class NativeMethods
        {
            const string LibraryName = "libcercip.dll";

            /***
            * make product information type
            */
            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern IntPtr CreateProductInfo();

            /***
            * release product information type
            * @param[in] aProdInfo product information type to release
            */
            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void ReleaseProductInfo(IntPtr aProdInfo);

            /***
            * Set CER window to receive extra message.
            * @param[in] aProdInfo product information type to release
            * @param[in] aFormHwnd CER window handle
            */
            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetCERHandle(IntPtr aProdInfo, IntPtr aFormHwnd);

            /* start up corresponding to application launch */
            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void OnStartApp(IntPtr aProdInfo);

            /* exit corresponding to application exit */
            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void OnExitApp(IntPtr aProdInfo);

            /* SETTER methods */
            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetCompleteModulePath(IntPtr aProdInfo, [MarshalAs(UnmanagedType.LPTStr)] string aPath);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetModulePath(IntPtr aProdInfo, [MarshalAs(UnmanagedType.LPTStr)] string aPath);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetDumpFile(IntPtr aProdInfo, [MarshalAs(UnmanagedType.LPTStr)] string aPath);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetLocaleCode(IntPtr aProdInfo, [MarshalAs(UnmanagedType.LPTStr)] string aCode);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetRegKey(IntPtr aProdInfo, [MarshalAs(UnmanagedType.LPTStr)] string aString);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetSerialNum(IntPtr aProdInfo, [MarshalAs(UnmanagedType.LPTStr)] string aString);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetServerName(IntPtr aProdInfo, [MarshalAs(UnmanagedType.LPTStr)] string aString);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetProductName(IntPtr aProdInfo, [MarshalAs(UnmanagedType.LPTStr)] string aString);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetReleaseVer(IntPtr aProdInfo, [MarshalAs(UnmanagedType.LPTStr)] string aString);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetCompanyName(IntPtr aProdInfo, [MarshalAs(UnmanagedType.LPTStr)] string aString);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetBuildNumber(IntPtr aProdInfo, [MarshalAs(UnmanagedType.LPTStr)] string aString);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetDevConfig(IntPtr aProdInfo, [MarshalAs(UnmanagedType.LPTStr)] string aString);

            /// <summary>
            /// Takes a Windows LCID as a plain int.
            /// </summary>
            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetLocaleId(IntPtr aProdInfo, int aId);

            /// <summary>
            /// Booleans use I1, a single byte, rather than the four-byte Win32 BOOL the marshaller
            /// defaults to.
            /// </summary>
            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetUseAppIcon(IntPtr aProdInfo, [MarshalAs(UnmanagedType.I1)] bool aOn);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetUseAltFiles(IntPtr aProdInfo, [MarshalAs(UnmanagedType.I1)] bool aOn);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetIsBeta(IntPtr aProdInfo, [MarshalAs(UnmanagedType.I1)] bool aOn);

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetOnlyCreateDump(IntPtr aProdInfo, [MarshalAs(UnmanagedType.I1)] bool aOn);

            /// <summary>
            /// In this file it receives the GDI bitmap handle from GetHbitmap.
            /// </summary>
            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            internal static extern void SetIconId(IntPtr aProdInfo, IntPtr aId);

            /* less important getters */
            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            [return: MarshalAs(UnmanagedType.LPTStr)]
            internal static extern string GetCIPUserGuid();

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            [return: MarshalAs(UnmanagedType.I8)]
            internal static extern long GetCIPCrashCount();

            [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
            [return: MarshalAs(UnmanagedType.SysInt)]
            internal static extern int GetCIPLocaleID();
        }
    }
}
