/*
 * A page with its subpages, the index of the shown one, a name, a slide flag and a name lookup
 * over its subpages.
 */
namespace MellaFen
{
    public class APage
    {
        public System.Collections.ArrayList SubPages = new System.Collections.ArrayList();
        public int CurSPage;
        public string Name = "";
        public bool AllowSlide = true;
        public bool Contains(string nm)
        {
            foreach (ASubPage ap in SubPages)
            {
                if (ap.Name == nm)
                    return true;
            }
            return false;
        }       
    }
}
