/*
 * The commodity detail page plug-in. It loads the commodity lazily by the primary key in the open
 * parameter, using MOB_CommodityBase metadata. Before binding it copies the name into FName and
 * FDescription and a formatted price with currency symbol into FPrice. After binding it feeds the
 * picture carousel. Button clicks change the quantity in FCount, save a cart record in
 * MOB_ShoppingCartData, or mark the item as favourite. The cart metadata is also loaded lazily,
 * and both lazy values are cached once loaded.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.Mobile.FormPlugIns.Shopping
{
    public class CommodityDetailEdit : AbstractMobilePlugin
    {

        /// <summary>
        /// 购物车Item页面的元数据
        /// </summary>
        protected FormMetadata ShoppingCartMetadata
        {
            get
            {
                // The metadata is fetched on first access and reused for the plug-in's lifetime.
                if (_shoppingCartMetadata == null)
                {
                    _shoppingCartMetadata = MetaDataServiceHelper.GetFormMetaData(this.Context, "MOB_ShoppingCartData");//接口查询
                }
                return _shoppingCartMetadata;
            }
        }
        private FormMetadata _shoppingCartMetadata;

        /// <summary>
        /// 当前商品详情页的源单数据
        /// </summary>
        protected DynamicObject SourceDataObject
        {
            get
            {
                // With a blank key the field stays null, so the lookup is tried again on every
                // access.
                if (_sourceDataObject == null)
                {
                    // If OpenParameter is not a MobileOpenParameter, the as-cast yields null and
                    // reading PkValue throws.
                    object pkVal = (View.OpenParameter as MobileOpenParameter).PkValue;
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(pkVal))
                    {
                        var formMetadata = MetaDataServiceHelper.GetFormMetaData(this.Context, "MOB_CommodityBase");//接口查询
                        _sourceDataObject = BusinessDataServiceHelper.LoadSingle(this.Context, pkVal, formMetadata.BusinessInfo);
                    }
                }
                return _sourceDataObject;
            }
        }
        private DynamicObject _sourceDataObject;

        public override void BeforeBindData(EventArgs e)
        {
            base.BeforeBindData(e);
            if (SourceDataObject != null)
            {
                var dataObj = this.SourceDataObject;
                // Name must be non-null, since ToString is called on it directly.
                var fname = dataObj["Name"].ToString();
                View.Model.DataObject["FName"] = fname;
                View.Model.DataObject["FDescription"] = fname;
                var priceStr = dataObj["FPrice"].ToString();
                // A parsable price is rounded to two decimals, e.g. "12.5" becomes "12.50"; text
                // that does not parse is kept as it is.
                if (float.TryParse(priceStr, out var price)) priceStr = string.Format("{0:f2}", price);//小数保留2位
                // With a currency set, its Sysmbol value is prefixed, e.g. symbol plus "12.50";
                // without one only the number is shown.
                View.Model.DataObject["FPrice"] = (dataObj["FCurrency"] != null ? (dataObj["FCurrency"] as DynamicObject)["Sysmbol"].ToString() : "") + priceStr;
            }

        }
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            if (SourceDataObject != null)
            {
                var pictureStr = SourceDataObject["FPictureName"] as string;
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(pictureStr))
                {
                    var url = "../TemplateFiles/pictures/" + pictureStr;//由于移动端界面调用了index.html文件，所以目录为上级目录的路径
                    var items = new Kingdee.BOS.JSON.JSONArray();
                    // A one-element list; each entry becomes a JSON object whose image and key are
                    // both the URL.
                    var dataList = new[] { url };
                    foreach (var i in dataList)
                    {
                        var item = new Kingdee.BOS.JSON.JSONObject();
                        item["image"] = i;
                        item["key"] = i;
                        items.Add(item);
                    }
                    var control = View.GetControl("FPictureCarousel");
                    control.SetCustomPropertyValue("items", items); 
                }
            }
           
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);

            // The quantity is read once before the switch, and every case works from this value.
            var count = View.Model.GetValue("FCount");
            // The key is upper-cased so the cases match regardless of case; a null key would
            // throw.
            switch (e.Key.ToUpper())
            {
                case "FADD":
                    {
                        // Convert.ToInt32 turns a null quantity into 0, so the first add gives 1.
                        View.Model.SetValue("FCount", Convert.ToInt32(count) + 1);
                        View.UpdateView("FCount");
                        break;
                    }
                case "FSUB":
                    // The quantity never drops below zero; besides the model, the new value is
                    // also written to the control's value property.
                    if (Convert.ToInt32(count) > 0)
                    {
                        View.Model.SetValue("FCount", Convert.ToInt32(count) - 1);
                        this.View.GetControl("FCount").SetCustomPropertyValue("value", Convert.ToInt32(count) - 1);
                        View.UpdateView("FCount");
                    }
                    break;
                case "FADDSHOPPINGCART":
                    {
                        // Nothing happens, and no message appears, unless the quantity is positive
                        // and the commodity was loaded.
                        if (Convert.ToInt32(count) > 0 && SourceDataObject != null)
                        {
                            try
                            {
                                var businessInfo = this.ShoppingCartMetadata.BusinessInfo;
                                var dataObj = new DynamicObject(businessInfo.GetDynamicObjectType());
                                // A new cart record is built on each click, linking the commodity
                                // by Id and holding the quantity read above.
                                dataObj["FMaterialId_Id"] = SourceDataObject["Id"];
                                dataObj["FCount"] = count;
                                BusinessDataServiceHelper.Save(Context, businessInfo, dataObj);
                                View.ShowMessage("加入购物车成功！", Kingdee.BOS.Core.DynamicForm.MessageBoxType.Notice);
                            }
                            catch (Exception exception)
                            {
                                // Any failure, including an exception from the save, is shown with
                                // the full exception text.
                                View.ShowMessage(string.Format("加入购物车失败！错误信息：{0}", exception.ToString()), Kingdee.BOS.Core.DynamicForm.MessageBoxType.Notice);
                            }

                        }
                        break;
                    }
                case "FFAVIMG":
                    {
                        var fav = View.GetControl(e.Key);
                        // The favourite image is only set to IsFav.png; nothing here switches it
                        // back.
                        fav.SetCustomPropertyValue("value", "IsFav.png");
                        View.UpdateView(e.Key);
                        break;
                    }
 
                default:
                    break;
            }
        }
    }
}
