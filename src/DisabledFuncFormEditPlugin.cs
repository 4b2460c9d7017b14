/*
 * Keeps a form on screen while stopping it from doing anything: every menu, entry-bar, toolbar and
 * button click is cancelled, every value update is cancelled, and rules do not run on new data.
 * Forms without wizard steps also get a data binder that binds nothing. After binding, the form
 * menu and all controls are walked recursively, so that bar items are re-enabled and shown and
 * field controls have "disabled" set to false. OnCreateDataBinder must run before AfterBindData,
 * because it captures the form state that the menu and control helpers write through.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CommonFilter.PlugIn;
using Kingdee.BOS.Core.CommonFilter.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.MobileModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Lang.PlugIn
{

    public class DisabledFuncFormEditPlugIn : AbstractCommonFilterPlugIn
    {
        /// <summary>
        /// Captured in OnCreateDataBinder and null before then, so SetCtlEnable, SetMenuStatus and
        /// GetBarItem work only after that event has run.
        /// </summary>
        private IDynamicFormState FormState { get; set; }
        /// <summary>
        /// 菜单条点击事件监听方法
        /// </summary>
        /// <param name="e">事件对象</param>
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            // Cancelling here means menu items that AfterBindData made enabled and visible can be
            // clicked but trigger nothing.
            e.Cancel = true;
        }

        /// <summary>
        /// 单据体菜单条点击事件监听方法
        /// </summary>
        /// <param name="e">事件对象</param>
        public override void EntryBarItemClick(BarItemClickEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// 工具条菜单条点击事件监听方法
        /// </summary>
        /// <param name="e">事件对象</param>
        public override void ToolBarItemClick(BarItemClickEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Plain buttons are cancelled the same way as bar items.
        /// </summary>
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            e.Cancel = true;
        }

        public override void CreateNewData(BizDataEventArgs e)
        {
            base.CreateNewData(e);
            // The base call builds the new data first, and this flag then keeps rules from being
            // run on it.
            e.IsExecuteRule = false;
        }

        public override void OnCreateDataBinder(CreateDataBinderArgs e)
        {
            // Only forms with no wizard steps get the empty binder; wizard forms keep whatever
            // binder the event already carries.
            if (ListUtils.IsEmpty(this.View.OpenParameter.FormMetaData.WizardSteps))
            {
                BindNothingDataBinder dataBinder = new BindNothingDataBinder();
                // The binder is initialized with the same form state and view before it replaces
                // the event's binder.
                dataBinder.Initialize(e.FormState, View);
                e.DataBinder = dataBinder;
            }

            // Stored in both branches, since the menu and control helpers need it whether or not
            // the binder was replaced.
            FormState = e.FormState;
        }

        public override void BeforeUpdateValue(BeforeUpdateValueEventArgs e)
        {
            // Cancelling every update keeps user input out of the data model, even though field
            // controls are left enabled.
            e.Cancel = true;
        }

        public override void AfterBindData(EventArgs e)
        {
            FormAppearance formAppearance = this.View.LayoutInfo.GetFormAppearance();
            if (formAppearance.Menu != null)
            {
                BarDataManager menu = formAppearance.Menu;
                // The form-level menu uses an empty parent key, while menus belonging to controls
                // use the control's own key.
                SetMenuStatus("", menu);
            }
            SetCtlEnable(this.View.LayoutInfo.Controls);
        }

        private void SetCtlEnable(List<ControlAppearance> list)
        {
            foreach (var item in list)
            {
                SetCtlEnable(item);
            }
        }
        /// <summary>
        /// Handles one control: its own menu if it supports one, then either recursion into an
        /// entity's layout or enabling a field.
        /// </summary>
        private void SetCtlEnable(ControlAppearance ctl)
        {
            if (ctl is IMenuSurport)
            {
                var menusurp = (IMenuSurport)ctl;
                var menu = menusurp.Menu;
                if (menu != null)
                {
                    SetMenuStatus(ctl.Key, menu);
                }
            }
            // Entities are containers, so their nested layout controls are visited to reach fields
            // inside entries; the else-if means an entity itself is never given the field
            // property.
            if (ctl is EntityAppearance)
            {
                SetCtlEnable(((EntityAppearance)ctl).Layoutinfo.Controls);
            }
            else if (ctl is Kingdee.BOS.Core.Metadata.FieldElement.FieldAppearance)
            {
                // Sets "disabled" to false through the captured form state with row index -1.
                FormState.SetControlProperty(ctl, -1, "disabled", false);
            }
        }

        /// <summary>
        /// 通过菜单集合，获取要显示的菜单条
        /// </summary>
        /// <param name="parentKey"></param>
        /// <param name="bar"></param>
        private void SetMenuStatus(string parentKey, BarDataManager bar)
        {
            // Items of type ToolBar are skipped; every other bar item is enabled and made visible.
            var menus = bar.BarItems.Where(p => p.GetType() != typeof(ToolBar)).ToList();
            BarItemControl baritem;
            foreach (var menu in menus)
            {
                baritem = GetBarItem(parentKey, menu.Key);
                if (baritem != null)
                {
                    baritem.Enabled = true;
                    baritem.Visible = true;
                }
            }
        }

        private BarItemControl GetBarItem(string parentKey, string barItemName)
        {
            // Binds the item key to its parent bar key and the captured form state, so setting
            // Enabled or Visible on the result goes through that state.
            return new BarItemControl(FormState, barItemName, parentKey);
        }

        /// <summary>
        /// The three common-filter overrides below have empty bodies, so these events do nothing in
        /// this plug-in.
        /// </summary>
        public override void OnParseSetting(OnParseSettingEventArgs e)
        {

        }

        public override void FireBeforeBindFilterMetadata(EventArgs e)
        {
        }

        public override void FireBeforeSelectTreeNodeScheme(TreeNodeArgs e)
        {

        }
    }
    /// <summary>
    /// Adds no members to the abstract binder; it is the binder OnCreateDataBinder installs for
    /// forms without wizard steps.
    /// </summary>
    public class BindNothingDataBinder : AbstractDynamicFormDataBinder
    {
    }
}
