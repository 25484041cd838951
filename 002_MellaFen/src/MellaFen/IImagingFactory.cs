using System;
using System.Runtime.InteropServices;

namespace MellaFen
{
    /// <summary>
    /// The phone's imaging factory (COM class 327ABDA8-072B-11D3-9D7B-0000F81EF32E). Only the first
    /// slots of its vtable are declared, up to the two that ASkin calls.
    /// </summary>
    [ComImport, Guid("327ABDA7-072B-11D3-9D7B-0000F81EF32E"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImagingFactory
    {
        [PreserveSig]
        uint CreateImageFromStream();

        [PreserveSig]
        uint CreateImageFromFile([MarshalAs(UnmanagedType.LPWStr)] string filename, out IImage image);

        [PreserveSig]
        uint CreateImageFromBuffer([MarshalAs(UnmanagedType.LPArray)] byte[] buffer, uint size,
            BufferDisposalFlag disposalFlag, out IImage image);
    }

    /// <summary>
    /// The GDI+ pixel format ids that ImageInfo carries, the same values as
    /// System.Drawing.Imaging.PixelFormat.
    /// </summary>
    public enum PixelFormatID
    {
        PixelFormat16bppRGB565 = 0x00021005,
        PixelFormat24bppRGB = 0x00021808,
        PixelFormat32bppRGB = 0x00022009,
        PixelFormat32bppARGB = 0x0026200A,
        PixelFormat32bppPARGB = 0x000E200B
    }

    /// <summary>
    /// Source rectangle of IImage.Draw, left, top, right, bottom. Callers pass null or
    /// IntPtr.Zero for the whole image; both reach the native side as a null pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class SrcRect
    {
        public int Left, Top, Right, Bottom;

        public static implicit operator SrcRect(IntPtr p) { return null; }
    }
}
