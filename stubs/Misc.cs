// Stand-in for the host platform's SDK: JSON values, resource texts, logging, background work, data centres and login types.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Kingdee.BOS.JSON
{
    public class JSONObject : Dictionary<string, object>
    {
        public void Put(string key, object value)
        {
            this[key] = value;
        }

        public JSONObject GetJSONObject(string key)
        {
            object v;
            return this.TryGetValue(key, out v) ? v as JSONObject : null;
        }
    }

    public class JSONArray : List<object>
    {
    }
}

namespace Kingdee.BOS.Resource
{
    public enum SubSystemType
    {
        BOS,
        BASE,
        ENT,
        GL,
        GM,
        LANG,
        MFG,
        ML,
        MULTILANG,
        SERVICE
    }

    public static class ResManager
    {
        /// <summary>
        /// In this stub, id and subSystem are ignored and the given text is returned, formatted
        /// with args when there are any; the platform's ResManager looks the text up by its id for
        /// the current language.
        /// </summary>
        public static string LoadKDString(string text, string id, SubSystemType subSystem = SubSystemType.BOS, params object[] args)
        {
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }
    }
}

namespace Kingdee.BOS.Log
{
    public static class Logger
    {
        public static void Error(string source, string message, Exception ex)
        {
            Console.Error.WriteLine("{0} {1}: {2}", source, message, ex);
        }
    }
}

namespace Kingdee.BOS.KDThread
{
    public class AsynResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Runs queued tasks on worker threads. A task queued while the host handles a user's request
    /// starts when that request has returned (BeginRequest/EndRequest).
    /// </summary>
    public static class MainWorker
    {
        private static readonly object Sync = new object();
        private static int requests, pending;

        public static AsynResult QuequeTask(Context ctx, Action action, Action<AsynResult> callback)
        {
            lock (Sync)
            {
                pending++;
            }
            var thread = new System.Threading.Thread(() =>
            {
                lock (Sync)
                {
                    while (requests > 0) System.Threading.Monitor.Wait(Sync);
                }
                try
                {
                    var result = new AsynResult { Success = true };
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        result.Success = false;
                        result.Exception = ex;
                    }
                    if (callback != null)
                    {
                        callback(result);
                    }
                }
                catch (Exception ex)
                {
                    Log.Logger.Error("MainWorker", "callback", ex);
                }
                finally
                {
                    lock (Sync)
                    {
                        pending--;
                        System.Threading.Monitor.PulseAll(Sync);
                    }
                }
            }) { IsBackground = true };
            thread.Start();
            return new AsynResult { Success = true };
        }

        public static void BeginRequest()
        {
            lock (Sync) requests++;
        }

        public static void EndRequest()
        {
            lock (Sync)
            {
                requests--;
                System.Threading.Monitor.PulseAll(Sync);
            }
        }

        /// <summary>Waits until every queued task has ended.</summary>
        public static void WaitAll()
        {
            lock (Sync)
            {
                while (pending > 0) System.Threading.Monitor.Wait(Sync);
            }
        }
    }
}

namespace Kingdee.BOS.DataCenterInfo
{
    public class DataCenter
    {
        public string Id { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }

        public string AcctType { get; set; }
    }
}

namespace Kingdee.BOS.Authentication
{
    public enum AuthenticationType
    {
        NamePwd
    }

    public enum LoginResultType
    {
        Success,
        Failure
    }

    public class LoginInfo
    {
        public string AcctID { get; set; }

        public AuthenticationType AuthenticateType { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string ValidationCode { get; set; }

    }

    public class LoginResult
    {
        public Context Context { get; set; }

        public string Message { get; set; }

        public LoginResultType LoginResultType { get; set; }
    }
}
