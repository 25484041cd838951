/*
 * Groups named subpages; CurSPage is the index of the one shown, and Contains matches by Name.
 */
using System.Collections;

namespace MellaFen
{
	public class APage
	{
		public int CurSPage = 0;

		public bool Contains(string nm)
		{
			foreach(ASubPage p in SubPages)
			{
				if (p.Name == nm)
					return true;
			}
			return false;
		}

		public ArrayList SubPages = new ArrayList();
		public string Name = "";
		public bool AllowSlide = true;
	}
}
