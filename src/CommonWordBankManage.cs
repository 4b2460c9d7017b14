/*
 * Sets up the common word bank screen for translating words between a source and a destination
 * locale. The constructor points both the form ID and the list form ID at the common-words bill.
 * GetData loads the words for the locale pair under the current filter. The base class builds each
 * grid row, and CustomBindDataToGrid then adds the bill number to it. Deleting a word sends that
 * single row to the common-word delete service.
 */
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Lang.Core;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core;
using Kingdee.BOS.Lang.BasePlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;

namespace Kingdee.BOS.Lang.PlugIn
{
    /// <summary>
    /// 公共词库管理插件
    /// </summary>
    public class CommonWordBankManage : WordTransBase
    {
        public CommonWordBankManage() {
            this.LangContext.FormID = FormIdConst.BOS_LangCommonWordsBill;
            this.LangContext.ListFormID = FormIdConst.BOS_LangCommonWordsBill;
        }

        protected override bool DoDeleteWord(DynamicObject data) {
            return MultiLangToolServiceHelper.DeleteCommonWords(View.Context, new List<DynamicObject>() { data });
        }

        protected override void SetGridColAppearance(ControlAppearance ap, int visible) {
            base.SetGridColAppearance(ap, visible);
            // The base settings are applied first. Then FSubSysName and FTopClassName are hidden
            // (Visible 0), get Locked -1, and get a fixed width of 120 in the zh-CN locale.
            switch (ap.OriginKey) {
                case "FSubSysName":
                case "FTopClassName":
                    ap.Visible = 0;
                    ap.Locked = -1;
                    ap.Width = new LocaleValue("120", (int)Enum.LangEnums.LocalLngEnum.ZH_CN);
                    break;
            }
        }
        protected override DynamicObjectCollection GetData() {
            // The locale IDs are kept as strings in LangContext and parsed here, so both must hold
            // integer text or int.Parse throws.
            return MulLangGetWordsServiceHelper.GetWordsItemData_ForCommond(this.View.Context, int.Parse(this.LangContext.SourceLocaleID), int.Parse(this.LangContext.DestLocaleID), FilterParam);
        }

        protected override void CustomBindDataToGrid(DynamicObject gridRow, DynamicObject sourceRow) {
            // The base OnBindDataToGrid calls this only for rows that have no saved translation
            // record, after the default fields are set.
            gridRow["BillNo"] = sourceRow["FBillNo"];
        }
    }
}
