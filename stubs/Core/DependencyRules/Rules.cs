// Stand-in for the host platform's SDK: rule event kinds.
using System;

namespace Kingdee.BOS.Core.DependencyRules
{
    [Flags]
    public enum RaiseEventType
    {
        None = 0, ValueChanged = 1, CreateNewData = 2, AfterChange = 4, Delete = 8, BeforeSave = 16,
        AfterPropertyChanged = 32, AfterRefreshEntry = 64, ViewCreate = 128
    }
}
