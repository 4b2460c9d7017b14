/*
 * Bill plugin for choosing a translation solution. When data binds, it stamps the current user as
 * translator and fills an empty bill number with a random one. Before saving, it cancels the save
 * if the same user already picked the chosen solution on another bill. Otherwise, if another of
 * the user's bills is enabled and this one is also enabled, it clears the enabled flag on all of
 * the user's stored rows.
 */
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using System;
using System.ComponentModel;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Lang.PlugIn
{
    [Description("翻译方案选用单据插件")]
    public class LangSolutionSelectEdit : AbstractBillPlugIn
    {
        public override void BeforeBindData(EventArgs e)
        {
            base.BeforeBindData(e);
            // This runs on every bind, so the translator is always overwritten with the logged-in
            // user, which both save queries filter on.
            this.View.Model.SetValue("FTranslator", this.Context.UserId);

            //默认带出编号
            if (string.IsNullOrWhiteSpace(Convert.ToString(this.View.Model.GetValue("FBillNo"))))
            {
                // Next excludes its upper bound, so the default number lies between 0 and
                // 999999998; each call seeds a new Random from a fresh Guid's hash.
                this.View.Model.SetValue("FBillNo", GetRandNum(0, 999999999).ToString());
            }
        }

        /// <summary>
        /// 保存之前
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            // Doubling single quotes keeps the bill number one SQL literal, and excluding this
            // bill number stops a re-saved bill from matching itself.
            string filterString = string.Format("FTRANSOLUTION = {0} AND FTRANSLATOR = {1} AND FBILLNO != '{2}'",
            ((DynamicObject)this.Model.GetValue("FTranSolution"))["Id"].ToString(), Context.UserId, this.Model.GetValue("FBillNo").ToString().Replace("'", "''")
            );
            DynamicObject[] sameSolutionSelections = BusinessDataServiceHelper.Load(this.View.Context, "BOS_SolutionSelect", null, OQLFilter.CreateHeadEntityFilter(filterString));
            if (sameSolutionSelections.Length > 0)
            {
                this.View.ShowErrMessage(ResManager.LoadKDString("翻译方案已经被选用过了，不允许重复选用!", "002073000004097", SubSystemType.BOS));
                e.Cancel = true;
            }
            else
            {
                //启用是否勾选 只能勾选一条记录
                string enabledFilterString = string.Format("FENABLE = '1' AND FTRANSLATOR = {0} AND FBILLNO != '{1}'",
                Context.UserId, this.Model.GetValue("FBillNo").ToString().Replace("'", "''"));
                DynamicObject[] enabledSelections = BusinessDataServiceHelper.Load(this.View.Context, "BOS_SolutionSelect", null, OQLFilter.CreateHeadEntityFilter(enabledFilterString));
                if (enabledSelections.Length > 0)
                {
                    if ((bool)this.Model.GetValue("FEnable")) //启用
                    {
                        // This is reached only when another enabled row exists and this bill is
                        // being enabled; it resets every stored row of the user, after which this
                        // save writes the current bill with its own flag.
                        string sql = string.Format("UPDATE T_BAS_SolutionSelect SET FENABLE ='0' WHERE FTRANSLATOR = {0}", Context.UserId);
                        DBServiceHelper.Execute(this.Context, sql);
                    }
                }
            }
        }

        public int GetRandNum(int min, int max)
        {
            System.Random ran = new System.Random(Guid.NewGuid().GetHashCode());
            return ran.Next(min, max);
        }
    }
}
