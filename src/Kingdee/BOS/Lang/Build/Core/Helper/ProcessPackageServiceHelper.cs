/*
 * Runs one background language-package build per key and reports its progress, where the key is
 * built from a context's DBId and a package id. JustBuildResourceSubmitAnsyc stores a PackageBuild
 * in a shared dictionary under the data centre's key and queues its Run on MainWorker. BuildQuery
 * and Cancel look the build up by the key of the context they are given. Run counts the work, then
 * runs four builder proxies per locale pair in turn. It updates counters and a title on the worker
 * thread, and Query reads them from other threads.
 */
using Kingdee.BOS.Computing;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Lang.Proxy.CreateLangPkg;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Lang.Build.Core.Helper
{
    /// <summary>
    /// Builds and queries a language package of a data centre: for each locale pair of the audited
    /// schemes that hold the data centre, its preset data, code strings, XML objects and metadata.
    /// </summary>
    public static class ProcessPackageServiceHelper
    {
        /// <summary>
        /// Guarded by lock. Entries are never removed, so a finished build's last title can still
        /// be queried until a new start replaces it.
        /// </summary>
        private static readonly Dictionary<string, PackageBuild> Builds = new Dictionary<string, PackageBuild>();

        private static string Key(Context ctx, string packageId)
        {
            // For example, DBId "D1" and package "P" give "D1|P".
            return ctx.DBId + "|" + packageId;
        }

        public static SimpleComputeTask BuildQuery(Context ctx, string packageId)
        {
            PackageBuild build;
            lock (Builds)
            {
                Builds.TryGetValue(Key(ctx, packageId), out build);
            }
            // With no build under the key, the result is progress 0 and an empty title.
            return build == null ? new SimpleComputeTask { Progress = 0, Title = "" } : build.Query();
        }

        /// <summary>
        /// Starts the build in the background, unless one of the package is still running.
        /// </summary>
        public static void JustBuildResourceSubmitAnsyc(Context ctx, Context dataCenterContext, string packageId, bool rebuild, string orderField)
        {
            if (dataCenterContext == null)
            {
                return;
            }
            // Created before taking the lock; it is dropped if a build under the same key is still
            // running.
            var build = new PackageBuild(ctx, dataCenterContext);
            lock (Builds)
            {
                PackageBuild running;
                // The check and the store happen under one lock, so two concurrent starts cannot
                // both register a build.
                if (Builds.TryGetValue(Key(dataCenterContext, packageId), out running) && !running.Finished)
                {
                    return;
                }
                Builds[Key(dataCenterContext, packageId)] = build;
            }
            // The build is queued outside the lock.
            MainWorker.QuequeTask(ctx, build.Run, null);
        }

        internal static void Cancel(Context ctx, string packageId)
        {
            PackageBuild build;
            lock (Builds)
            {
                Builds.TryGetValue(Key(ctx, packageId), out build);
            }
            if (build != null)
            {
                // Only sets flags; the build stops once the current proxy returns.
                build.Cancel();
            }
        }

        private class PackageBuild
        {
            private readonly Context _ctx;
            private readonly Context _dataCenterContext;
            /// <summary>
            /// Volatile because Run works on a worker thread while Query and Cancel are called from
            /// others.
            /// </summary>
            private volatile bool _cancel;
            private volatile CreateLangPkgBaseProxy _current;
            /// <summary>
            /// _all starts at 1 until Run sums the real total.
            /// </summary>
            private int _done, _all = 1;
            private string _title;

            public PackageBuild(Context ctx, Context dataCenterContext)
            {
                _ctx = ctx;
                _dataCenterContext = dataCenterContext;
                _title = string.Format("{0}: 等待构建", dataCenterContext.DataCenterName);
            }

            public bool Finished { get; private set; }

            public SimpleComputeTask Query()
            {
                CreateLangPkgBaseProxy current = _current;
                // While running, the current proxy's count is added. For example, _done 30 plus
                // current 10 over _all 200 gives 40 * 100 / 200 = 20%.
                int done = Finished ? _done : _done + (current == null ? 0 : current.GetProcessCurCount());
                // Progress is capped at 99 until the build finishes. It is 100 for any finish
                // without cancel, including a failure, whose title then carries the error.
                return new SimpleComputeTask { Progress = Finished && !_cancel ? 100 : Math.Min(99, done * 100 / Math.Max(1, _all)), Title = _title };
            }

            public void Cancel()
            {
                // Cancelling a finished build does nothing.
                if (Finished)
                {
                    return;
                }
                _cancel = true;
                CreateLangPkgBaseProxy current = _current;
                if (current != null)
                {
                    // Also flags the running proxy directly, since Run copies the flag only when
                    // each proxy starts.
                    current.Cancel = true;
                }
            }

            public void Run()
            {
                try
                {
                    // Distinct locale pairs of the approved ('C'), not forbidden schemes linked to
                    // the data centre's DBId.
                    var pairs = DBServiceHelper.ExecuteDynamicObject(_ctx, @"select distinct s.FSOURCELOCALEID, s.FDESTLOCALEID from T_BAS_RESTEXTTRANFILTER s
                        inner join t_bas_solutiondbid d on d.FID = s.FID where d.FDATACENTERID = @D and s.FDOCUMENTSTATUS = 'C' and s.FFORBIDSTATUS <> 'B'", null, null,
                        System.Data.CommandType.Text, new SqlParam("@D", KDDbType.String, _dataCenterContext.DBId));
                    var proxies = pairs.SelectMany(p =>
                    {
                        int src = Convert.ToInt32(p["FSOURCELOCALEID"]), dest = Convert.ToInt32(p["FDESTLOCALEID"]);
                        return new CreateLangPkgBaseProxy[] { new PreInitDataBuilderProxy(_ctx, _dataCenterContext, src, dest), new CodeResBuilderProxy(_ctx, _dataCenterContext, src, dest),
                            new XmlDataBuilderProxy(_ctx, _dataCenterContext, src, dest), new MetaDataBuilderProxy(_ctx, _dataCenterContext, src, dest) };
                    }).ToList();
                    // The total is summed before any proxy runs, so percentages are taken against
                    // the whole package.
                    _all = proxies.Sum(p => p.GetProcessAllCount());
                    _title = string.Format("{0}: 正在构建语言包", _dataCenterContext.DataCenterName);
                    foreach (var proxy in proxies)
                    {
                        _current = proxy;
                        // Passes on a cancel that came in before this proxy started.
                        proxy.Cancel = _cancel;
                        proxy.ProcessResourceExecute();
                        _done += proxy.GetProcessCurCount();
                        // After a cancel, the remaining proxies never run.
                        if (_cancel) break;
                    }
                    // A cancelled build's title shows done/all files; a completed one shows the
                    // total.
                    _title = string.Format(_cancel ? "{0}: 已取消, 完成{1}/{2}个文件" : "{0}: 构建完成, 共{2}个文件", _dataCenterContext.DataCenterName, _done, _all);
                }
                catch (Exception ex)
                {
                    _title = string.Format("{0}: 构建失败: {1}", _dataCenterContext.DataCenterName, ex.Message);
                    LogHelper.WriteLog(_title);
                }
                finally
                {
                    // Clears the current proxy so Query stops adding its count. Marking the build
                    // finished lets a new start replace it.
                    _current = null;
                    Finished = true;
                }
            }
        }
    }
}
