using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.Lang.Command.StateConvertCommand
{
    /// <summary>
    /// Changes the status of translation entries (list-form records) and saves them.
    /// </summary>
    public abstract class AbstractStateConvertCommand
    {
        /// <summary>
        /// Name of the action, shown in the titles of its messages.
        /// </summary>
        public abstract string CommandName { get; }

        /// <summary>
        /// Changes one entry in place. Returns null when done, else why the entry keeps its state.
        /// </summary>
        protected abstract string ConvertState(Context ctx, DynamicObject obj);

        /// <summary>
        /// Changes the entries, saves the changed ones and returns them; each refused entry is
        /// passed to onRefused with the reason.
        /// </summary>
        public List<DynamicObject> Execute(Context ctx, List<DynamicObject> objs, Action<DynamicObject, string> onRefused)
        {
            List<DynamicObject> done = new List<DynamicObject>();
            foreach (DynamicObject obj in objs)
            {
                string reason = ConvertState(ctx, obj);
                if (reason == null)
                    done.Add(obj);
                else if (onRefused != null)
                    onRefused(obj, reason);
            }
            if (done.Count > 0)
            {
                BusinessDataServiceHelper.Save(ctx, done.ToArray());
            }
            return done;
        }

        protected static string GetText(DynamicObject obj, string key)
        {
            return obj[key] == null ? "" : obj[key].ToString().Trim();
        }

        protected static void AddHistory(Context ctx, DynamicObject obj, string historyEntityKey, string text)
        {
            DynamicObjectCollection history = string.IsNullOrEmpty(historyEntityKey) ? null : obj[historyEntityKey] as DynamicObjectCollection;
            if (history == null)
                return;
            DynamicObject row = new DynamicObject(history.DynamicCollectionItemPropertyType);
            row["ModDate"] = DateTime.Now;
            row["ModUserId_Id"] = ctx.UserId;
            row["ModText"] = text;
            history.Add(row);
        }
    }
}
