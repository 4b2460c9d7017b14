// Namespaces of the tool that src imports and takes no type from.
namespace Kingdee.BOS.Lang.Build.Data { }
namespace Kingdee.BOS.Lang.BusinessEntity { }
namespace Kingdee.BOS.Lang.Command.OperateCommand { }
namespace Kingdee.BOS.Lang.Common { }
namespace Kingdee.BOS.Lang.Contract.Entity { }
namespace Kingdee.BOS.Lang.Enums { }
namespace Kingdee.BOS.Lang.Enums.Env.Product { }
namespace Kingdee.BOS.Lang.MetaElement { }
