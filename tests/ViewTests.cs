/*
 * Tests the view and UCM requests of the loaded service. Most tests start from WithProject, whose
 * JoinProject call leaves a development and an integration view whose roots Host.LastView reports.
 * They check the local view list and its shrinking after RemoveView, and how much of VSI_VIEW_INFO
 * GetViewInfo fills per request kind. Further tests set, read back and browse activities and
 * toggle web-view connection. The last tests check that dialog and property requests reach the
 * listener as traced lines that carry the view path or selector.
 */
using System;
using System.IO;
using System.Linq;
using CcVsiInterfaces.Interop;
using Example;
using Xunit;

namespace Tests
{
    public class ViewTests
    {
        /// <summary>Loaded with a joined project; view is its development view.</summary>
        static Loaded WithProject(out string view)
        {
            Loaded loaded = new Loaded();
            loaded.Service.JoinProject();
            view = Host.LastView("Development");
            return loaded;
        }

        [Fact]
        public void CreateViewAndJoinProjectRecordTheLastViews()
        {
            using (Loaded loaded = new Loaded())
            {
                loaded.Service.JoinProject();
                Assert.True(Directory.Exists(Host.LastView("Development")));
                Assert.True(Directory.Exists(Host.LastView("Integration")));

                loaded.Service.CreateView();
                Assert.True(Directory.Exists(Host.LastView("Development")));
                // After CreateView the development view is replaced and the integration entry
                // reads as an empty string.
                Assert.Equal(string.Empty, Host.LastView("Integration"));
            }
        }

        [Fact]
        public void LocalViewsAreListedUntilRemoved()
        {
            string view;
            using (Loaded loaded = WithProject(out view))
            {
                CcList views;
                loaded.Service.GetLocalViews(out views);
                // Each entry is copied into a VSI_VIEW_INFO to read its root; the expected order
                // is development, then integration.
                string[] roots = views.Cast<ICcViewInfo>().Select(info =>
                {
                    VSI_VIEW_INFO viewInfo;
                    info.CopyTo(out viewInfo);
                    return viewInfo.bstrViewRoot;
                }).ToArray();
                Assert.Equal(new[] { view, Host.LastView("Integration") }, roots);

                int status;
                loaded.Service.RemoveView(view, out status);
                // Status 1 is what these tests expect from a request that succeeds; after removal
                // only the integration view should remain listed.
                Assert.Equal(1, status);
                Assert.False(Directory.Exists(view));
                loaded.Service.GetLocalViews(out views);
                Assert.Single(views);
            }
        }

        [Theory]
        [InlineData(1, false, false)]
        [InlineData(2, true, false)]
        [InlineData(0, true, true)]
        public void GetViewInfoStopsAtTheRequestedKind(int requestKind, bool tag, bool activity)
        {
            string view;
            using (Loaded loaded = WithProject(out view))
            {
                int status;
                // The activity is set first, so kind 0 has one to report; from
                // activity:fix@/vobs/pvob the expected name is fix.
                loaded.Service.SetCurrentActivity(view, "activity:fix@/vobs/pvob", out status);
                VSI_VIEW_INFO info = new VSI_VIEW_INFO { nRequestKind = requestKind };
                // a.c is never created; the path only needs to lie under the view.
                loaded.Service.GetViewInfo(Path.Combine(view, "a.c"), ref info, out status);

                Assert.Equal(1, info.bInView);
                Assert.Equal(VSI_VIEW_TYPE.VSI_VIEW_TYPE_SNAPSHOT, info.eViewType);
                Assert.Equal(tag ? view : null, info.bstrViewRoot);
                Assert.Equal(tag ? Path.GetFileName(view) : null, info.bstrViewTag);
                Assert.Equal(tag ? 1 : 0, info.bIsUCMView);
                Assert.Equal(activity ? "activity:fix@/vobs/pvob" : null, info.bstrActivityDesc);
                Assert.Equal(activity ? "fix" : null, info.bstrActivityName);
            }
        }

        [Fact]
        public void GetViewInfoOfAPathOutsideEveryViewFillsNothingElse()
        {
            string view;
            using (Loaded loaded = WithProject(out view))
            {
                // bInView starts at 1, so the assertions show the call clears it; the status is
                // still 1 for a path outside every view.
                VSI_VIEW_INFO info = new VSI_VIEW_INFO { bInView = 1 };
                int status;
                loaded.Service.GetViewInfo(loaded.Folder, ref info, out status);
                Assert.Equal(1, status);
                Assert.Equal(0, info.bInView);
                Assert.Null(info.bstrViewRoot);
            }
        }

        [Fact]
        public void ActivitiesAreSetAndReadBack()
        {
            string view;
            using (Loaded loaded = WithProject(out view))
            {
                int status;
                string headline, selector;
                loaded.Service.SetCurrentActivity(view, "activity:fix@/vobs/pvob", out status);
                loaded.Service.GetCurrentActivity(view, out headline, out selector, out status);
                Assert.Equal(new object[] { "fix", "activity:fix@/vobs/pvob", 1 }, new object[] { headline, selector, status });

                Array headlines, selectors;
                // The stream's activities are read through the integration view, and each array
                // should hold just the one activity set on the development view.
                loaded.Service.GetStreamActivities(Host.LastView("Integration"), out headlines, out selectors, out status);
                Assert.Equal(new[] { "fix" }, headlines);
                Assert.Equal(new[] { "activity:fix@/vobs/pvob" }, selectors);

                loaded.Service.BrowseStreamActivities(view, out headline, out selector, out status);
                Assert.Equal(new object[] { "fix", "activity:fix@/vobs/pvob", 1 }, new object[] { headline, selector, status });
            }
        }

        [Fact]
        public void DisconnectAndConnectChangeTheWebViewStatus()
        {
            string view;
            using (Loaded loaded = WithProject(out view))
            {
                bool connected, workingDisconnected, automatic;
                string serverUrl;
                loaded.Service.Disconnect(view);
                loaded.Service.IsConnected(view, out connected);
                loaded.Service.IsWorkingDisconnected(view, out workingDisconnected);
                Assert.False(connected);
                Assert.True(workingDisconnected);

                loaded.Service.Connect(view);
                loaded.Service.IsConnected(view, out connected);
                loaded.Service.GetServerUrl(view, out serverUrl);
                loaded.Service.IsAutomaticViewSupported(out automatic);
                Assert.True(connected);
                // Only the scheme of the server URL is checked.
                Assert.StartsWith("http://", serverUrl);
                Assert.False(automatic);
            }
        }

        [Fact]
        public void TheListenerDialogsAreRequestedWithTheirPath()
        {
            string view;
            using (Loaded loaded = WithProject(out view))
            {
                // Set before the requests; the trailing True expected on several traced lines does
                // not come from Deliver's own false argument.
                loaded.Host.Core.UseCTEPreference = true;
                loaded.Service.Deliver(view, false);
                loaded.Service.DeliverAdv(view);
                loaded.Service.Rebase(view);
                loaded.Service.RebaseAdv(view);
                loaded.Service.MakeBaseline(view);
                loaded.Service.RecommendBaseline(view);
                loaded.Service.ShowActivities(view);
                loaded.Service.ComparePrevious(view);
                loaded.Service.EditViewConfiguration(view);
                loaded.Service.History(view);
                // The path is sent between NUL characters, yet the traced request shows the bare
                // path.
                loaded.Service.MergeManager("\0" + view + "\0");
                loaded.Service.VersionTree(view);
                loaded.Service.ShowUserPreferences(VSI_VIEW_TYPE.VSI_VIEW_TYPE_SNAPSHOT);
                loaded.Service.ViewExplorer(view);
                loaded.Service.StartView();

                string[] expected =
                {
                    "DeliverDefault(" + view + ", True)", "DeliverAdvanced(" + view + ", True)",
                    "RebaseDefault(" + view + ", True)", "RebaseAdvanced(" + view + ", True)",
                    "MakeBaseline(" + view + ")", "RecommendBaseline(" + view + ")", "ShowActivities(" + view + ")",
                    "ComparePredecessor(" + view + ")", "SetConfigSpec(" + view + ", True)", "History(" + view + ")",
                    "FindMerge(" + view + ", True)", "VTree(" + view + ")", "ShowUserPreferences()", "ViewExplorer()",
                    "StartDynamicView()"
                };
                // Filtering keeps trace order and drops unrelated lines, so this checks that each
                // expected line appears once and in order.
                Assert.Equal(expected, loaded.Trace.Where(line => expected.Contains(line)));
            }
        }

        [Theory]
        [InlineData(VSI_PROPOBJ_TYPE.VSI_PROPOBJ_ELEMENT, "GetProperties(/v/a.c, 0)")]
        [InlineData((VSI_PROPOBJ_TYPE)3, "GetProperties(baseline:b1@/vobs/pvob, 3)")]
        public void DescribeObjectSendsThePathOrTheSelectorByKind(VSI_PROPOBJ_TYPE kind, string request)
        {
            using (Loaded loaded = new Loaded())
            {
                loaded.Service.DescribeObject("/v/a.c", kind, "baseline:b1@/vobs/pvob");
                // The same call always passes both a path and a selector; the kind alone decides
                // which one appears in the traced request.
                Assert.Contains(request, loaded.Trace);
            }
        }
    }
}
