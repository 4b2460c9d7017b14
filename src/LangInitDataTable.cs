/*
 * Checks a resource-table definition before it is saved. The first object must name an existing
 * table, whose ID becomes its Id, and each BAS_RESFIELD row must name an existing field of that
 * table. Each field row receives the table ID and an Id of the form "tableID-fieldID"; table 1001
 * with field 7 gives "1001-7". Any failed check shows a "保存失败" error and cancels the save.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Lang.PlugIn
{
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Orm.DataEntity;

    public class LangInitDataTable : AbstractBillPlugIn
    {
        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            // Only the first object is checked and filled; any further objects are left as they
            // are.
            if (e.DynamicObjects.Length > 0)
            {
                //检查 
                var row = e.DynamicObjects[0];
                //TableId不用
                if (row["TableName"] == null || string.IsNullOrWhiteSpace(row["TableName"].ToString()))
                {
                    View.ShowErrMessage(ResManager.LoadKDString("请输入表名!", "002073030013111", SubSystemType.BOS),
                        ResManager.LoadKDString("保存失败", "002073030013114", SubSystemType.BOS), MessageBoxType.Notice);
                    e.Cancel = true;
                }
                else
                {
                    // A returned ID of 0 means the name is not known as a table.
                    int tableID = MultiLangToolServiceHelper.GetTableID(Context, row["TableName"].ToString());

                    //验证表名
                    if (tableID == 0)
                    {
                        View.ShowErrMessage(ResManager.LoadKDString("表名不存在，请确认!", "002073030013117", SubSystemType.BOS),
                        ResManager.LoadKDString("保存失败", "002073030013114", SubSystemType.BOS), MessageBoxType.Notice);
                        e.Cancel = true;
                    }
                    else
                    {
                        // Written before the field checks, so a failed field check still leaves
                        // the new Id on the row.
                        row["Id"] = tableID;

                        // A missing field collection is rejected with its own message asking for
                        // field details.
                        if (row["BAS_RESFIELD"] != null)
                        {
                            var cols = row["BAS_RESFIELD"] as DynamicObjectCollection;
                            foreach (DynamicObject col in cols)
                            {
                                col["TABLEID"] = row["Id"];

                                // Looks the field up by its name and the table's name, not by the
                                // table ID just resolved.
                                int fieldID = MultiLangToolServiceHelper.GetFieldID(Context, System.Convert.ToString(col["FIELDNAME"]), row["TableName"].ToString());

                                //验证字段
                                if (fieldID == 0)
                                {
                                    View.ShowErrMessage(string.Format(ResManager.LoadKDString("字段名{0}不存在，请确认!", "002073030013120", SubSystemType.BOS), System.Convert.ToString(col["FIELDNAME"])),
                                        ResManager.LoadKDString("保存失败", "002073030013114", SubSystemType.BOS), MessageBoxType.Notice);
                                    e.Cancel = true;
                                    // Stops at the first unknown field. Earlier rows in the loop
                                    // already hold their new TABLEID and Id values.
                                    return;
                                }

                                col["Id"] = row["Id"].ToString() + "-" + fieldID;
                            }
                        }
                        else
                        {
                            View.ShowErrMessage(ResManager.LoadKDString("请输入字段明细！", "002073030013123", SubSystemType.BOS),
                                ResManager.LoadKDString("保存失败", "002073030013114", SubSystemType.BOS), MessageBoxType.Notice);
                            e.Cancel = true;
                        }
                    }
                }
            }
            else
            {
                View.ShowErrMessage(ResManager.LoadKDString("请输入表名及字段明细！", "002073030013126", SubSystemType.BOS),
                    ResManager.LoadKDString("保存失败", "002073030013114", SubSystemType.BOS), MessageBoxType.Notice);
                e.Cancel = true;
            }
        }
    }
}
