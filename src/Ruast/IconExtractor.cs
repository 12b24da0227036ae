using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Ruast
{
    /// <summary>
    /// Thin wrappers over the Shell32 icon functions. Icon.FromHandle does not take ownership of
    /// the returned handles, so each icon is cloned into one that owns its own copy, and the
    /// handle is destroyed.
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
            IntPtr handle = IntPtr.Zero;
            try
            {
                // When there is no icon, the handle is zero, and FromHandle throws on it. The
                // catch turns that into null.
                handle = ExtractIcon(IntPtr.Zero, fileName, index);
                return (Icon)Icon.FromHandle(handle).Clone();
            }
            catch
            {
                return null;
            }
            finally
            {
                DestroyIcon(handle);
            }
        }

        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr ExtractAssociatedIcon(IntPtr hInst, StringBuilder lpIconPath, out ushort lpiIcon);

        public static Icon GetIconOldSchool(string fileName)
        {
            ushort uicon;
            // The buffer starts from the path, which the API reads and may overwrite with a path
            // of up to MAX_PATH (260) characters, so it has room for that.
            StringBuilder strB = new StringBuilder(fileName, 260);
            IntPtr handle = ExtractAssociatedIcon(IntPtr.Zero, strB, out uicon);
            Icon ic = (Icon)Icon.FromHandle(handle).Clone();
            DestroyIcon(handle);
            return ic;
        }
    }
}
