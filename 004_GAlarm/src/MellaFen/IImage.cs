/*
 * Declares the imaging library's COM IImage interface and the ImageInfo record that its
 * GetImageInfo call fills.
 */
using System;
using System.Drawing;

namespace MellaFen
{
    /// <summary>
    /// Methods must stay in this order because COM calls them by slot; each returns the native
    /// result code as a uint, and the Guid selects the interface.
    /// </summary>
    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown), System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.Guid("327ABDA9-072B-11D3-9D7B-0000F81EF32E")]
    public interface IImage        //: IUnknown
    {
        uint GetPhysicalDimension(
            out Size size);
        uint GetImageInfo(
            out ImageInfo info);
        uint SetImageFlags(
            uint flags);
        /// <summary>
        /// dstRect carries left, top, right and bottom; srcRect null draws the whole image.
        /// </summary>
        uint Draw(
            IntPtr hdc,
            ref Rectangle dstRect,
            SrcRect srcRect);
        uint PushIntoSink();
        uint GetThumbnail(
            uint thumbWidth,
            uint thumbHeight,
            out IImage thumbImage);
    }

    public struct ImageInfo
    {
        /// <summary>
        /// The four parts hold the 16-byte raw data format GUID as plain integers.
        /// </summary>
        public uint GuidPart1;
        public uint GuidPart2;
        public uint GuidPart3;
        public uint GuidPart4;
        public PixelFormatID pixelFormat;
        public uint Width;
        public uint Height;
        public uint TileWidth;
        public uint TileHeight;
        public double Xdpi;
        public double Ydpi;
        public uint Flags;
    }
}
