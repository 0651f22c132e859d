/*
 * Each time the mobile list prepares its filter parameters, this runs the base preparation and
 * then adds organization ID 100 to the list model's isolation organization list.
 */
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Model.List;
using System.ComponentModel;
namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    /// <summary>
    /// 移动外贸_商品列表 测试插件
    /// </summary>
    [Description(description: "移动外贸_商品列表 测试插件")]
    public class MobileTradeGoodsList : AbstractMobileListPlugin
    {
        private string _formId;
        /// <summary>
        /// The cast below requires the view's model to be a ListModel and throws
        /// InvalidCastException otherwise.
        /// </summary>
        public override void PrepareFilterParameter(FilterArgs e)
        {
            base.PrepareFilterParameter(e);
            ((ListModel)this.View.Model).IsolationOrgList.Add(100);
        }
    }
} 
