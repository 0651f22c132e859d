/*
 * Shows one supplier inquiry on a mobile page and lets the user act on it. AfterCreateModelData
 * loads the inquiry named by the page's primary key, converts its tax, invoice and trade codes
 * into display text, and fills the product list rows. Button presses then toggle the extra panel,
 * place a call to the inquiry's contact number, or open the quotation form for the same key. The
 * loaded inquiry and the panel's open state are kept in fields shared by both handlers.
 */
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
        /// <summary>
        /// Tracks whether FEXTENDPANEL is shown; it starts false to match the panel being hidden on
        /// load, and each FExtendBtn press flips it.
        /// </summary>
        bool isExtend;
        /// <summary>
        /// Remains null when no inquiry is found for the key; the call button checks for this.
        /// </summary>
        DynamicObject inquiry;

        /// <summary>
        /// Loads the inquiry (SRM_InquiryBill) of the opened key into inquiry and fills the header texts
        /// and product rows from it; visibility, button state and deadline label are set always.
        /// </summary>
        public override void AfterCreateModelData(EventArgs e)
        {
            Control extendPanel = View.GetControl("FEXTENDPANEL");
            extendPanel.Visible = false;

            Control submitBtn = View.GetControl("FSubmitPrice");
            submitBtn.SetCustomPropertyValue("disabled", false);
            // The primary key passed to this page must convert to a long.
            long rowId = Convert.ToInt64((this.View.OpenParameter as MobileOpenParameter).PkValue);
            this.inquiry = BusinessDataServiceHelper.LoadSingle(this.Context, rowId, MetaDataServiceHelper.GetFormMetaData(this.Context, "SRM_InquiryBill").BusinessInfo);
            if (this.inquiry != null)
            {
                bool isNeedTx = Convert.ToBoolean(inquiry["IsNeedTaxPrice"]);
                var needTax = isNeedTx ? "需要报含税价" : "不需要报含税价";
                View.Model.SetValue("FQuoteRequest", needTax);
                string InvoiceReqs = Convert.ToString(inquiry["InvoiceReqs"]);
                string invoice = null;
                // Codes other than the listed ones show an empty string, as do unknown trade
                // conditions below.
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
                string TradeConditions = Convert.ToString(inquiry["TradeConditions"]);
                string mode = null;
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
                DynamicObjectCollection products =inquiry["SRM_INQUIRYPDT"] as DynamicObjectCollection;
                // With no products the list rows are left untouched.
                if (products!=null && products.Count() > 0)
                {
                    var rows = this.Model.DataObject["MobileListViewEntity"] 
                        as DynamicObjectCollection;
                    // Clearing first means rows[i] lines up with products[i], because each
                    // CreateNewEntryRow appends one row to this same collection.
                    rows.Clear();
                    // The row writes are batched between BeginIniti and EndIniti, and the list is
                    // refreshed once afterwards.
                    View.Model.BeginIniti();
                    for (int i = 0; i < products.Count(); i++)
                    {
                        View.Model.CreateNewEntryRow("FMobileListViewEntity");
                        rows[i]["id"] =products[i]["id"];
                        rows[i]["Good"] = products[i]["ProductName"];
                        rows[i]["GNotes"] = string.Format("备注:{0}", products[i]["ProdDec"]);
                        // The quantity uses fixed-point format with the culture's default
                        // decimals, typically two, followed by the unit: 3 gives "3.00" plus the
                        // unit.
                        rows[i]["Weight"] = string.Format("{0:F} {1}", products[i]["Qty"],products[i]["UNIT"]);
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
                // Each press swaps the panel's visibility and the arrow image together, and both
                // controls are then refreshed.
                if (isExtend)
                {
                    Control extendPanel = View.GetControl("FEXTENDPANEL");
                    extendPanel.Visible = false;

                    View.GetControl("FExtendBtn").SetValue("btn_down.png");

                    isExtend = false;
                }
                else
                {
                    Control extendPanel = View.GetControl("FEXTENDPANEL");
                    extendPanel.Visible = true;
                    View.GetControl("FExtendBtn").SetValue("btn_up.png");

                    isExtend = true;
                }
                View.UpdateView("FExtendBtn");
                View.UpdateView("FEXTENDPANEL");
            }
            if (StringUtils.EqualsIgnoreCase(e.Key, "FImgCall"))
            {
                string tel = inquiry == null ? null : Convert.ToString(inquiry["ContactTel"]);
                // The call action is only sent when a contact number exists, so a missing inquiry or an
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
                // The same key that loaded the inquiry is passed as the string parameter Fid; the
                // form opens in view status with this page as its parent, even when no inquiry was
                // loaded.
                object pkValue = (this.View.OpenParameter as MobileOpenParameter).PkValue;

                MobileShowParameter pageParm = new MobileShowParameter();
                pageParm.FormId = "SRM_MOB_Quotation";
                pageParm.ParentPageId = View.PageId;
                pageParm.Status = Kingdee.BOS.Core.Metadata.OperationStatus.VIEW;
                pageParm.CustomParams.Add("Fid", pkValue.ToString());
                View.ShowForm(pageParm);
            }
        }
    }
}
