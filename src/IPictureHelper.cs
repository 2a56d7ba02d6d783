/*
 * Converts between System.Drawing images and OLE picture objects for COM add-ins. An image becomes
 * a GDI bitmap handle, which is wrapped in a PICTDESC and passed to OleCreatePictureIndirect with
 * ownership handed over. Icons are first turned into bitmaps. The reverse path accepts only
 * bitmap-type pictures and copies them through Image.FromHbitmap. The extension methods and the
 * wrappers that return object all forward to these two conversions.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace CLRTools
{
/// <summary>
/// Helper class containing Icon/Image to IPictureDisp conversion methods
/// Code from http://support.microsoft.com/default.aspx?scid=kb;en-us;311303
/// </summary>
public static class IPictureHelper
{
    /// <summary>
    /// Sequential layout lets this class marshal as the native PICTDESC structure. The field order
    /// must stay: size, type, bitmap handle, palette handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
        internal class PICTDESC
        {
            /// <summary>
            /// The native call reads the structure size from this first field.
            /// </summary>
            internal int cbSizeOfStruct     = 
                                Marshal.SizeOf(typeof(IPictureHelper.PICTDESC));
            internal int  picType           = (int)IPictureHelper.PICTYPE.PICTYPE_BITMAP;
            internal IntPtr hbitmap         = IntPtr.Zero;
	        internal IntPtr hpal            = IntPtr.Zero;

            internal PICTDESC(Bitmap bitmap)
	        {
		        // GetHbitmap creates a new GDI bitmap. It is not freed here, because its ownership
		        // passes to the picture through the fOwn argument.
		        this.hbitmap = bitmap.GetHbitmap();
	        }
        }

    /// <summary>
    /// These values mirror the OLE picture type codes; only the bitmap value is used.
    /// </summary>
    private enum PICTYPE : int
    {
        PICTYPE_UNINITIALIZED = -1,
		
        PICTYPE_NONE          =  0,
		
        PICTYPE_BITMAP        =  1,
		
        PICTYPE_METAFILE      =  2,
		
        PICTYPE_ICON          =  3,
		
        PICTYPE_ENHMETAFILE   =  4       
    }; 

    const int S_OK = 0;

    const string LibraryName = "oleaut32.dll";

    /// <summary>
    /// ExactSpelling binds to the export under exactly this name.
    /// </summary>
    [DllImport(LibraryName, ExactSpelling = true, CharSet = CharSet.Ansi)]
    static extern int OleCreatePictureIndirect(
        [In] PICTDESC lpPictDesc,
        ref Guid      riid,
        [MarshalAs(UnmanagedType.Bool)] bool fOwn,
        [MarshalAs(UnmanagedType.Interface)] out object lplpvObj
    );

    public static stdole.IPictureDisp ImageToIPictureDisp(Image img)
    {
        if (img == null)
        {
            return null;
        }
        Bitmap bitmap = img as Bitmap;
        // Images that are not Bitmap instances, such as metafiles, give null instead of being
        // converted.
        if (bitmap == null)
        {
            return null;
        }
        
        IPictureHelper.PICTDESC pictdesc = new IPictureHelper.PICTDESC(bitmap);
        // Requests the IPictureDisp interface by its COM interface ID.
        Guid iidIPictureDisp = typeof(stdole.IPictureDisp).GUID;
        object picture       = null;

        // With fOwn set to true, the picture object owns the bitmap handle and destroys it when it
        // is released. Any nonzero HRESULT gives null.
        int hr = OleCreatePictureIndirect(pictdesc, ref iidIPictureDisp, true, out picture);
        if (hr == S_OK)
        {
            return picture as stdole.IPictureDisp;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Converts an Icon to an Ipicture Disp
    /// </summary>
    /// <param name="ico"></param>
    /// <returns></returns>
    public static object IconToIPicture(System.Drawing.Icon ico) 
    {
        if (ico == null)
        {
            return null;
        }
        // The icon is converted to a Bitmap first, because ImageToIPictureDisp accepts only
        // bitmaps. The picture owns its own copy of the pixels, so the Bitmap is disposed here.
        using (Bitmap lBitmap = ico.ToBitmap())
        {
            return IPictureHelper.ImageToIPictureDisp(lBitmap);
        }
    }
        
    /// <summary>
    /// Converts an Image to an Ipicture Disp
    /// </summary>
    /// <param name="img"></param>
    /// <returns></returns>
    public static object ImageToIPicture(Image img) 
    {
        return ImageToIPictureDisp(img);
    }
                
    /// <summary>
    /// Converts an Ipicturedisp to an image
    /// </summary>
    /// <param name="pict"></param>
    /// <returns>Image or null upon exception</returns>
    public static Image IPictureToImage(stdole.IPictureDisp pict)
    {
        if (pict == null) 
        {
            return null;
        }
        // Only bitmap pictures (type 1) are read; icons and metafiles return null.
        if (pict.Type != (short)PICTYPE.PICTYPE_BITMAP)
        {
            return null;
        }
        // FromHbitmap copies the picture's bitmap and palette into a new managed Image, and the
        // picture keeps ownership of its handles.
        return Image.FromHbitmap(new IntPtr(pict.Handle), new IntPtr(pict.hPal));
    }

    /// <summary>
    /// Converts an Icon to an IPictureDisp Extension Method
    /// </summary>
    /// <param name="ico">This </param>
    /// <returns></returns>
    public static object ToIPicture(this System.Drawing.Icon ico) 
    {
        return IPictureHelper.IconToIPicture(ico);
    }
        
    /// <summary>
    /// Converts an Image to an IPictureDisp as an Extension Method
    /// </summary>
    /// <param name="img"></param>
    /// <returns></returns>
    public static object ToIPicture(this System.Drawing.Image img) 
    {
        return IPictureHelper.ImageToIPicture(img);
    }

    /// <summary>
    /// Converts an Image to an IPictureDisp as an Extension Method
    /// </summary>
    /// <param name="img"></param>
    /// <returns></returns>
    public static stdole.IPictureDisp ToIPictureDisp(this System.Drawing.Image img) 
    {
        return IPictureHelper.ImageToIPictureDisp(img);
    }

    /// <summary>
    /// Converts an Ipicturedisp to an image as an extension method
    /// </summary>
    /// <param name="pict"></param>
    /// <returns>Image or null upon exception</returns>
    public static System.Drawing.Image ToImage(this stdole.IPictureDisp pict)
    {
        return IPictureHelper.IPictureToImage(pict);
    }
}
}
