/*
 * Reads and writes users' translation grants in T_LANG_FUNCPERMISSION and builds, for each data
 * centre, the object tree on which those grants are ticked. GetDataCenters finds the data centres
 * reached through the user's organisation. GetDbObjTrees reads each data centre's top classes,
 * subsystems and objects through that data centre's own context, but always reads grants through
 * the caller's context. AddTreeRow then ticks a row when every object under it is granted.
 * ProcessPermissionInfoForUsers saves grants by first deleting the user's grants in each data
 * centre named by the rows, then inserting one enabled row per distinct data centre and object.
 */
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.Lang
{
    /// <summary>
    /// Translation permissions of users per data centre (T_LANG_FUNCPERMISSION).
    /// </summary>
    public static class LangSysManagerServiceHelper
    {
        /// <summary>
        /// The current user's permission rows for each data centre asked for, keyed "userId_dataCenterId".
        /// </summary>
        public static Dictionary<string, DynamicObjectCollection> GetPermissionInfo(Context ctx, List<string> dataCenterIds)
        {
            // An empty dataCenterIds gives an empty dictionary; every data centre asked for gets a
            // key, even when the query returns no rows.
            Dictionary<string, DynamicObjectCollection> result = new Dictionary<string, DynamicObjectCollection>();
            string sql = @"select FUSERID,FDATACENTERID,FOBJECTID,FSUBSYSID,FENABLE from T_LANG_FUNCPERMISSION
                           where FUSERID = @FUSERID and FDATACENTERID = @FDATACENTERID";
            // Distinct makes each data centre queried once; a repeated id would only rewrite the
            // same key.
            foreach (string dataCenterId in dataCenterIds.Distinct())
            {
                // The key uses ctx.UserId, so this reads the caller's own rows, e.g. user 42 and
                // data centre "A1" give "42_A1". Disabled rows are included here, unlike
                // GetGrantedObjects.
                result[string.Format("{0}_{1}", ctx.UserId, dataCenterId)] = DBServiceHelper.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text,
                    new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId),
                    new SqlParam("@FDATACENTERID", KDDbType.String, dataCenterId));
            }
            return result;
        }

        /// <summary>
        /// The data centres the user works on: those of the audited, enabled schemes admitted to the
        /// user's organisation.
        /// </summary>
        public static List<string> GetDataCenters(Context ctx, int userId)
        {
            // Links scheme data centres to the schemes' organisations and then to the user's
            // FORGID, keeping schemes with FDOCUMENTSTATUS 'C' and FFORBIDSTATUS other than 'B';
            // distinct keeps a data centre reached through several schemes only once.
            return DBServiceHelper.ExecuteDynamicObject(ctx, @"select distinct d.FDATACENTERID from t_bas_solutiondbid d
                inner join T_BAS_RESTEXTTRANFILTER s on s.FID = d.FID inner join t_bas_solutionorg o on o.FID = d.FID
                inner join T_SEC_USER u on u.FORGID = o.FORGID
                where u.FUSERID = @FUSERID and s.FDOCUMENTSTATUS = 'C' and s.FFORBIDSTATUS <> 'B'", null, null, CommandType.Text,
                new SqlParam("@FUSERID", KDDbType.Int64, userId)).Select(r => Convert.ToString(r["FDATACENTERID"])).ToList();
        }

        /// <summary>
        /// Per data centre, the rows of its object tree down to the given level: top classes (parent: the
        /// data centre), subsystems, the model types of a subsystem, and the objects, each object ticked
        /// ("True") when the user holds its grant; a parent is ticked when all objects under it are.
        /// Rows carry fkeyid, fparentid, fname, fobjecttype, fisselect, fdatacenterid (and fsubsysid).
        /// </summary>
        public static Dictionary<string, DynamicObjectCollection> GetDbObjTrees(Context ctx, int userId, List<string> dataCenterIds, int expandTo, DynamicObjectType entryType)
        {
            var result = new Dictionary<string, DynamicObjectCollection>();
            // One parameter object, the user's locale id, is shared by all three metadata queries;
            // the left joins leave FNAME null where no text exists in that locale.
            var localeParam = new SqlParam("@L", KDDbType.Int32, ctx.UserLocale.LCID);
            foreach (string dcId in dataCenterIds.Distinct())
            {
                // The collection is stored before the context check, so a data centre without a
                // context still appears in the result, with no rows.
                var rows = new DynamicObjectCollection(entryType);
                result[dcId] = rows;
                Context dcCtx = DataCenterService.GetDataCenterContextByID(dcId);
                if (dcCtx == null)
                {
                    continue;
                }
                // Grants come from the caller's database (ctx), while the tree below comes from
                // the data centre's own database (dcCtx).
                HashSet<string> granted = new HashSet<string>(GetGrantedObjects(ctx, userId, dcId));
                // The order by model type and then id fixes the order of the groups built below,
                // since GroupBy keeps the order in which keys first appear.
                var objects = DBServiceHelper.ExecuteDynamicObject(dcCtx, @"select o.FID, o.FSUBSYSID, o.FMODELTYPEID, l.FNAME, m.FNAME FMODELNAME from T_META_OBJECTTYPE o
                    left join T_META_OBJECTTYPE_L l on l.FID = o.FID and l.FLOCALEID = @L left join T_MDL_DOMAINMODETYPE_L m on m.FID = o.FMODELTYPEID and m.FLOCALEID = @L
                    order by o.FMODELTYPEID, o.FID", null, null, CommandType.Text, localeParam);
                var subSystems = DBServiceHelper.ExecuteDynamicObject(dcCtx, @"select s.FID, s.FTOPCLASSID, l.FNAME from T_META_SUBSYSTEM s
                    left join T_META_SUBSYSTEM_L l on l.FID = s.FID and l.FLOCALEID = @L order by s.FSEQ", null, null, CommandType.Text, localeParam);
                foreach (var top in DBServiceHelper.ExecuteDynamicObject(dcCtx, @"select t.FID, l.FNAME from T_META_TOPCLASS t
                    left join T_META_TOPCLASS_L l on l.FID = t.FID and l.FLOCALEID = @L order by t.FSEQ", null, null, CommandType.Text, localeParam))
                {
                    string topId = Convert.ToString(top["FID"]);
                    // Only subsystems whose FTOPCLASSID names this top class are placed under it;
                    // objects whose subsystem is not listed never reach the tree.
                    var topSubs = subSystems.Where(s => Convert.ToString(s["FTOPCLASSID"]) == topId).ToList();
                    // The top-class tick covers every object of all its subsystems, so a single
                    // ungranted object leaves the top class unticked.
                    var topObjects = objects.Where(o => topSubs.Any(s => Equals(s["FID"], o["FSUBSYSID"]))).Select(o => Convert.ToString(o["FID"]));
                    // A top-class row's parent is the data centre id itself.
                    AddTreeRow(rows, expandTo, LangEnums.ResExpandToType.TopClass, topId, dcId, top["FNAME"], dcId, topObjects, granted);
                    foreach (var sub in topSubs)
                    {
                        string subId = Convert.ToString(sub["FID"]);
                        var subObjects = objects.Where(o => Convert.ToString(o["FSUBSYSID"]) == subId).ToList();
                        AddTreeRow(rows, expandTo, LangEnums.ResExpandToType.SubSysDomain, subId, topId, sub["FNAME"], dcId, subObjects.Select(o => Convert.ToString(o["FID"])), granted);
                        foreach (var group in subObjects.GroupBy(o => Convert.ToString(o["FMODELTYPEID"])))
                        {
                            // The group key joins the subsystem and model type, so the same model
                            // type under two subsystems gives two distinct nodes, e.g. "S1_M2" and
                            // "S3_M2".
                            string groupId = subId + "_" + group.Key;
                            // All objects in a group share FMODELTYPEID, so the first one's model
                            // name serves; when there is none, the model type id is shown.
                            AddTreeRow(rows, expandTo, LangEnums.ResExpandToType.DataEntity, groupId, subId, group.First()["FMODELNAME"] ?? group.Key, dcId, group.Select(o => Convert.ToString(o["FID"])), granted);
                            foreach (var obj in group)
                            {
                                string objId = Convert.ToString(obj["FID"]);
                                // An object's tick depends only on its own grant. Its fsubsysid is
                                // set so that ProcessPermissionInfoForUsers can store it; the row
                                // is null when expandTo cuts that level.
                                DynamicObject row = AddTreeRow(rows, expandTo, LangEnums.ResExpandToType.Items, objId, groupId, obj["FNAME"] ?? objId, dcId, new[] { objId }, granted);
                                if (row != null) row["fsubsysid"] = subId;
                            }
                        }
                    }
                }
            }
            return result;
        }

        private static DynamicObject AddTreeRow(DynamicObjectCollection rows, int expandTo, LangEnums.ResExpandToType type, string keyId, string parentId, object name, string dcId, IEnumerable<string> objectIds, HashSet<string> granted)
        {
            // Rows whose type value exceeds expandTo are left out and give null; callers touch the
            // returned row only after a null check.
            if ((int)type > expandTo)
            {
                return null;
            }
            // The ids are materialised once because Count and All both enumerate, and the caller's
            // sequence may be a deferred query over the objects.
            var ids = objectIds.ToList();
            // The collection's item type (entryType in GetDbObjTrees) must declare every field set
            // below.
            DynamicObject row = new DynamicObject(rows.DynamicCollectionItemPropertyType);
            row["fkeyid"] = keyId;
            row["fparentid"] = parentId;
            row["fname"] = Convert.ToString(name);
            row["fobjecttype"] = (int)type;
            // Stored as the text "True" or "False". A node with no objects stays "False" even
            // though All is true on empty input; for objects A and B with only A granted the
            // result is "False", and with both granted it is "True".
            row["fisselect"] = (ids.Count > 0 && ids.All(granted.Contains)).ToString();
            row["fdatacenterid"] = dcId;
            rows.Add(row);
            return row;
        }

        private static IEnumerable<string> GetGrantedObjects(Context ctx, int userId, string dcId)
        {
            // Only enabled grants (FENABLE '1') count towards the ticks.
            return DBServiceHelper.ExecuteDynamicObject(ctx, "select FOBJECTID from T_LANG_FUNCPERMISSION where FUSERID = @U and FDATACENTERID = @D and FENABLE = '1'", null, null, CommandType.Text,
                new SqlParam("@U", KDDbType.Int64, userId), new SqlParam("@D", KDDbType.String, dcId)).Select(r => Convert.ToString(r["FOBJECTID"]));
        }

        /// <summary>Removes the user's grants in the data centres.</summary>
        public static void ClearPermissionInfoForUsers(Context ctx, int userId, List<string> dataCenterIds)
        {
            // Deletes every row of the user in each data centre, enabled or not; duplicates are
            // removed so each delete runs once.
            foreach (string dcId in dataCenterIds.Distinct())
            {
                DBServiceHelper.Execute(ctx, "delete from T_LANG_FUNCPERMISSION where FUSERID = @U and FDATACENTERID = @D",
                    new List<SqlParam> { new SqlParam("@U", KDDbType.Int64, userId), new SqlParam("@D", KDDbType.String, dcId) });
            }
        }

        /// <summary>
        /// Saves the user's grants: the object rows given (fkeyid, fdatacenterid, fsubsysid) replace
        /// the user's grants in their data centres.
        /// </summary>
        public static void ProcessPermissionInfoForUsers(Context ctx, int userId, List<DynamicObject> itemRows)
        {
            // Rows without a data centre are dropped before anything is deleted or inserted.
            var rows = itemRows.Where(r => r["fdatacenterid"] != null).ToList();
            // Clearing comes first, so the inserts below fully replace the grants in the data
            // centres present. Data centres absent from the rows keep their grants, and an empty
            // list deletes nothing.
            ClearPermissionInfoForUsers(ctx, userId, rows.Select(r => Convert.ToString(r["fdatacenterid"])).ToList());
            // Duplicates by data centre and object, keyed like "A1|OBJ", keep only the first row,
            // whose fsubsysid is the one stored.
            foreach (var row in rows.GroupBy(r => Convert.ToString(r["fdatacenterid"]) + "|" + Convert.ToString(r["fkeyid"])).Select(g => g.First()))
            {
                DBServiceHelper.Execute(ctx, "insert into T_LANG_FUNCPERMISSION(FUSERID, FDATACENTERID, FOBJECTID, FSUBSYSID, FENABLE) values(@U, @D, @O, @S, '1')",
                    new List<SqlParam> { new SqlParam("@U", KDDbType.Int64, userId), new SqlParam("@D", KDDbType.String, Convert.ToString(row["fdatacenterid"])),
                        new SqlParam("@O", KDDbType.String, Convert.ToString(row["fkeyid"])), new SqlParam("@S", KDDbType.String, Convert.ToString(row["fsubsysid"])) });
            }
        }
    }
}
