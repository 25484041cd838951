/*
 * Declares interop types for native image drawing and alpha blending: alignment and fade direction
 * enums, the sequential ImageInfo record filled by IImage.GetImageInfo, the IImage COM interface,
 * and byte-sized enums supplying the four fields of BlendFunction. No behavior lives here; the
 * types fix names, values and memory layout that native calls rely on, so field order, field sizes
 * and enum values must stay as they are.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Security.Permissions;

namespace MellaFen
{
#pragma warning disable 1591

    #region Enums
    
    /// <summary>
    /// Internal, unlike the other enums, so only code in this assembly can use it.
    /// </summary>
    internal enum AFadeDirection
    {
        LeftToRight,
        RightToLeft,
        BottomToTop,
        TopToBottom,
        Blend
    }
    public enum TextHAlignment
    {
        Left,
        Center,
        Right
    }
    public enum TextVAlignment
    {
        Top,
        Middle,
        Bottom
    }

    #endregion

    #region ImageInfo Structure
    /// <summary>
    /// Field order is the native layout: the four uints form a 16-byte GUID, then pixel format,
    /// sizes, resolution and flags; reordering or resizing a field shifts every later one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ImageInfo
    {
        public uint GuidPart1;
        public uint GuidPart2;
        public uint GuidPart3;
        public uint GuidPart4;

        public PixelFormatID pixelFormat;   // 4   // 4 

        public uint Width;      // 4  // 4 
        public uint Height;     // 4  // 4 
        public uint TileWidth;  // 4  // 4 
        public uint TileHeight; // 4  // 4 

        public double Xdpi;     // 8  // 8 
        public double Ydpi;     // 8  // 8 

        public uint Flags;      // 4  // 4
    }

    #endregion

    #region IImage Interface

    /// <summary>
    /// ComImport binds this to the existing native interface with this GUID, and COM calls go by
    /// vtable slot, so methods must keep this order and none can be added or removed in the middle.
    /// </summary>
    [ComImport, Guid("327ABDA9-072B-11D3-9D7B-0000F81EF32E"),
    InterfaceType (ComInterfaceType.InterfaceIsIUnknown),
    ComVisible(true)]
    public interface IImage
    {

    /// <summary>
    /// PreserveSig hands back the native status code as the uint result instead of throwing, so
    /// callers must check it themselves.
    /// </summary>
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][PreserveSig]
    uint GetPhysicalDimension (
            out Size size
        );

    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][PreserveSig]
    uint GetImageInfo(out ImageInfo info);

    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][PreserveSig]
    uint SetImageFlags (
            uint flags
        );

    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][PreserveSig]
    uint Draw(IntPtr hdc, ref Rectangle dstRect, SrcRect srcRect);

    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][PreserveSig]
    uint PushIntoSink ();

    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][PreserveSig]
    uint GetThumbnail (
            uint thumbWidth,
            uint thumbHeight,
            out IImage thumbImage
        );
    }
    #endregion
#pragma warning disable 1591
    #region InterpolationHint
    
    public enum InterpolationHint
    {
        InterpolationHintDefault,

        InterpolationHintNearestNeighbor,
        InterpolationHintBilinear,
        InterpolationHintAveraging,
        InterpolationHintBicubic
    }
    #endregion
#pragma warning restore 1591
    #region BlendOperation
    
    /// <summary>
    /// Byte-backed so each value fits a single-byte field of BlendFunction.
    /// </summary>
    public enum BlendOperation : byte
    {
        AC_SRC_OVER = 0x00
    }
    #endregion

    #region BlendFlags
    
    public enum BlendFlags : byte
    {
        Zero = 0
    }
    #endregion

    #region SourceConstantAlpha
    
    /// <summary>
    /// Constant alpha runs from 0 to 255; these name the two ends, and any byte in between can be
    /// cast in.
    /// </summary>
    public enum SourceConstantAlpha : byte
    {
        Transparent = 0,
        Opaque = 255 // 0xFF
    }
    #endregion

    #region BufferDisposalFlag
    
    public enum BufferDisposalFlag
    {
        BufferDisposalFlagNone = 0,
        BufferDisposalFlagGlobalFree = 1,
        BufferDisposalFlagCoTaskMemFree = 2,
        BufferDisposalFlagUnmapView = 3
    }
    #endregion

    #region AlphaFormat
    
    public enum AlphaFormat : byte
    {
        AC_SRC_ALPHA = 0x01
    }
    #endregion

    #region BlendFunction Structure
    /// <summary>
    /// Four bytes in sequence, matching the Win32 BLENDFUNCTION layout; the fields are plain bytes,
    /// so values from the enums above must be cast when filling them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BlendFunction
    {
        public byte BlendOp;

        public byte BlendFlags;

        public byte SourceConstantAlpha;

        public byte AlphaFormat;


    }
    #endregion
}
