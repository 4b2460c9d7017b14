/*
 * Builds the JSON menu tree for one sub-system node of the multi-language console. Multi-language
 * top systems, XML nodes and view nodes are handed to dedicated builders, and a node that has
 * children gets an empty array. Any other node is filled from the metadata tables: its object
 * types are grouped under their model type. Each object gets a "new" tip icon unless its resource
 * index status is "2". Model groups that end up with no items are left out.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.Trans;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.JSON;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.Lang.PlugIn.MainConsole
{
    [Description("多语言工具系统主控，全功能菜单")]
    public class MainSystemMenuForML : MainConsole.MainSystemMenuForMultiLang
    {
        protected override JSONArray GetMenuArray(string strSubSystemId)
        {
            // The top class of the requested sub-system decides which builder is used, and the
            // checks run in this order.
            string subTopId = GetTopClassIdBySubSystemID(strSubSystemId);
            if (ISMultiLangTopSystem(subTopId))
                return MainConsoleServerHelper.GetMenuArray(Context, GetRealSubSystemID(strSubSystemId), WebConfigHelper.CurrentSiteId);
            else if (subTopId == XmlNodeSubSysId)
                return GetXmlNodeMenuArray(strSubSystemId);
            else if (IsViewNodeId(strSubSystemId))
                return GetViewNodeMenuArray(strSubSystemId);
            // A tree node that has children is a branch, so objects are never listed directly
            // under it.
            var node = GetTreeNode(treeNodes, strSubSystemId);
            if (node != null && !ListUtils.IsEmpty(node.children))
                return new JSONArray();
            // Left joins keep objects that lack a name in the user's locale, giving them an empty
            // name. The sub-system ID has its quotes doubled before being inlined. Ordering by
            // model type keeps rows of one type together, which the grouping loop below depends
            // on.
            var sql = string.Format(
@"select t1.FID,t2.FName,t3.FName as FModelName,t1.FModelTypeID from {2} t1            
 --inner join t_bas_resmetadataindex t4 on t1.FID=t4.FObjectId 
                            left join {3} t2
                            on t1.FID=t2.FID and t2.FLOCALEID={0}
                            left join {4} t3 
                            on t1.FModelTypeID = t3.FID and t3.FLOCALEID={0}
                            where t1.FModelTypeID in ({5})
                            and t1.FSUBSYSID='{1}'
                            order by t1.FModelTypeID,t2.FName", Context.UserLocale.LCID, (GetRealSubSystemID(strSubSystemId) ?? string.Empty).Replace("'", "''"), "T_META_OBJECTTYPE", "T_META_OBJECTTYPE_L", "T_MDL_DOMAINMODETYPE_L", KDTransTool.GetModelTypeIdsFilter());            
            // The object query runs against CurrentNodeContext, while the status query below uses
            // Context.
            var ds = DBServiceHelper.ExecuteDataSet(this.CurrentNodeContext, sql);

            var dt = ds.Tables[0];
            try
            {
                var map = new Dictionary<string, JSONObject>();
                var modelObj = new JSONObject();

                var objIds = new List<string>();
                foreach (DataRow dr in dt.Rows)
                {
                    // Quotes are doubled before the IDs are joined into a quoted IN list for the
                    // status lookup.
                    objIds.Add(dr["FID"].ToString().Replace("'", "''"));
                }

                DynamicObjectCollection statusRows = null;
                string statusSql = string.Format(@"select t1.fobjectid, t1.fstatus
from t_bas_resmetadataindex t1  where t1.fobjectid in ('{0}')", string.Join("','", objIds));
                statusRows = DBServiceHelper.ExecuteDynamicObject(Context, statusSql);


                foreach (DataRow dr in dt.Rows)
                {
                    // Only the first row of a model type creates its group, and modelObj keeps
                    // pointing at that group. This works because the SQL ordering keeps all rows
                    // of the type consecutive.
                    if (!map.ContainsKey(dr["FModelTypeID"].ToString()))
                    {
                        modelObj = new JSONObject();
                        modelObj.Put("id", dr["FModelTypeID"].ToString());
                        modelObj.Put("icon", "ListItems.png");
                        modelObj.Put("text", dr["FModelName"].ToString());
                        modelObj.Put("items", new JSONArray());
                        map.Add(dr["FModelTypeID"].ToString(), modelObj);
                    }
                    var obj = new JSONObject();
                    obj.Put("id", dr["fid"].ToString());
                    obj.Put("icon", "ListItem.png");
                    // Finds the resource-index row for this object by a linear search over the
                    // status rows.
                    var resobj = statusRows.FirstOrDefault(f => Convert.ToString(f["fobjectid"]) == dr["fid"].ToString());
                    // Example: status "2" gives no tip icon, while any other status, or no index
                    // row at all, gives new.png.
                    if (resobj == null || !StringUtils.EqualsIgnoreCase(resobj["fstatus"].ToString(), "2"))
                    {
                        obj.Put("tipicon", "new.png");
                    }

                    // Text and tooltip both read name-[id], for example "Sales Order-[ABC01]".
                    obj.Put("text", string.Format("{0}-[{1}]", dr["FName"], dr["fid"]));
                    obj.Put("tooltip", string.Format("{0}-[{1}]", dr["FName"], dr["fid"]));
                    ((JSONArray)modelObj["items"]).Add(obj);
                }

                var arr = new JSONArray();

                foreach (JSONObject modelitem in map.Values)
                {
                    var obj = modelitem;
                    JSONArray items = (JSONArray)obj["items"];
                    // Groups are only created when a row is added, but the item count is still
                    // checked before a group goes into the result.
                    if (items.Count > 0)
                        arr.Add(obj);
                }

                return arr;
            }
            finally
            {
                // The data table is disposed whether or not building the JSON throws.
                if (dt != null) dt.Dispose();
            }

        }

    }
}
