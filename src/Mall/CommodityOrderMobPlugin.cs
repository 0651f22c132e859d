/*
 * Fills the order page's list entity from the commodity base records, opens a detail page on
 * double-click, and adds a row's commodity to the shopping cart on an image button click.
 * AfterCreateNewData loads the records and business info through GetOrderDatas, writes one list
 * row per record and builds per-row image and background formats. The other two handlers read
 * those rows back by index, so they rely on the list having been filled first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
using System.ComponentModel;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Mobile.FormPlugIns.Mall
{
    /// <summary>
    /// 商品下单移动表单插件
    /// </summary>
    /// <remarks>
    /// 1、该表单插件用于商城范例的"移动-下单页面"，主要用于商品显示，商品搜索及加入购物车
    /// </remarks>
    [Description("商品下单移动表单插件")]
    public class CommodityOrderMobPlugin:AbstractMobilePlugin
    {
        // 商品基础资料ID
        private const string formId = "MOB_CommodityBase";
        /// <summary>
        /// Loads the MOB_ShoppingCartData metadata on first read and returns the cached instance
        /// afterwards; only the add-to-cart handler uses it.
        /// </summary>
        protected FormMetadata ShoppingCartMetadata
        {
            get
            {
                if (_shoppingCartMetadata == null)
                {
                    _shoppingCartMetadata = MetaDataServiceHelper.GetFormMetaData(Context, "MOB_ShoppingCartData", null);
                }
                return _shoppingCartMetadata;
            }
        }
        // 通过服务端程序获得商品下单记录信息
        private DynamicObject[] orderInfos = null;
        // 记录商品下单移动页面的业务对象，以便后续获得商品的下拉字段值（枚举）
        private BusinessInfo _businessInfo;
        // 购物车界面表单元数据，以便后续获取当前商品的加入购物车操作
        private FormMetadata _shoppingCartMetadata;
        /// <summary>
        /// Sets both orderInfos and _businessInfo, which the row-building loop reads, so it must
        /// run before that loop.
        /// </summary>
        private void GetOrderDatas()
        {
            // 通过服务端程序获得商品下单记录信息
            this.orderInfos = BusinessDataServiceHelper.Load(this.Context, formId, null, null);
            // 记录商品下单移动页面的业务对象，以便后续获得商品的下拉字段值（枚举）
            this._businessInfo = (MetaDataServiceHelper.Load(this.Context, formId, true) as FormMetadata).BusinessInfo;
        }

        // 新建数据包后触发，加载商品下单记录信息并绑定到页面上
        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            // 获得商品下单的记录信息
            this.GetOrderDatas();
            // 将商品列表数据绑定到移动页面的业务模型上
            this.View.Model.DeleteEntryData("FMobileListViewEntity");
            // When the load returns null the list stays empty after the deletion above, yet paging
            // is still reset and the view refreshed.
            if(this.orderInfos!=null)
            {
                DynamicObjectCollection mobEntries = this.Model.DataObject["MobileListViewEntity"] as DynamicObjectCollection;
                DynamicObjectType entryType=this.View.Model.BusinessInfo.GetEntity("FMobileListViewEntity").DynamicObjectType;
                // 记录当前商品下单列表的风格格式
                List<MobileFormatCondition> formats=new List<MobileFormatCondition>();
                // 获得当前商品下单记录的主键字段名称
                string keyName = string.Empty;
                // The key field name comes from the first record's type and is reused for every
                // row; with zero records it stays empty and the loop never runs.
                if (this.orderInfos.Count() > 0)
                {
                    keyName = this.orderInfos.FirstOrDefault().DynamicObjectType.PrimaryKey.Name;
                }
                // BeginIniti and EndIniti bracket all row creation and field assignment; keep them
                // paired.
                this.View.Model.BeginIniti();
                for (int i = 0; i < this.orderInfos.Count(); i++)
                {
                    // Indexing mobEntries by i relies on each call appending one row to the
                    // collection emptied above, so row i matches record i.
                    this.View.Model.CreateNewEntryRow("FMobileListViewEntity");
                    // 设置商品内码
                    mobEntries[i][entryType.PrimaryKey.Name] = Convert.ToInt64(this.orderInfos[i][keyName]);
                    // 设置商品名称
                    mobEntries[i]["FCommodityName"]= Convert.ToString(this.orderInfos[i]["Name"]);
                    // 设置商品促销类型
                    mobEntries[i]["FPreferentialType"] =
                        (this._businessInfo.GetField("FPreferentialType") as ComboField).GetEnumItemName(this.orderInfos[i]["FPreferentialType"]);
                    // 设置商品价格
                    mobEntries[i]["FPrice"] ="￥"+ Convert.ToString(this.orderInfos[i]["FPrice"]);
                    // 设置商品的评论数
                    mobEntries[i]["FCommentNum"] = Convert.ToString(this.orderInfos[i]["FCommentNum"]);
                    // 商品图片名称路径
                    string pictureName = Convert.ToString(this.orderInfos[i]["FPictureName"]);
                    // A record without a picture name falls back to a fixed default image.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(pictureName))
                    {
                        pictureName = "guodong1.jpg";
                    }
                    // The URL points at the same TemplateFiles/pictures folder that
                    // CommodityBasePlugin saves images to.
                    string picture = @"../TemplateFiles/pictures/" + pictureName;
                    // Format rows are one-based, so record i = 0 is styled on row 1, while
                    // mobEntries is indexed from zero.
                    formats.Add(new MobileFormatCondition() {Key="FImg",ImageKey=picture,Row=i+1});
                    // 设置商品所在行的背景色
                    string preferType= Convert.ToString(this.orderInfos[i]["FPreferentialType"]);
                     // The raw stored promotion value, not its display name, picks the background:
                     // "1" and "2" each get their own color, and any other value, empty included,
                     // gets a third.
                     if (StringUtils.EqualsIgnoreCase(preferType, "1"))
                    {
                        formats.Add(new MobileFormatCondition()
                        {
                            Key = "FPreferentialType",
                            BackColor = "255,0,255,255",
                            Row=i+1
                        });
                    }
                     else if (StringUtils.EqualsIgnoreCase(preferType, "2"))
                     {
                         formats.Add(new MobileFormatCondition()
                         {
                             Key = "FPreferentialType",
                             BackColor ="255,0,255,0",
                             Row = i + 1
                         });
                     }
                     else
                     {
                         formats.Add(new MobileFormatCondition()
                         {
                             Key = "FPreferentialType",
                             BackColor = "255,255,0,0",
                             Row = i + 1
                         });
                     }
                }
                this.Model.EndIniti();
                // Formats are applied once, after all rows exist, as one list holding the image
                // and background entries of every row.
                this.View.GetControl<MobileListViewControl>("FMobileListViewEntity").setFormat(formats);
            }
            IEntryState entryState= this.View.GetEntryState("FMobileListViewEntity");
            entryState.CurrentPageIndex=0;
            this.View.UpdateView("FMobileListViewEntity");
        }

        // 查看商品详细信息
        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            base.EntityRowDoubleClick(e);
            // Only double-clicks on the list entity are handled; e.Row is one-based, hence the
            // minus one when fetching the bound row.
            if (StringUtils.EqualsIgnoreCase(e.Key, "FMobileListViewEntity"))
            {
                // 获取当前行绑定的商品数据
                DynamicObject info = this.View.Model.GetEntityDataObject(this.View.BillBusinessInfo.GetEntity("FMobileListViewEntity"), e.Row - 1);
                if (info != null)
                {
                    // 通过参数传递当前的商品信息，并弹出商品详细信息页面
                    MobileShowParameter param = new MobileShowParameter();
                    // The detail form receives the row's primary key as a string, which the loop
                    // above copied from the commodity record's key.
                    param.PKey = info[info.DynamicObjectType.PrimaryKey.Name].ToString();
                    param.FormId = "MOB_CommodityDetail";
                    // 将当前页面标识符传递给子页面
                    param.ParentPageId = this.View.PageId;
                    this.View.ShowForm(param);
                }
            }
        }

        // 点击界面按钮后触发
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            base.AfterButtonClick(e);
            int rowIndex;
            // Only the FImg1 button with a numeric MenuKey adds to the cart; a missing or
            // non-numeric key does nothing.
            if (StringUtils.EqualsIgnoreCase(e.Key, "FImg1") && e.MenuKey != null && int.TryParse(e.MenuKey, out rowIndex))
            {
                // The parsed value is used as a zero-based entry index as is, without the
                // one-based adjustment the double-click handler makes.
                DynamicObject orderInfo = this.View.Model.GetEntityDataObject(this.View.BillBusinessInfo.GetEntity("FMobileListViewEntity"), rowIndex);
                if (orderInfo != null)
                {
                    // 将商品信息加入购物车中
                    try
                    {
                        BusinessInfo cartBusinessInfo = this.ShoppingCartMetadata.BusinessInfo;
                        // Each click saves a new cart record referencing the row's commodity id
                        // with count 1, so adding the same item twice creates two records.
                        DynamicObject newCartObj = new DynamicObject(cartBusinessInfo.GetDynamicObjectType());
                        newCartObj["FMaterialId_Id"] = orderInfo[orderInfo.DynamicObjectType.PrimaryKey.Name];
                        newCartObj["FCount"] = 1;
                        BusinessDataServiceHelper.Save(this.Context, cartBusinessInfo, newCartObj, null, "");
                        this.View.ShowMessage("加入购物车成功！");
                    }
                    catch (Exception exp)
                    {
                        // A failure while loading metadata or saving is caught here and shown with
                        // the full exception text in place of the success message.
                        this.View.ShowMessage(string.Format("加入购物车失败！错误信息：{0}", exp.ToString()));
                        return;
                    }
                }
            }
        }
    }
}
