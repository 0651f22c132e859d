// Stand-in for the host platform (not the real thing): namespaces that the files import and use nothing from.
namespace Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Core.Metadata.ControlElement { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Core.SqlBuilder { internal class NamespaceMarker { } }
namespace Kingdee.BOS.The3rdParty.MiPush { internal class NamespaceMarker { } }
namespace Kingdee.BOS.The3rdParty.MiPush.Options { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Workflow.Models { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Mobile.PlugIn.ViewModel { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Business.Bill.Args { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Mobile.Report.ChartDataModel { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Business.PlugIn { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Contracts.Report { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Core.Bill.PlugIn { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Core.Bill.PlugIn.Args { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Core.Upgrade.Upgrade_V80 { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Logging { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Orm.Metadata { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Mobile.Metadata { internal class NamespaceMarker { } }
