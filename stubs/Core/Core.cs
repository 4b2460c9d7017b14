// Stand-in for the host platform's SDK: small core types (enums, permission, log, network control, queries).
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Enums
{
    public class BOSEnums
    {
        public enum Enu_MetaObjTransStatus { None = 0, Translating = 1, Part = 1, Translated = 2, All = 2 }

        public enum Enu_ListType { All, OnlyOrg }
    }

    public enum FieldType { Text }

    public enum ConditionType { Equals }
}

namespace Kingdee.BOS.Core.Permission
{
    public enum UserType { Admin, Customer, Guest, Org }

    public class ObjectPermissionAction
    {
        public string SubSystemId { get; set; }
    }
}

namespace Kingdee.BOS.Core.Log
{
    public enum OperatingEnvironment { Client, Designer, OnLine }

    public class LogObject
    {
        public string ObjectTypeId { get; set; }
        public string SubSystemId { get; set; }
        public OperatingEnvironment Environment { get; set; }
        public string OperateName { get; set; }
        public string Description { get; set; }
    }
}

namespace Kingdee.BOS.Core.NetworkCtrl
{
    public class NetworkCtrlResult
    {
        public string Message { get; set; }

        public static string ConvertToString(List<NetworkCtrlResult> results)
        {
            return results == null ? "" : string.Join(";", results.Select(r => r.Message));
        }
    }
}

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class SelectorItemInfo
    {
        public SelectorItemInfo(string key) { Key = key; }

        public string Key { get; }

        public static List<SelectorItemInfo> CreateItems(string keys)
        {
            return keys.Split(',').Select(k => new SelectorItemInfo(k.Trim())).ToList();
        }
    }

    public class QueryBuilderParemeter
    {
        public string FormId { get; set; }
        public string FilterClauseWihtKey { get; set; }
        public List<SelectorItemInfo> SelectItems { get; set; }
    }
}

namespace Kingdee.BOS.Core.SystemParameter
{
    public class SystemParameterShowParameter : Kingdee.BOS.Core.DynamicForm.DynamicFormShowParameter { }
}
