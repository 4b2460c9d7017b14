/*
 * For users whose first user type is Org, registers a rule on the FOrgInfo entity that runs after
 * FOrgOrgId changes. The rule reads the chosen organization's comma-separated function codes and
 * adds FRoleInfo rows for the matching roles, looked up by role number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using System.ComponentModel;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.DependencyRules;

namespace Kingdee.BOS.Lang.PlugIn.UserManage
{
    /// <summary>
    /// 用户管理－客户端插件
    /// </summary>
    [Description("用户管理－客户端插件")]
    public class UserManagePlugInForMl: AbstractBillPlugIn
    {
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            if (View.Model.UserTypes[0] == UserType.Org)
            {
                View.RuleContainer.AddPluginRule("FOrgInfo", RaiseEventType.AfterPropertyChanged, this.AutoSetRoleByFunction, "FOrgOrgId");
            }
        }

        private void AutoSetRoleByFunction(DynamicObject dataEntity, dynamic dymc)
        {
            // Nothing happens when no organization is chosen or its function string is blank.
            if (dymc.FOrgOrgId != null && !string.IsNullOrWhiteSpace(dymc.FOrgOrgId.OrgFunctions))
            {
                string resultStr = dymc.FOrgOrgId.OrgFunctions;
                // The string is split on commas without trimming, so "201, 203" yields " 203",
                // which matches no code.
                List<string> functions = resultStr.Split(',').ToList();
                // With "201,203", Translator is added first and Tester second, and there is no
                // Reviewer because 202 is absent.
                var orgFunctions = new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("201", "Translator"), new KeyValuePair<string, string>("202", "Reviewer"), new KeyValuePair<string, string>("203", "Tester") };
                var entity = this.View.BusinessInfo.GetEntryEntity("FRoleInfo");
                foreach (var function in orgFunctions)
                {
                    // A code is skipped when the organization lacks it or when some row's RoleId
                    // already has that number.
                    if (!functions.Contains(function.Key) || this.View.Model.GetEntityDataObject(entity).Any(r => r["RoleId"] is DynamicObject && Convert.ToString(((DynamicObject)r["RoleId"])["Number"]) == function.Value))
                        continue;
                    // Each role is inserted at row 0 and set there, so later roles end up above
                    // earlier ones. A role already in the grid is not added again.
                    this.View.Model.CreateNewEntryRow(entity, 0);
                    this.View.Model.SetItemValueByNumber("FRoleId", function.Value, 0);
                }
                // The grid is refreshed once, after all insertions.
                this.View.UpdateView(entity.Key);
            }
        }
    }
}
