/*
 * Drives a translation preview form opened from a parent view. Clicks on main menu, entry bar and
 * toolbar items open the menu translation form for that item, and plain buttons do nothing. Each
 * click handler finds the bar that owns the item, passes it to ShowBarTransForm, then cancels the
 * event so the item's own action never runs. TranslationDataBinder replaces the data binding.
 * Edits are not kept here: BeforeUpdateValue copies the new value into the parent form's
 * translation rows and cancels the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Lang.PlugIn
{
    /// <summary>
    /// 可翻译元数据格式编辑插件
    /// </summary>
    ///
    public class TranslatableFormEditPlugIn : DisabledFuncFormEditPlugIn
    {
        private IDynamicFormState FormState { get; set; }

        public override void BarItemClick(BarItemClickEventArgs e)
        {
            BarDataManager bar = this.View.LayoutInfo.GetFormAppearance().Menu;
            ShowBarTransForm(e, bar);
            e.Cancel = true;
        }

        public override void EntryBarItemClick(BarItemClickEventArgs e)
        {
            BarDataManager bar = this.View.LayoutInfo.GetEntryEntityAppearance(e.ParentKey).Menu;
            ShowBarTransForm(e, bar);
            e.Cancel = true;
        }

        public override void ToolBarItemClick(BarItemClickEventArgs e)
        {
            BarDataManager bar = null;
            // Only toolbar controls carry a menu. For any other control no form opens, but the
            // click is still cancelled.
            if (this.View.LayoutInfo.GetControlAppearance(e.ParentKey) is ToolBarCtrlAppearance menu)
            {
                bar = menu.Menu;
            }

            if (bar != null)
            {
                ShowBarTransForm(e, bar);
            }

            e.Cancel = true;
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            // Buttons do nothing in this preview, and cancelling stops their default action.
            e.Cancel = true;
        }

        /// <summary>
        /// 创建数据绑定器
        /// </summary>
        /// <param name="e">创建事件,参数e的属性有:格式服务状态、数据绑定器</param>
        public override void OnCreateDataBinder(CreateDataBinderArgs e)
        {
            // The base keeps the form state too, for showing menus and fields after binding.
            base.OnCreateDataBinder(e);
            // The binder must be initialized with the form state and the view before it is set as
            // the binder to use.
            TranslationDataBinder binder = new TranslationDataBinder();
            binder.Initialize(e.FormState, this.View);
            e.DataBinder = binder;

            this.FormState = e.FormState;
        }

        public override void BeforeUpdateValue(BeforeUpdateValueEventArgs e)
        {
            // Index 1 selects the parent form's second entity, whose rows hold the SourceValue and
            // DestValue pairs.
            string entryKey = this.View.ParentFormView.BusinessInfo.Entrys[1].Key;
            DynamicObjectCollection dyc = (DynamicObjectCollection)this.View.ParentFormView.Model.DataObject[entryKey];
            // A row matches when its SourceValue equals the text in the edited field's editor at
            // row 0, ignoring case. For example, editor text "Save" with rows 2 and 5 holding
            // "save" updates both rows and then moves the parent grid to row 5, the last match.
            List<DynamicObject> matchedRows = (from entry in dyc
                                       where StringUtils.EqualsIgnoreCase(entry["SourceValue"].ToString(), this.View.GetFieldEditor(e.Key, 0).Text)
                                          select entry).ToList();
            if (matchedRows.Count > 0)
            {
                foreach (DynamicObject item in matchedRows)
                {
                    this.View.ParentFormView.Model.SetValue("FDestValue", e.Value, dyc.IndexOf(item));
                }

                var grid = this.View.ParentFormView.GetControl<Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel.EntryGrid>(entryKey);
                int gotoIndex = dyc.IndexOf(matchedRows[matchedRows.Count - 1]);
                GridHelper.GotoRow(grid, gotoIndex, this.View.ParentFormView, entryKey);
                this.View.SendDynamicFormAction(this.View.ParentFormView);
            }

            // The event is cancelled in every case, so this form's own field never keeps the typed
            // value.
            e.Cancel = true;
        }

        private void ShowBarTransForm(BarItemClickEventArgs e, BarDataManager bar)
        {
            if (bar != null)
            {
                var curitem = bar.GetBarItem(e.BarItemKey);
                if (curitem != null)
                {
                    string entryKey = this.View.ParentFormView.BusinessInfo.Entrys[1].Key;
                    DynamicObjectCollection dyc = (DynamicObjectCollection)this.View.ParentFormView.Model.DataObject[entryKey];
                    // int.Parse needs SourceLocaleID to be present and numeric. The item's caption
                    // in that locale is the lookup key.
                    string strBarCaption = curitem.Caption[int.Parse(this.View.OpenParameter.GetCustomParameter("SourceLocaleID").ToString())];
                    // Only rows with a non-blank destination value are reused, and the first such
                    // row supplies both values.
                    var matchedRows = (from entry in dyc where StringUtils.EqualsIgnoreCase(entry["SourceValue"].ToString(), strBarCaption) && !String.IsNullOrWhiteSpace(entry["DestValue"].ToString()) select entry).ToList();
                    BillShowParameter para = new BillShowParameter();
                    para.FormId = FormIdConst.BOS_LangFormMenuTran;
                    para.OpenStyle.ShowType = ShowType.MainNewTabPage;
                    para.CustomParams.Add("TargetKey", e.BarItemKey);
                    if (matchedRows.Count > 0)
                    {
                        para.CustomParams.Add("SourceValue", matchedRows[0]["SourceValue"].ToString());
                        para.CustomParams.Add("DestValue", matchedRows[0]["DestValue"].ToString());
                    }
                    else
                    {
                        // When no stored translation exists, the item's own captions in the source
                        // and destination locales are passed.
                        para.CustomParams.Add("SourceValue", curitem.Caption[int.Parse(this.View.OpenParameter.GetCustomParameter("SourceLocaleID").ToString())]);
                        para.CustomParams.Add("DestValue", curitem.Caption[int.Parse(this.View.OpenParameter.GetCustomParameter("DestLocaleID").ToString())]);
                    }

                    this.View.ShowForm(para);
                }
            }
        }
    }
}
