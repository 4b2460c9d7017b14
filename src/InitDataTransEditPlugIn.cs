/*
 * Edit plug-in for one preset-data translation row. It points the base class at the preset-data
 * translation table, then after loading shows the expected length from the parent session and caps
 * the destination box at 2000 characters.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Lang.BasePlugIn;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.ServiceHelper;
using System;

namespace Kingdee.BOS.Lang.PlugIn
{
    /// <summary>
    /// 单行翻译界面
    /// </summary>
    public class InitDataTransEditPlugIn : TransEditBillBase
    {
        public InitDataTransEditPlugIn() : base()
        {
            TranTable = DbConst.ResInitDataItemTran;
        }

        public override void AfterLoadData(EventArgs e)
        {
            base.AfterLoadData(e);
            SetInitDataAllowLength();
        }

        int AllowLength
        {
            get
            {
                // Requires "AllowLength" in the parent view's session; the container screen writes
                // it in GetColorRows. The label is informational; the enforced cap is the fixed
                // 2000.
                return int.Parse(this.View.ParentFormView.Session["AllowLength"].ToString());
            }
        }

        private void SetInitDataAllowLength()
        {
            var labelAllowNum = this.View.GetControl("FAllowNum");
            if (labelAllowNum != null)
            {
                labelAllowNum.Text = "期望字数" + AllowLength.ToString();
            }

            var txtDestValue = this.View.GetControl("FDestValue");
            if (txtDestValue != null)
            {
                txtDestValue.InvokeControlMethod("SetMaxLength", 2000);
            }
        }
    }
}
