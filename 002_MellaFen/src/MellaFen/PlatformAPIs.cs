using System;
using System.Runtime.InteropServices;

namespace MellaFen
{
    public class PlatformAPIs
    {
		/// <summary>
		/// AlphaBlend is imported from coredll.dll, so this declaration binds only on Windows CE
		/// based devices.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern int AlphaBlend(
			IntPtr hdcDest, // handle to destination DC 
			int xDest,      // x-coord of destination upper-left corner 
			int yDest,      // y-coord of destination upper-left corner 
			int cxDest,      // destination width 
			int cyDest,      // destination height 
			IntPtr hdcSrc,  // handle to source DC 
			int xSrc,       // x-coord of source upper-left corner 
			int ySrc,       // y-coord of source upper-left corner 
			int cxSrc,       // source width 
			int cySrc,       // source height 
			BlendFunction blendFunction); // alpha-blending function);  
    }
}
