using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MellaFen
{
	/// <summary>
	/// The alarm screen's skin images, loaded through the phone's imaging factory.
	/// </summary>
	class ASkin
	{
		public static string Skin = "default";
		public static string StartupPath = Path.GetDirectoryName(new Uri(Assembly.GetCallingAssembly().GetName().CodeBase).LocalPath);
		public static Brush ForeColor = new SolidBrush(Color.WhiteSmoke);

		static IImagingFactory Factory()
		{
			return (IImagingFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E")));
		}

		/// <summary>
		/// An existing path as given, then the skin's PNG, then the default skin's PNG; null when
		/// none exists.
		/// </summary>
		static string Find(string File)
		{
			if (System.IO.File.Exists(File)) return File;
			string File2 = StartupPath + @"\skins\" + Skin + @"\" + File + ".png";
			if (System.IO.File.Exists(File2)) return File2;
			File2 = StartupPath + @"\skins\default\" + File + ".png";
			if (System.IO.File.Exists(File2)) return File2;
			return null;
		}

		/// <summary>
		/// The image, or null when it is missing or loading throws.
		/// </summary>
		public static IImage IPNGFromFile(string File)
		{
			try
			{
				string File2 = Find(File);
				if (File2 == null) return null;
				IImage l;
				Factory().CreateImageFromFile(File2, out l);
				return l;
			}
			catch { return null; }
		}

		public static object XPNGFromFile(string File)
		{
			return IPNGFromFile(File);
		}

		/// <summary>
		/// An image embedded in the program, or null.
		/// </summary>
		public static IImage IPNGFromEmbedded(string Resource)
		{
			try
			{
				MemoryStream buffer = new MemoryStream();
				using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(Resource))
				{
					s.CopyTo(buffer);
				}
				IImage l;
				// The image reads the bytes where they lie whenever it is drawn, so they stay pinned.
				byte[] bytes = buffer.ToArray();
				GCHandle.Alloc(bytes, GCHandleType.Pinned);
				Factory().CreateImageFromBuffer(bytes, (uint)bytes.Length, BufferDisposalFlag.BufferDisposalFlagNone, out l);
				return l;
			}
			catch { return null; }
		}

		/// <summary>
		/// The file drawn into a bitmap of the given size; a blank bitmap when it cannot be
		/// loaded.
		/// </summary>
		public static Bitmap PNGFromFile(string File, int Width, int Height)
		{
			Bitmap bmp = new Bitmap(Width, Height);
			try
			{
				IImage l;
				Factory().CreateImageFromFile(File, out l);
				Rectangle dstRect = new Rectangle(0, 0, Width, Height);
				using (Graphics lg = Graphics.FromImage(bmp))
				{
					IntPtr hdc = lg.GetHdc();
					l.Draw(hdc, ref dstRect, null);
					lg.ReleaseHdc(hdc);
				}
			}
			catch { }
			return bmp;
		}

		/// <summary>
		/// The wallpaper (the skin's frmAlarm\bg when none is given) scaled to the screen, less
		/// the top strip unless full screen. Black when it cannot be loaded, never null.
		/// </summary>
		public static Bitmap IInitWallpaper(string fn, bool FullScreen)
		{
			int w = AScale.FullWidth() * AScale.Ratio;
			int h = AScale.FullHeight(true) * AScale.Ratio;
			int top = FullScreen ? 0 : (AScale.FullHeight(true) - AScale.FullHeight(false)) * AScale.Ratio;
			string File2 = Find(fn != null && fn.Length > 0 ? fn : @"frmAlarm\bg");
			if (File2 == null) File2 = Find(@"frmAlarm\bg");
			Bitmap bmpnew = ABmp.ABitmap.Bmp(w, h - top);
			using (Graphics lg = Graphics.FromImage(bmpnew))
			{
				lg.Clear(Color.Black);
				if (File2 != null)
					using (Bitmap bmp = PNGFromFile(File2, w, h))
						lg.DrawImage(bmp, new Rectangle(0, 0, w, h - top), new Rectangle(0, top, w, h - top), GraphicsUnit.Pixel);
			}
			return bmpnew;
		}
	}
}
