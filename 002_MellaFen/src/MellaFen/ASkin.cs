/*
 * Loads images through the platform imaging COM factory, from a file path, a skin folder or an
 * embedded resource, and turns them into IImage objects or GDI bitmaps. File lookup uses Skin and
 * StartupPath and falls back to the default skin, while InitWallpaper builds on Resize to fill a
 * screen-sized bitmap. Most loaders return null on failure, but Resize returns a blank bitmap of
 * the requested size.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Reflection;

namespace MellaFen
{
	class ASkin
	{
		/// <summary>
		/// Name of the folder under skins that PNGFromFile searches before skins\default.
		/// </summary>
		public static string Skin = "default";
		/// <summary>
		/// Set once from the calling assembly's CodeBase URI, turned into a local directory path.
		/// </summary>
		public static string StartupPath = Path.GetDirectoryName(new Uri(Assembly.GetCallingAssembly().GetName().CodeBase).LocalPath);
		public static Brush ForeColor = new SolidBrush(Color.WhiteSmoke);

		public static IImage PNGFromFile(string File)
		{
            try
            {
                string File2 = "";
                // A path that exists as given is used unchanged; otherwise File is a bare name
                // without extension, e.g. Skin "night" and File "ok" try
                // StartupPath\skins\night\ok.png, then StartupPath\skins\default\ok.png, and
                // otherwise give null.
                if (System.IO.File.Exists(File))
                {
                    File2 = File;
                }
                else
                {
                    File2 = StartupPath + @"\skins\" + Skin + @"\" + File + ".png";
                    if (!System.IO.File.Exists(File2))
                    {
                        File2 = StartupPath + @"\skins\default\" + File + ".png";
                        if (!System.IO.File.Exists(File2)) return null;
                    }
                }
                // A new factory is made on each call, and any failure here or in decoding yields
                // null.
                IImagingFactory factory = (IImagingFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E")));
                IImage l;
                factory.CreateImageFromFile(File2, out l);
                return l;
            }
            catch { return null; }
        }
		public static Bitmap Resize(string File, Rectangle dstRect)
		{
			try
			{
				IImagingFactory factory = (IImagingFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E")));
				IImage l;
				factory.CreateImageFromFile(File, out l);
				// The image is drawn into dstRect on a bitmap of dstRect's width and height, and
				// the caller owns the returned Bitmap.
				Bitmap bmp = new Bitmap(dstRect.Width, dstRect.Height);
				using (Graphics lg = Graphics.FromImage(bmp))
				{
					IntPtr hdc = lg.GetHdc();
					l.Draw(hdc, ref dstRect, null);
					lg.ReleaseHdc(hdc);
				}
				return bmp;
			}
			catch
			{
				return new System.Drawing.Bitmap(dstRect.Width, dstRect.Height);
			}
		}

		public static Bitmap DrawFromEmbedded(string Resource, Bitmap Background, Rectangle dstRect)
		{
			Bitmap bmp = new Bitmap(dstRect.Width, dstRect.Height);
			string fileDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
			IImagingFactory factory = (IImagingFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E")));
			// The resource stream must be a MemoryStream or the cast throws; with no try here, any
			// failure reaches the caller.
			System.IO.MemoryStream buffer = (System.IO.MemoryStream)System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(Resource);
			// GetBuffer can be longer than the data, so count limits the image to buffer.Length
			// bytes.
			byte[] bytes = buffer.GetBuffer();
			uint count = (uint)buffer.Length;
			IImage l;
			// The image reads the bytes where they lie until it has been drawn, so they stay pinned.
			GCHandle pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			factory.CreateImageFromBuffer(bytes, count, BufferDisposalFlag.BufferDisposalFlagNone, out l);
			using (Graphics lg = Graphics.FromImage(bmp))
			{
				IntPtr hdc = lg.GetHdc();
				// Background is painted first, so the resource image is drawn over it.
				lg.DrawImage(Background, 0, 0, dstRect, GraphicsUnit.Pixel);
				l.Draw(hdc, ref dstRect, null);
				lg.ReleaseHdc(hdc);
			}
			pin.Free();
			return bmp;
		}

		public static IImage PNGFromEmbedded(string Resource)
		{
			try
			{
                IImagingFactory factory = (IImagingFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E")));
                System.IO.MemoryStream buffer = (System.IO.MemoryStream)System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(Resource);
                byte[] bytes = buffer.GetBuffer();
                uint count = (uint)buffer.Length;
                IImage l;
				// The image reads the bytes where they lie whenever it is drawn, so they stay pinned
				// for as long as it may live.
				GCHandle.Alloc(bytes, GCHandleType.Pinned);
				factory.CreateImageFromBuffer(bytes, count, BufferDisposalFlag.BufferDisposalFlagNone, out l);
				// The stream is closed right after CreateImageFromBuffer; the pinned bytes stay.
				buffer.Close();
				return l;
			}
			catch (Exception ex)
			{
				string err = ex.InnerException + "|" + ex.Message;
				err += " ";
				return null;
			}
		}

		public static Bitmap InitWallpaper(string fn, bool FullScreen)
		{
			try
			{
				// Resize gives a bitmap of exactly the requested size, so r is 1 and top is the
				// difference between FullHeight(true) and FullHeight(false) times Ratio, e.g.
				// heights 320 and 294 with Ratio 1 give top 26.
				Bitmap bmp = ASkin.Resize(fn, new Rectangle(0, 0, AScale.FullWidth() * AScale.Ratio, AScale.FullHeight(true) * AScale.Ratio));
				double r = Convert.ToDouble(bmp.Height) / (Convert.ToDouble(AScale.FullHeight(true) * AScale.Ratio));

				int top = (int)(((r * Convert.ToDouble((AScale.FullHeight(true) - AScale.FullHeight(false)) * AScale.Ratio)) + 0.5));//RATIO
				int hh = AScale.FullHeight(false) * AScale.Ratio;//RATIO
				if (FullScreen) hh = AScale.FullHeight(true) * AScale.Ratio;//RATIO
				Bitmap bmpnew = ABmp.ABitmap.Bmp(AScale.FullWidth() * AScale.Ratio, hh);//RATIO
				using (Graphics lg = Graphics.FromImage(bmpnew))
				{
					IntPtr hdc = lg.GetHdc();
					// The source skips those top rows and stretches the rest over the whole new
					// bitmap; with FullScreen the target is the full height rather than the
					// shorter one.
					lg.DrawImage(bmp, new Rectangle(0, 0, bmpnew.Width, bmpnew.Height), new Rectangle(0, top, bmp.Width, bmp.Height - top), System.Drawing.GraphicsUnit.Pixel);//STRETCH
					lg.ReleaseHdc(hdc);
				}
				bmp.Dispose();
				return bmpnew;
			}
			catch
			{
				// Any failure gives null rather than a partial bitmap.
				return null;
			}
		}

		public static Bitmap InitWallpaper(string fn)
		{
			// Uses the shorter, non-full-screen height.
			return InitWallpaper(fn, false);
		}

	}
}
