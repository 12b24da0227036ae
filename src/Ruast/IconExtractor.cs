using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Ruast
{
    /// <summary>
    /// Thin wrappers over the Shell32 icon functions. The returned handles are passed to
    /// Icon.FromHandle, which does not take ownership of them.
    /// </summary>
    public static class IconExtractor
    {
        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr ExtractIcon(IntPtr hInst,
             string fileName,
             int index);

        public static int Count(string fileName)
        {
            // Index -1 makes ExtractIcon return the number of icons in the file instead of an icon
            // handle.
            return (int)ExtractIcon(IntPtr.Zero, fileName, -1);
        }

        public static Icon Extract(string fileName, int index)
        {
            try
            {
                // When there is no icon, the handle is zero, and FromHandle throws on it. The
                // catch turns that into null.
                return Icon.FromHandle(ExtractIcon(IntPtr.Zero, fileName, index));
            }
            catch
            {
                return null;
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr ExtractAssociatedIcon(IntPtr hInst, StringBuilder lpIconPath, out ushort lpiIcon);

        public static Icon GetIconOldSchool(string fileName)
        {
            ushort uicon;
            // The buffer starts from the path, which the API reads and may overwrite.
            StringBuilder strB = new StringBuilder(fileName);
            IntPtr handle = ExtractAssociatedIcon(IntPtr.Zero, strB, out uicon);
            Icon ic = Icon.FromHandle(handle);
            return ic;
        }
    }
}
