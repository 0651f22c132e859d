using Kingdee.BOS.Mobile.BusinessEntity;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Metadata;
using Newtonsoft.Json;

namespace Kingdee.BOS.Mobile.FormPlugIns.ListFilter
{
    /// <summary>
    /// 用来支持单据列表页面，有些在WeSet中配置的过滤器根据WeSet平台的过滤条件设置不适用与本地化的开发，需要进行本地化过滤开发处理。
    /// </summary>
    public class MobileFilterRow:FilterRow
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public MobileFilterRow()
            :base()
        {
            
        }

        /// <summary>
        /// 用户根据FieldSplitId自定义页面的控件ID,或者Key
        /// </summary>
        public string FieldSplitId { get; set; }

        /// <summary>
        /// 当前列的控件类型，为包装了多种控件的过滤列使用。
        /// 例如：市，区等。
        /// </summary>
        public object SelectObject { get; set; }
    }
}
