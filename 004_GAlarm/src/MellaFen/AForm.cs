/*
 * Holds the pages of a form and selects the current page by the index CurPage, whose own CurSPage
 * then selects the current subpage.
 */
using System.Collections;

namespace MellaFen
{
	public class AForm
	{
		public int CurPage = 0;

		public static int MouseMoveTop = 0;

		public ASubPage CurrentSubpage 
		{
			get 
			{
				ASubPage sp = (ASubPage)((APage)Pages[CurPage]).SubPages[((APage)Pages[CurPage]).CurSPage];
				return sp;
			}
		}

		public APage CurrentPage 
		{
			get 
			{
				APage p = (APage)Pages[CurPage];
				return p;
			}
		}

		/// <summary>
		/// Returns the index of the first page with this name, or Pages.Count when none matches.
		/// </summary>
		public int PageID(string Name)
		{
			int i = 0;
			foreach(APage p in Pages)
			{
				if (p.Name == Name)
					return i;
				i++;
			}
			return i;
		}

		public bool Contains(string nm)
		{
			foreach(APage p in Pages)
			{
				if (p.Name == nm)
					return true;
			}
			return false;
		}

		public ArrayList Pages = new ArrayList();
	}
}
