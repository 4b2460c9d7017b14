/*
 * Lists domain word bank entries for a source and target locale. It supplies three hooks to the
 * word-list base: fetching rows, copying row fields into the grid and deleting one entry. The
 * filter comes from the base's FilterParam.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Lang.BasePlugIn;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.PlugIn
{
    public class DomainWordBankManage : WordTransBase
    {
        public DomainWordBankManage()
            : base()
        {
            LangContext.FormID = FormIdConst.BOS_LangDomainWordsBill;
            LangContext.ListFormID = FormIdConst.BOS_LangDomainWordsBill;
        }

        /// <summary>
        /// int.Parse throws when either locale id is not numeric.
        /// </summary>
        protected override DynamicObjectCollection GetData()
        {
            return MulLangGetWordsServiceHelper.GetWordsItemData_ForDommain(View.Context, int.Parse(LangContext.SourceLocaleID), int.Parse(LangContext.DestLocaleID), FilterParam);
        }

        /// <summary>
        /// Values are copied as the raw objects, not converted to strings. The subsystem and top
        /// class land in the "_id" fields of their reference columns.
        /// </summary>
        protected override void CustomBindDataToGrid(DynamicObject gridRow, DynamicObject sourceRow)
        {
            gridRow["BillNo"] = sourceRow["FBillNo"];
            gridRow["subsysid_id"] = sourceRow["fsubsysid"];
            gridRow["topclassid_id"] = sourceRow["ftopclassid"];
        }

        /// <summary>
        /// Wraps the single row in a list because the service deletes a batch; its boolean result
        /// is passed straight back.
        /// </summary>
        protected override bool DoDeleteWord(DynamicObject data)
        {
            return MultiLangToolServiceHelper.DeleteDomainWords(View.Context, new List<DynamicObject>() { data });
        }
    }
}
