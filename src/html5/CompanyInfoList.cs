/*
 * List plug-in that calls the first contact of a company row when that row's call image is tapped.
 * The menu key carries the row's index on the current page, which gives its primary key. The
 * company is loaded with only the contact mobile field selected, filtered by FORGID equal to that
 * key, and the first contact's number is sent as a SendCall action. A blank number shows a notice
 * instead, and a menu key that is not a number does nothing.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Mobile.FormPlugIns.html5
{
    /// <summary>
    /// 企业信息-列表 网页插件
    /// </summary> 
    public class CompanyInfoList : AbstractMobileListPlugin
    {
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            base.AfterButtonClick(e);
            if (StringUtils.EqualsIgnoreCase(e.Key, "FImgCallList"))
            {
                int index = 0;
                // MenuKey holds the row's position on the current page, for example "2" selects
                // the third row.
                if (int.TryParse(e.MenuKey, out index))
                {
                    long fid = Convert.ToInt64(this.ListView.CurrentPageRowsInfo[index].PrimaryKeyValue);
                    List<SelectorItemInfo> selectors = new List<SelectorItemInfo>();
                    // Only this field is selected, so the loaded object carries just the contact
                    // mobile number from the company data.
                    selectors.Add(new SelectorItemInfo("FContactMobile"));
                    OQLFilter filter = new OQLFilter();
                    // The row key is matched against FORGID, so key 1001 gives "FORGID=1001".
                    string orgIdStr = string.Format("FORGID={0}", fid);
                    filter.Add(new OQLFilterHeadEntityItem
                    {
                        FilterString = orgIdStr
                    });
                    DynamicObject[] companies = BusinessDataServiceHelper.Load(base.Context, "SRM_CompanyInfo", selectors, filter);
                    if (companies != null && companies.Length > 0)
                    {
                        // When several records match, only the first is used.
                        DynamicObject company = companies[0];
                        DynamicObjectCollection contacts = company["CompanyContact"] as DynamicObjectCollection;
                        // With no contact rows the number is taken as blank.
                        DynamicObject contact = contacts.Count > 0 ? contacts[0] : null;
                        string phoneNo = Convert.ToString(contact?["ContactMobile"]);
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(phoneNo))
                        {
                            JSONArray pArr = new JSONArray();
                            pArr.Add(phoneNo);
                            this.View.AddAction("SendCall", pArr);
                            // Returning here skips the empty-number notice below.
                            return;
                        }
                        // Reached only when a record was found but it has no contact or its first
                        // contact has no mobile number; no record means no message at all.
                        this.View.ShowMessage("联系人的移动电话为空！", Core.DynamicForm.MessageBoxType.Notice);
                    }
                }
            }
        }
    }
}
