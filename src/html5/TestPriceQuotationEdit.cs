/*
 * Sets up a mobile quotation edit form with two hard-coded goods rows and handles its buttons.
 * AfterBindData hides the expandable input panel, loads inquiry-bill fields through
 * GetBusinessDataObject, sets two default text values and creates one list row per array index.
 * AfterButtonClick toggles the panel and its arrow image, keeping isExtend in step with the
 * panel's visibility. It also raises or lowers a row's count within 0 to 100, taking the row index
 * from the button's menu key. GetDataObject loads a quoted-price bill by the form's primary-key
 * parameter.
 */
using System;
using System.Collections.Generic;

using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using System.ComponentModel;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.FormPlugIns.html5;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Mobile.FormPlugIns.html5
{
	/// <summary>
	/// 报价单插件
	/// </summary>
	[Description("报价单插件")]
    
    	public class TestPriceQuotationEdit : AbstractMobilePlugin
        {
            #region override
            /// <summary>
            /// gNames, weight, price and count are parallel arrays: index i of each fills list row
            /// i. Each must hold at least two entries for the loop in AfterBindData.
            /// </summary>
            string[] gNames = new string[] {
                "新疆和田大枣",
                "日本富士鲸鱼"
            };
            string[] weight = new string[] {
                "20KG",
                "20KG"
            };
            string[] price = new string[] {
                "20",
                "20"
            };
            string[] count = new string[] {
                "0",
                "0"
            };
            /// <summary>
            /// 页面初始化完毕时触发
            /// </summary>
            /// <param name="e"></param>
            public override void AfterBindData(EventArgs e)
            {
                var inputList = View.GetControl("FFlowLayout_inputList");
                inputList.Visible = false;
                // Fetches only FQty and FProductName of the inquiry bill named by the Fid open
                // parameter.
                Kingdee.BOS.Orm.DataEntity.DynamicObject[] objs = this.GetBusinessDataObject(new string[] { "FQty", "FProductName" });
                if (!objs.Equals("") && objs.Length > 1)
                {
                    var firstBill = objs[0];
                    var secondBill = objs[1];
                }
                this.View.Model.SetValue("FText_time", "10");
                this.View.Model.SetValue("FText_noteEdit", "一定要现金");

                var mobileViewEntitys = this.Model.DataObject["MobileListViewEntity"] as DynamicObjectCollection;
                DynamicObjectType mobileViewEntitysType = this.Model.BusinessInfo.GetEntity("FMobileListViewEntity").DynamicObjectType;

                // Row creation and field writes sit between BeginIniti and EndIniti, and the
                // entity is refreshed once afterwards with UpdateView.
                this.View.Model.BeginIniti();
                for (int i = 0; i < 2; i++)
                {
                    // Indexing mobileViewEntitys[i] right after CreateNewEntryRow assumes the
                    // collection starts empty and each call adds row i to it.
                    this.View.Model.CreateNewEntryRow("FMobileListViewEntity");
                    // Each row's key equals its index, 0 and 1. The count handlers use the parsed
                    // menu key as an index into this same collection.
                    mobileViewEntitys[i][mobileViewEntitysType.PrimaryKey.Name] = i;
                    mobileViewEntitys[i]["Good"] = gNames[i];
                    mobileViewEntitys[i]["Weight"] = weight[i];
                    mobileViewEntitys[i]["FText_price"] = price[i];
                    mobileViewEntitys[i]["count"] = count[i];
                }
                this.View.Model.EndIniti();
                this.View.UpdateView("FMobileListViewEntity");
            }
            /// <summary>
            /// Tracks whether FFlowLayout_inputList is shown. It starts false to match
            /// AfterBindData hiding the panel, and each FEXTENDBTN click flips the flag, the
            /// visibility and the arrow image together.
            /// </summary>
            bool isExtend = false;
            /// <summary>
            /// 切换展开扩展栏
            /// </summary>
            /// <param name="e">事件</param>
            public override void AfterButtonClick(AfterButtonClickEventArgs e)
            {
                // Upper-casing the key lets the case labels match however the incoming key is
                // cased.
                var key = e.Key.ToUpperInvariant();
                switch (key)
                {
                    case "FEXTENDBTN":
                        if (isExtend == true)
                        {
                            var inputList = View.GetControl("FFlowLayout_inputList");
                            inputList.Visible = false;
                            View.GetControl("FExtendBtn").SetValue("btn_down.png");
                            isExtend = false;
                        }
                        else
                        {
                            var inputList = View.GetControl("FFlowLayout_inputList");
                            inputList.Visible = true;
                            View.GetControl("FExtendBtn").SetValue("btn_up.png");
                            isExtend = true;
                        }
                        // Both the button image and the panel are refreshed so the client shows
                        // the new state.
                        View.UpdateView("FExtendBtn");
                        View.UpdateView("FFlowLayout_inputList");
                        break;
                    case "FBUTTON_COUNTADD":
                        int addRowIndex;
                        // A menu key that is not an integer skips both the change and the refresh.
                        if (Int32.TryParse(e.MenuKey, out addRowIndex))
                        {
                            var mobileViewEntitys = this.Model.DataObject["MobileListViewEntity"] as DynamicObjectCollection;
                            // For example, a stored count of "0" converts to 0 and becomes 1,
                            // which is written back as a decimal. At 100 the result 101 fails the
                            // range test, so the stored count stays at 100.
                            decimal newCount = Convert.ToDecimal(mobileViewEntitys[addRowIndex]["count"]) + 1;
                            if (newCount >= 0 && newCount <= 100)
                            {
                                mobileViewEntitys[addRowIndex]["count"] = newCount;
                            }


                            this.View.UpdateView("FMobileListViewEntity");
                            break;
                        }
                        break;
                    case "FBUTTON_COUNTREDUCE":
                        int reduceRowIndex;
                        if (Int32.TryParse(e.MenuKey, out reduceRowIndex))
                        {
                            var mobileViewEntitys = this.Model.DataObject["MobileListViewEntity"] as DynamicObjectCollection;
                            // Lowering from 0 gives -1, which fails the range test, so the count
                            // never drops below 0. The list is refreshed whether or not the value
                            // changed.
                            decimal newCount = Convert.ToDecimal(mobileViewEntitys[reduceRowIndex]["count"]) - 1;
                            if (newCount >= 0 && newCount <= 100)
                            {
                                mobileViewEntitys[reduceRowIndex]["count"] = newCount;
                            }

                            this.View.UpdateView("FMobileListViewEntity");
                        }
                        break;

                }
            }
            #endregion
            /// <summary>
            /// 获取当前数据
            /// </summary>
            /// <returns></returns>
            private DynamicObject GetDataObject()
            {
                //获取单据Id参数
                object pkValue = (View.OpenParameter as MobileOpenParameter).PkValue;
                //这里为了完整写，实际操作会简单很多
                FormMetadata meta = (MetaDataServiceHelper.Load(this.Context, "SRM_QuotedPriceBill") as FormMetadata);
                // Loads the object whose primary key is pkValue. Returning objs[0] assumes the
                // load found exactly that bill.
                DynamicObject[] objs = BusinessDataServiceHelper.Load(base.Context, new object[]
                {
                        pkValue
                }, meta.BusinessInfo.GetDynamicObjectType());
                return objs[0];
            }


            /// <summary>
            /// 获取当前数据
            /// </summary>
            /// <returns></returns>
            private DynamicObject[] GetBusinessDataObject(string[] selectors)
            {
                object customValue = this.View.OpenParameter.GetCustomParameter("Fid");  //关联单据携带自定义参数的方式取单据内码
                List<SelectorItemInfo> selectorItems = new List<SelectorItemInfo>();
                for (int i = 0; i < selectors.Length; i++)
                {
                    selectorItems.Add(new SelectorItemInfo(selectors[i]));
                }
                OQLFilter filter = new OQLFilter();  //谓词过滤器
                long fid;
                // A missing or non-numeric Fid leaves fid at 0, so the filter becomes FID=0. A Fid
                // of "1005" gives FID=1005.
                long.TryParse(Convert.ToString(customValue), out fid);
                string filterStr = string.Format("FID={0}", fid);
                filter.Add(new OQLFilterHeadEntityItem() { FilterString = filterStr });
                // Because each selector became a SelectorItemInfo, only those fields are loaded
                // for the SRM_InquiryBill rows that match the filter.
                DynamicObject[] objs = BusinessDataServiceHelper.Load(this.Context, "SRM_InquiryBill", selectorItems, filter); //对应的映射字段
                return objs;
            }
        }
}
