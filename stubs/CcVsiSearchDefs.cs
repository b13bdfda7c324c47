// Stand-in for the core ClearCase VSI package's search interop (CcVsiSearchDefs.Interop): the search interface, its
// criteria and flags, and the result list that the WAN service fills.
using CcVsiInterfaces.Interop;

namespace CcVsiSearchDefs.Interop
{
    [System.Flags]
    public enum CCSEARCHTYPE
    {
        CC_HIJACKED = 1,
        CC_RESERVED = 2,
        CC_ANCESTOR = 4
    }

    [System.Flags]
    public enum CCSEARCHFOLDER
    {
        CC_CHECKED_OUT_BY_OTHER_USER = 1,
        CC_DERIVED_OBJECTS = 2,
        CC_DERIVED_SYMBOLIC_LINK = 4
    }

    public interface ICcSearch
    {
        void Search(CcSearchCriteria pSearchCriteria, out ICcCacheElemList results);
    }

    public interface ICcCacheElem
    {
    }

    public interface ICcCacheElemList
    {
        void AddTail(ICcCacheElem pElem);
    }

    public class CcCacheElemListClass : CcCacheElemList, ICcCacheElemList
    {
        void ICcCacheElemList.AddTail(ICcCacheElem pElem)
        {
            AddTail((CcCacheElem)pElem);
        }
    }

    public class CcSearchCriteria
    {
        private readonly string m_searchPath;
        private readonly int m_type;
        private readonly int m_folders;

        public CcSearchCriteria(string searchPath, CCSEARCHTYPE type, CCSEARCHFOLDER folders)
        {
            m_searchPath = searchPath;
            m_type = (int)type;
            m_folders = (int)folders;
        }

        public void GetSearchPath(ref string searchPath) { searchPath = m_searchPath; }
        public void GetSearchType(ref int type) { type = m_type; }
        public void GetAdditionalFolders(ref int folders) { folders = m_folders; }
    }
}
