/*
 * Narrows the system menu's function list: actions whose sub-system ID matches
 * FormConst.SubSystem_SysSetting or "SET", ignoring case, are dropped before the remaining ones go
 * through PermissionServiceHelper.GetAllowFuncList.
 */
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Lang.PlugIn.MainConsole
{
    public class MLSystemProxy : Kingdee.BOS.Business.PlugIn.SystemMenuProxy
    {
        public MLSystemProxy(Kingdee.BOS.Core.DynamicForm.IDynamicFormView view) : base(view)
        {

        }

        protected override System.Collections.Generic.List<ObjectPermissionAction> FilterDetailFuncByUserType(System.Collections.Generic.List<ObjectPermissionAction> lstObjectAction)
        {
            // The comparison ignores case, so "set" and "Set" are excluded as well; -99 is passed
            // unchanged as the third argument.
            return Kingdee.BOS.ServiceHelper.PermissionServiceHelper
                .GetAllowFuncList(Context, lstObjectAction.Where(p => !StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_SysSetting) &&
                !StringUtils.EqualsIgnoreCase(p.SubSystemId, "SET")).ToList(), -99);
        }
    }
}
