/*
 * Enumerations and a structure for alpha blending and imaging calls. The members with explicit
 * values keep their native values, and the others are numbered by position, so reordering members
 * changes what is passed.
 */
namespace MellaFen
{
    internal enum AFadeDirection
    {
        LeftToRight,
        RightToLeft,
        BottomToTop,
        TopToBottom,
        Blend
    }

    /// <summary>
    /// Four bytes in the order of the native BLENDFUNCTION, so the fields must not be reordered.
    /// </summary>
    public struct BlendFunction
    {
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }

    public enum AlphaFormat : byte
    {
        /// <summary>
        /// Tells the blend to use each source pixel's own alpha.
        /// </summary>
        AC_SRC_ALPHA = 0x01
    }

    public enum BufferDisposalFlag
    {
        BufferDisposalFlagNone,
        BufferDisposalFlagGlobalFree,
        BufferDisposalFlagCoTaskMemFree,
        BufferDisposalFlagUnmapView
    }

    public enum BlendOperation : byte
    {
        AC_SRC_OVER = 0x00
    }

    public enum BlendFlags : byte
    {
        Zero = 0x00
    }

    public enum SourceConstantAlpha : byte
    {
        Transparent = 0x00,
        Opaque = 0xFF
    }

    public enum InterpolationHint
    {
        InterpolationHintDefault,
        InterpolationHintNearestNeighbor,
        InterpolationHintBilinear,
        InterpolationHintAveraging,
        InterpolationHintBicubic
    }

    public enum TextHAlignment
    {
        Left, Center, Right
    }

    public enum TextVAlignment
    {
        Top, Middle, Bottom
    }

}
