/*
 * Holds two small mobile plugins. One sets the accordion panel's ChildrenCount to 6 after data
 * binding. The other, on FButton, reads account, user, app id and secret from the form and signs
 * them with a timestamp. It then shows two login links: one opens a workflow to-do list, and the
 * other opens a single bill by pkid.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Mobile.PlugIn;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("标签测试插件")]
    public class TestAccordionPanel : AbstractMobilePlugin
    {
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            View.GetControl("F_KKK_AccordionPanel").SetCustomPropertyValue("ChildrenCount", 6);
        }
    }

    [Description("附件测试")]
    public class TestLoginBySign : AbstractMobilePlugin
    {
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
        }

        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            base.AfterButtonClick(e);
            if (StringUtils.EqualsIgnoreCase(e.Key, "FButton"))
            {
                #region 获取签名
                string acctid = Model.GetValue("FAcctID").ToString();
                string username = Model.GetValue("FUserName").ToString();

                string appid = Model.GetValue("FAppID").ToString();
                string appsecret = Model.GetValue("FAppSecret").ToString();
                int lcid = 2052;
                // Milliseconds divided by 1000 with integer truncation; for example, 12345678
                // gives 12345. The same value goes into the signature and into both links.
                long timestamp = Kingdee.BOS.Util.DateTimeFormatUtils.CurrentTimeMillis() / 1000;
                string[] arr = new string[] { acctid, username, appid, appsecret, timestamp.ToString() };
                string signature = GetSignature(arr);
                #endregion
                string formid = "Mob_WfTodoList";
                string formtype = "mobilelist";
                // Query values are URL-encoded, so characters such as & or # in the user name keep
                // the link whole.
                string url = string.Format("http://203.0.113.17/k3cloud/mobile/k3cloudForPhone.html?acctid={0}&username={1}&appid={2}&sign={3}&timestamp={4}&lcid={5}&formid={6}&formtype={7}", Uri.EscapeDataString(acctid), Uri.EscapeDataString(username), Uri.EscapeDataString(appid), signature, timestamp, lcid, formid, formtype);
                View.GetControl("FUrl").SetValue(url);
                View.UpdateView("FUrl");

                // The second link reuses the signature and timestamp of the first, since neither
                // depends on formid, formtype or pkid.
                formid = "MOB_DistributionWFBill";
                formtype = "mobileform";
                string pkid = "5cab1a32b049d5";
                url = string.Format("http://203.0.113.17/k3cloud/mobile/k3cloudForPhone.html?acctid={0}&username={1}&appid={2}&sign={3}&timestamp={4}&lcid={5}&formid={6}&formtype={7}&pkid={8}", Uri.EscapeDataString(acctid), Uri.EscapeDataString(username), Uri.EscapeDataString(appid), signature, timestamp, lcid, formid, formtype, pkid);
                View.GetControl("F_kd_Url").SetValue(url);
                View.UpdateView("F_kd_Url");
            }
        }

        /// <summary>
        /// Sorts the five values with ordinal comparison, joins them with no separator, hashes the
        /// UTF-8 bytes with SHA-256, and returns 64 lowercase hex digits. Ordinal order puts upper
        /// case before lower, so b, A, c sorts to A, b, c and Abc is hashed. The sort happens in
        /// place on the caller's array.
        /// </summary>
        private string GetSignature(string[] arr)
        {
            //排序
            Array.Sort(arr, StringComparer.Ordinal);
            //拼接字符串
            string joined = string.Join("", arr);
            //获取签名
            using (System.Security.Cryptography.SHA256 hash = System.Security.Cryptography.SHA256.Create())
            {
                byte[] hashArray = hash.ComputeHash(Encoding.UTF8.GetBytes(joined));
                StringBuilder builder = new StringBuilder();
                foreach (byte x in hashArray)
                {
                    builder.AppendFormat("{0:x2}", x);
                }
                return builder.ToString();
            }
        }
    }
}
