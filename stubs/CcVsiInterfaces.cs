// Stand-in for the core ClearCase VSI package's interop (CcVsiInterfaces.Interop): the interfaces and types that
// the WAN service calls, and small working classes in place of the core package's own: its cache of elements by
// path (whose Refresh asks the WAN service again), the element lists, view info and the element arrays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CcVsiInterfaces.Interop
{
    public enum VSI_VIEW_TYPE
    {
        VSI_VIEW_TYPE_SNAPSHOT,
        VSI_VIEW_TYPE_AUTOMATIC
    }

    public enum VSI_PROPOBJ_TYPE
    {
        VSI_PROPOBJ_ELEMENT,
        VSI_PROPOBJ_BRANCH,
        VSI_PROPOBJ_VERSION
    }

    public struct VSI_VIEW_INFO
    {
        public int nRequestKind;
        public short bInView;
        public VSI_VIEW_TYPE eViewType;
        public string bstrViewTag;
        public string bstrViewRoot;
        public short bIsUCMView;
        public string bstrActivityDesc;
        public string bstrActivityName;
        public string bstrStreamName;
        public string bstrParentName;
        public string bstrProjectName;
    }

    public interface ICcElementOps
    {
        void Checkout(VSI_VIEW_TYPE eViewType, CcCacheElemList elements, bool bSilent);
        void Checkin(VSI_VIEW_TYPE eViewType, CcCacheElemList elements, bool bSilent);
        void UndoCheckout(VSI_VIEW_TYPE eViewType, CcCacheElemList elements, bool bSilent);
        void Hijack(VSI_VIEW_TYPE eViewType, CcCacheElemList elements);
        void UndoHijack(VSI_VIEW_TYPE eViewType, CcCacheElemList elements);
        void Reserve(VSI_VIEW_TYPE eViewType, CcCacheElemList elements);
        void Unreserve(VSI_VIEW_TYPE eViewType, CcCacheElemList elements);
        void Update(VSI_VIEW_TYPE eViewType, CcCacheElemList elements);
        void Mkelem(VSI_VIEW_TYPE eViewType, CcCacheElemList elements, bool bSilent);
        void Rename(VSI_VIEW_TYPE eViewType, string pathname, string newPathname, out int status);
        void RemoveName(VSI_VIEW_TYPE eViewType, string pathname, out int status);
        void UpdateCacheElem(CcCacheElem element, uint LCookie, out int status, bool forceServerCall);
    }

    public interface ICcUcmOps
    {
        void BrowseStreamActivities(string bstrView, out string pHeadline, out string pDescriptor, out int status);
        void Deliver(string pathname, bool bQueryTarget);
        void DeliverAdv(string pathname);
        void Rebase(string pathname);
        void RebaseAdv(string pathname);
        void GetCurrentActivity(string pathname, out string headline, out string selector, out int status);
        void SetCurrentActivity(string pathname, string selector, out int status);
        void GetStreamActivities(string pathname, out Array headlines, out Array selectors, out int status);
        void JoinProject();
        void MakeBaseline(string pathname);
        void RecommendBaseline(string pathname);
        void ShowActivities(string pathname);
        void ComparePrevious(string pathname);
    }

    public interface ICcBaseOps
    {
        void CreateView();
        void DescribeObject(string pathname, VSI_PROPOBJ_TYPE eObjType, string selector);
        void EditViewConfiguration(string pathname);
        void GetLocalViews(out CcList pList);
        void GetViewInfo(string pathname, ref VSI_VIEW_INFO pViewInfo, out int status);
        void History(string pathname);
        void MergeManager(string pathname);
        void RemoveView(string pathname, out int status);
        void ShowUserPreferences(VSI_VIEW_TYPE ViewType);
        void UpdateView(string pathname);
        void VersionTree(string pathname);
        void ViewExplorer(string pathname);
    }

    public interface ICcWanUtilsOps
    {
        void Connect(string pathname);
        void Disconnect(string pathname);
        void IsConnected(string pathname, out bool isConnected);
        void GetServerUrl(string pathname, out string serverUrl);
        void IsWorkingDisconnected(string pathname, out bool isWorkingDisconnected);
        void IsAutomaticViewSupported(out bool isAutomaticViewSupported);
    }

    public interface ICcDynamicViews
    {
        void StartView();
    }

    [Guid("6F8B7CC4-A246-420F-B59B-903125F22930")]
    public interface IClearCase
    {
        void GetUseCTEPreference(out bool pbUseCTE);
    }

    [Guid("878236DF-44E5-461e-85A2-C22A6B28B44B")]
    public interface ICcCache
    {
        void GetCacheElem(string pathname, ref CcCacheElem pElem);
    }

    public interface ICcCacheElemUpdate
    {
        void SetFile(bool isFile);
        void SetElement(bool isElement);
        void SetHijacked(bool isHijacked);
        void SetCheckedOut(bool isCheckedOut);
        void SetReserved(bool isReserved);
    }

    /// <summary>
    /// The core package: its ClearCase preference and its cache of elements by path. A path it was not given has
    /// no cache element.
    /// </summary>
    public class ClearCaseClass : IClearCase, ICcCache
    {
        private readonly Dictionary<string, CcCacheElem> m_elems = new Dictionary<string, CcCacheElem>();

        public bool UseCTEPreference;

        /// <summary>The WAN service, as the core package queries it from the shell.</summary>
        public ICcElementOps ElementOps;

        public void GetUseCTEPreference(out bool pbUseCTE)
        {
            pbUseCTE = UseCTEPreference;
        }

        public void GetCacheElem(string pathname, ref CcCacheElem pElem)
        {
            m_elems.TryGetValue(pathname, out pElem);
        }

        public CcCacheElem AddCacheElem(string pathname)
        {
            CcCacheElem elem = new CcCacheElem(this, pathname);
            m_elems[pathname] = elem;
            return elem;
        }
    }

    public class CcCacheElem : ICcCacheElemUpdate, CcVsiSearchDefs.Interop.ICcCacheElem
    {
        private readonly ClearCaseClass m_core;
        private readonly string m_pathname;

        public CcCacheElem(ClearCaseClass core, string pathname)
        {
            m_core = core;
            m_pathname = pathname;
        }

        public bool IsFile { get; private set; }
        public bool IsElement { get; private set; }
        public bool IsHijacked { get; private set; }
        public bool IsCheckedOut { get; private set; }
        public bool IsReserved { get; private set; }

        public void GetPathname(out string pathname)
        {
            pathname = m_pathname;
        }

        /// <summary>
        /// Asks the WAN service for the element's status again.
        /// </summary>
        public void Refresh(bool bRecursive, bool bForceServerCall)
        {
            int status;
            m_core.ElementOps.UpdateCacheElem(this, 0, out status, bForceServerCall);
        }

        public void SetFile(bool isFile) { IsFile = isFile; }
        public void SetElement(bool isElement) { IsElement = isElement; }
        public void SetHijacked(bool isHijacked) { IsHijacked = isHijacked; }
        public void SetCheckedOut(bool isCheckedOut) { IsCheckedOut = isCheckedOut; }
        public void SetReserved(bool isReserved) { IsReserved = isReserved; }
    }

    /// <summary>
    /// Positions count from 1; a position of 0 is the end of the list.
    /// </summary>
    public class CcCacheElemList
    {
        private readonly List<CcCacheElem> m_elems = new List<CcCacheElem>();

        public void AddTail(CcCacheElem pElem)
        {
            m_elems.Add(pElem);
        }

        public void GetPathnames(ref Array paths)
        {
            string[] pathnames = new string[m_elems.Count];
            for (int i = 0; i < m_elems.Count; i++)
                m_elems[i].GetPathname(out pathnames[i]);
            paths = pathnames;
        }

        public void GetHeadPosition(out uint pos)
        {
            pos = m_elems.Count > 0 ? 1u : 0u;
        }

        public void GetNext(ref uint pos, out CcCacheElem pElem)
        {
            pElem = m_elems[(int)pos - 1];
            pos = pos < m_elems.Count ? pos + 1 : 0;
        }
    }

    public interface CcList : IEnumerable
    {
        void AddTail(object pItem);
    }

    public class CcListClass : ArrayList, CcList
    {
        public void AddTail(object pItem)
        {
            Add(pItem);
        }
    }

    public interface ICcViewInfo
    {
        void CopyFrom(ref VSI_VIEW_INFO pViewInfo);
        void CopyTo(out VSI_VIEW_INFO pViewInfo);
    }

    public class CcViewInfoClass : ICcViewInfo
    {
        private VSI_VIEW_INFO m_info;

        public void CopyFrom(ref VSI_VIEW_INFO pViewInfo)
        {
            m_info = pViewInfo;
        }

        public void CopyTo(out VSI_VIEW_INFO pViewInfo)
        {
            pViewInfo = m_info;
        }
    }

    public class CcElemInfo
    {
        private readonly string m_pathname;

        public CcElemInfo(string pathname)
        {
            m_pathname = pathname;
        }

        public void GetPathname(ref string pathname)
        {
            pathname = m_pathname;
        }
    }

    public class CcElemInfoArray : List<CcElemInfo>
    {
        public void GetCount(ref int count)
        {
            count = Count;
        }

        public void GetAt(int index, ref CcElemInfo elem)
        {
            elem = this[index];
        }
    }
}
