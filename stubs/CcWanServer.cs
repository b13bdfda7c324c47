// Stand-in for CcVsiWanServer.Interop.CcWanServerClass, the older COM WAN server that the Undo Checkout dialog was
// made for: only its undo checkout.
using System.IO;
using CcVsiInterfaces.Interop;

namespace CcVsiWanServer.Interop
{
    public class CcWanServerClass
    {
        /// <summary>
        /// Undoes the checkout of each element, first saving a copy with a ".keep" extension when keep is set. A path
        /// that does not exist fails, and errMsg names it.
        /// </summary>
        public bool UndoCheckout(CcElemInfo[] elements, bool keep, ref string errMsg)
        {
            bool success = true;
            foreach (CcElemInfo element in elements)
            {
                string path = null;
                element.GetPathname(ref path);
                if (!File.Exists(path))
                {
                    errMsg += path + " does not exist\n";
                    success = false;
                }
                else if (keep)
                {
                    File.Copy(path, path + ".keep", true);
                }
            }
            return success;
        }
    }
}
