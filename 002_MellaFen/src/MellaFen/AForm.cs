/*
 * Holds the form's pages in order and the index of the current one. The static MouseMoveTop is the
 * vertical offset used when drawing and invalidating movable controls.
 */
using System.Collections;

namespace MellaFen
{
    public class AForm
    {
        public ArrayList Pages = new ArrayList();
        public int CurPage;
        public static int MouseMoveTop = 0;

        /// <summary>
        /// Throws if CurPage or the page's CurSPage is out of range.
        /// </summary>
        public ASubPage CurrentSubpage
        {
            get
            {
                APage p = (APage)Pages[CurPage];
                return (ASubPage)p.SubPages[p.CurSPage];
            }
        }

        public APage CurrentPage
        {
            get
            {
                return (APage)Pages[CurPage];
            }
        }

        /// <summary>
        /// Returns the index of the first page with that name, or Pages.Count when there is none,
        /// so check the result before indexing.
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
            foreach (APage p in Pages)
            {
                if (p.Name == nm)
                    return true;
            }
            return false;
        }
    }
}
