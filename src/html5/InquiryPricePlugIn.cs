using Kingdee.BOS.Business.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.App;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.html5
{
    [Description("询价单插件")]
    public class InquiryPricePlugIn : AbstractMobilePlugin
    {
        bool isExtend;
        DynamicObject dy;

        /// <summary>
        /// Loads the inquiry (SRM_InquiryBill) of the opened key into dy and fills the header texts
        /// and product rows from it; visibility, button state and deadline label are set always.
        /// </summary>
        public override void AfterCreateModelData(EventArgs e)
        {
            Control extendPanel = View.GetControl("FEXTENDPANEL");
            // The extended panel starts hidden, which matches isExtend starting false; the toggle
            // in AfterButtonClick relies on the two staying in step.
            extendPanel.Visible = false;

            Control submitBtn = View.GetControl("FSubmitPrice");
            submitBtn.SetCustomPropertyValue("disabled", false);
            // This cast throws if the form was not opened with a MobileOpenParameter.
            long rowId = Convert.ToInt64((this.View.OpenParameter as MobileOpenParameter).PkValue);
            this.dy = BusinessDataServiceHelper.LoadSingle(this.Context, rowId, MetaDataServiceHelper.GetFormMetaData(this.Context, "SRM_InquiryBill").BusinessInfo);
            if (this.dy != null)
            {
                bool isNeedTx = Convert.ToBoolean(dy["IsNeedTaxPrice"]);
                var needTax = isNeedTx ? "需要报含税价" : "不需要报含税价";
                View.Model.SetValue("FQuoteRequest", needTax);
                string InvoiceReqs = Convert.ToString(dy["InvoiceReqs"]);
                string invoice = null;
                // Any invoice code other than the three listed shows as an empty string.
                switch (InvoiceReqs)
                {
                    case "None":
                        invoice = "无需发票";
                        break;
                    case "Common":
                        invoice = "普通发票";
                        break;
                    case "Additional":
                        invoice = "增值税发票"; 
                        break;
                    default:
                        invoice = string.Empty;
                        break;
                }
                View.Model.SetValue("FInvoiceRequest", invoice);
                string TradeConditions = Convert.ToString(dy["TradeConditions"]);
                string mode = null;
                // Any trade condition other than cash or credit shows as an empty string.
                switch (TradeConditions)
                {
                    case "OnCash":
                        mode = "现销";
                        break;
                    case "OnCredit":
                        mode = "赊销"; 
                        break;
                    default:
                        mode = string.Empty;
                        break;
                }
                View.Model.SetValue("FMode", mode);
                DynamicObjectCollection pdtss =dy["SRM_INQUIRYPDT"] as DynamicObjectCollection;
                if (pdtss!=null && pdtss.Count() > 0)
                {
                    var dycs = this.Model.DataObject["MobileListViewEntity"] 
                        as DynamicObjectCollection;
                    // Clearing first means dycs[i] lines up with pdtss[i], because each
                    // CreateNewEntryRow appends one row to this same collection.
                    dycs.Clear();
                    View.Model.BeginIniti();
                    for (int i = 0; i < pdtss.Count(); i++)
                    {
                        View.Model.CreateNewEntryRow("FMobileListViewEntity");
                        dycs[i]["id"] =pdtss[i]["id"];
                        dycs[i]["Good"] = pdtss[i]["ProductName"];
                        dycs[i]["GNotes"] = string.Format("备注:{0}", pdtss[i]["ProdDec"]);
                        // {0:F} formats the quantity with the default two decimals, for example
                        // 12.5 becomes "12.50", followed by the unit.
                        dycs[i]["Weight"] = string.Format("{0:F} {1}", pdtss[i]["Qty"],pdtss[i]["UNIT"]);
                    }
                    View.Model.EndIniti();
                    View.UpdateView("FMobileListViewEntity");
                }
            }
            View.Model.SetValue("FDeadLine", "报价截止日");
        }

        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, "FExtendBtn"))
            {
                // Flips the panel visibility and the arrow image, then records the new state in
                // isExtend.
                if (isExtend)
                {
                    Control extendPanel = View.GetControl("FEXTENDPANEL");
                    extendPanel.Visible = false;

                    View.GetControl("FExtendBtn").SetValue("btn_down.png");

                    isExtend = false;
                }
                else
                {
                    Control extendPanel2 = View.GetControl("FEXTENDPANEL");
                    extendPanel2.Visible = true;
                    View.GetControl("FExtendBtn").SetValue("btn_up.png");

                    isExtend = true;
                }
                View.UpdateView("FExtendBtn");
                View.UpdateView("FEXTENDPANEL");
            }
            if (StringUtils.EqualsIgnoreCase(e.Key, "FImgCall"))
            {
                string tel = dy == null ? null : Convert.ToString(dy["ContactTel"]);
                // The call action is only sent when a contact number exists, so a missing dy or an
                // empty phone number does nothing.
                if (!ObjectUtils.IsNullOrEmpty(tel))
                {
                    JSON.JSONArray ja = new JSON.JSONArray();
                    ja.Add(tel);
                    View.AddAction("SendCall", ja);
                }
            }
            if (StringUtils.EqualsIgnoreCase(e.Key, "FSubmitPrice"))
            {
                object pkValue = (this.View.OpenParameter as MobileOpenParameter).PkValue;

                MobileShowParameter pageParm = new MobileShowParameter();
                pageParm.FormId = "SRM_MOB_Quotation";
                pageParm.ParentPageId = View.PageId;
                pageParm.Status = Kingdee.BOS.Core.Metadata.OperationStatus.VIEW;
                // The quotation form gets the inquiry key as the custom parameter "Fid" and opens
                // in view status.
                pageParm.CustomParams.Add("Fid", pkValue.ToString());
                View.ShowForm(pageParm);
            }
        }
    }
}
