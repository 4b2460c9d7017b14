/*
 * Filter dialog for the language tools. It builds its filter fields from the parent form's layout
 * and fields. It shows the custom tab only for domain resources, pre-filling domain fields from
 * values passed by the caller.
 */
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.CommonFilter.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core;

namespace Kingdee.BOS.Lang.PlugIn
{
    public class LangToolFilterFormList : AbstractCommonFilterPlugIn
    {
        public override void OnInitialize(InitializeEventArgs e)
        {

            ((ICommonFilterModelService)Model).FormId = View.OpenParameter.GetCustomParameter("billFormID").ToString();
            // FormId is assigned before the base initialization, which receives the billFormID
            // open parameter; a missing parameter throws on ToString.
            base.OnInitialize(e);
            ((ICommonFilterModelService)Model).FilterObject.FilterMetaData = CommonFilterServiceHelper.GetFilterMetaData(Context, "");
            // The filter field list is built from the parent form, so this dialog requires a
            // parent view.
            LangToolUtil.InitFilterFieldList(View, View.ParentFormView.LayoutInfo, View.ParentFormView.BillBusinessInfo.GetFieldList());
        }

        public override void OnLoad(EventArgs e)
        {
            // Starts as customer mode and is cleared only for domain resources. resSourceType is
            // parsed only when it arrives as a string, so a value of any other type keeps customer
            // mode.
            bool isCustomer = true;
            object resSourceType = View.OpenParameter.GetCustomParameter("resSourceType");
            if (resSourceType != null && int.TryParse(resSourceType as string, out int resourceType))
            {
                if (resourceType == (int)Lang.Enum.LangEnums.ResSourceType.Domain)
                {
                    isCustomer = false;
                    var customValues = View.OpenParameter.GetCustomParameter("CustomParamKeyValue") as Dictionary<string, object>;
                    if (customValues != null)
                    {
                        foreach (var kv in customValues)
                        {
                            // Only keys that match a control on this form are written to the
                            // model, and other keys are ignored.
                            var ctrl = View.GetControl(kv.Key);
                            if (ctrl != null)
                                View.Model.SetValue(kv.Key, kv.Value);
                        }
                    }
                }
            }

            if (isCustomer)
            {
                // Hides the custom tab unless the resource type is Domain. Tab keys are passed in
                // upper case.
                View.GetControl<TabControl>("FTab").HideTabItem("FTab_Custom".ToUpper());
            }
            // The group tab is hidden in every case. The second tab (index 1) is then selected.
            View.GetControl<TabControl>("FTab").HideTabItem("FTab_Group".ToUpper());
            View.GetControl<TabControl>("FTab").SelectedIndex = 1;
        }
    }
}
