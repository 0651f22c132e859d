/*
 * Bill plug-in for editing company information that places a phone call to the first contact when
 * the call image is tapped. GetDataObject reloads the record by the primary key in the open
 * parameters instead of reading the view's model. ButtonClick reads the mobile number of the first
 * contact row, and a blank number sends no call.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.ServiceHelper;
using System;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Mobile.FormPlugIns.html5
{
    /// <summary>
    /// 企业信息-编辑
    /// </summary>
    public class CompanyInfoEdit : AbstractMobileBillPlugin
    {
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            if (StringUtils.EqualsIgnoreCase(e.Key, "FImgCall"))
            {
                DynamicObject company = this.GetDataObject();
                DynamicObjectCollection contacts = company["CompanyContact"] as DynamicObjectCollection;
                // With no contact rows the number is taken as blank.
                DynamicObject contact = contacts.Count > 0 ? contacts[0] : null;
                string phoneNo = Convert.ToString(contact?["ContactMobile"]);
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(phoneNo))
                {
                    JSONArray pArr = new JSONArray();
                    pArr.Add(phoneNo);
                    // The number is passed as a one-element array, the argument of the SendCall
                    // action.
                    this.View.AddAction("SendCall", pArr);
                }
            }
        }
        private DynamicObject GetDataObject()
        {
            // The key comes from the parameters the mobile view was opened with.
            object pkValue = (this.View.OpenParameter as MobileOpenParameter).PkValue;
            FormMetadata meta = MetaDataServiceHelper.Load(base.Context, "SRM_CompanyInfo", true) as FormMetadata;
            DynamicObject[] dataObjects = BusinessDataServiceHelper.Load(base.Context, new object[] { pkValue }, meta.BusinessInfo.GetDynamicObjectType());
            // Exactly one key is passed, so the result is read at index 0.
            return dataObjects[0];
        }
    }
}
