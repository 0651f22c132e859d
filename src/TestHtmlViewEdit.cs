/*
 * Demonstrates an HTML control on a mobile form. After binding, it sends the client a bindEvent
 * action so that tapping F_MOB_HtmlView_BT opens a drawer layer showing the F_MOB_HtmlView
 * control. It then fills that control with a template, class styles and data, and hides it on the
 * page. Requests from the layer with key F_MOB_HtmlView_BT1 relabel a field, close the view, or
 * open the mob_dbhtmltest form in an external browser. The FButton button opens that same form
 * directly.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Util;

using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using System.ComponentModel;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.DataEnties;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("html测试插件")]
    public class TestHtmlViewEdit : AbstractMobilePlugin
    {
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);

            //打开弹窗
            MobileShowLayerParameter para = new MobileShowLayerParameter();
            // An Html layer takes the key of an HtmlView control as its content instead of markup.
            para.LayerType = LayerTpye.Html;
            para.LayerContent = "F_MOB_HtmlView";
            para.LayerStyle = "background:#f9f9f9;";
            para.Caption = "html控件演示";
            // The drawer is 320 wide and 200 high, shifted 300 vertically and not at all
            // horizontally.
            para.OpenStyle.ShowType = ShowType.BarDrawer;
            para.Width = 320;
            para.Height = 200;
            para.HOffset = 0;
            para.VOffset = 300;
            para.OffsetStyle = "";
            // The client action binds a tap handler to F_MOB_HtmlView_BT and carries the whole
            // layer parameter inside the event, so every layer setting above must be made before
            // this point.
            JSONObject json = new JSONObject();
            json["actionName"] = "bindEvent";
            JSONObject clientEvent = new JSONObject();
            clientEvent["targetKey"] = "F_MOB_HtmlView_BT";
            clientEvent["eventType"] = "tap.openHtmlLayer";
            clientEvent["eventName"] = "openHtmlLayer";
            clientEvent["layerParam"] = para;
            json["clientEvent"] = clientEvent;
            // The action is queued on the view; the layer opens only when the user taps, not now.
            this.View.AddAction("doClientAction", json);

            HtmlCode code = new HtmlCode();
            // Placeholders in double braces are filled from code.Data. When action is 'update',
            // the if block shows a back button and an update button; otherwise it shows a single
            // button whose callback receives action and rows.
            code.Html = @"<div class=""mui-inner-wrap"">
                        <!-- 主页面标题 --> 
                        <div class=""mui-content mui-scroll-wrapper"" style=""background:#fff""> 
                            <div>
                                <div>
                                    <img class=""mui-img"" src=""../images/mobile/{{imgurl}}"" style=""border: 0px; width:100%""  />
                                </div>
                            </div>
                            <p class=""mui-content-padded"" style=""text-align: center;font-size:14px; color:#3F3F3F; background:#fff; margin-top:25px;"">{{title}}</p>  
                            <div class=""mui-card"" style=""position: absolute; bottom: 0px; width: 100%; border-top:1px solid #ddd; padding:5px;""> 
                                 {{if action == 'update'}}
                                <button type=""button"" onclick=""MOB_XWFBatchApprovalTpl.callback('back','{{rows}}')"" class=""mui-btn"" style=""width: 49%; border: 0px;font-size:14px; color:#55A0F5; border-right: 1px solid #ddd; float:left"">返回列表</button>
                                <button type=""button"" onclick=""MOB_XWFBatchApprovalTpl.callback('update','{{rows}}')"" class=""mui-btn"" style=""width: 49%; border: 0px;font-size:14px; color:#55A0F5; float:right"">{{desc}}</button>
                                {{else}}
                                <button type=""button"" onclick=""MOB_XWFBatchApprovalTpl.callback('{{action}}','{{rows}}')"" class=""mui-btn"" style=""width: 100%; border: 0px;font-size:14px; color:#55A0F5"">{{desc}}</button>
                                {{/if}}
                            </div>
                        </div>
                        <div class=""mui-input-row"">
                            <label>标题</label>
                        <input id=""F_MOB_HtmlView_TXT1"" type=""text"" class=""ui-input-text"" placeholder=""{{title}}"">
                        </div>
                        <div class=""mui-input-row"">
                            <label>描述</label>
                            <input id=""F_MOB_HtmlView_TXT2"" type=""text"" class=""ui-input-text"" placeholder=""{{content}}"">
                        </div>
                        <div class=""mui-button-row"">
                            <button id=""F_MOB_HtmlView_BT1"" type=""button"" class=""mui-btn mui-btn-primary"">确认</button>
                            <button id=""F_MOB_HtmlView_BT2"" type=""button"" class=""mui-btn mui-btn-danger"">取消</button>
                        </div>";
            // Each key names a CSS class and each value holds its style text.
            Dictionary<string, string> csscode = new Dictionary<string, string>();
            csscode.Add("banner", "width:200px; height:50px;");
            csscode.Add("ui-input-text", "border: 1px solid #ccc; margin: 0px;");
            csscode.Add("mui-input-row", "width:90%; margin: 10px;");
            csscode.Add("ui-btn", "width:15%;");
            code.CssDict = csscode;
            // The data object supplies imgurl, title and desc; action, rows and content, which the
            // template also uses, are not set here.
            code.Data = @"{ imgurl: 'wf_approval.png', title: '示例平台', desc: '示例平台，为企业成长而生！'}"; 
            this.View.GetControl<HtmlView>("F_MOB_HtmlView").Html(code);
            // Hidden on the page after its content is set; the layer opened by the tap refers to
            // it by key.
            this.View.GetControl("F_MOB_HtmlView").Visible = false;
        }

        public override void AfterMobileClientRequest(MobileClientRequestEventArgs e)
        {
            base.AfterMobileClientRequest(e);
            // The key match ignores case, while the value carries the action chosen in the layer
            // and is compared exactly.
            if (StringUtils.EqualsIgnoreCase(e.Key, "F_MOB_HtmlView_BT1"))
            {                
                if (Convert.ToString(e.Value) == "update")
                {
                    // Sets a localised caption, which UpdateView then sends to the client.
                    this.View.GetControl("FLable").SetCustomPropertyValue("value", ResManager.LoadKDString("待处理任务批次", "002406000003075", SubSystemType.MOBILE)); //待处理任务批次
                    this.View.UpdateView("FLable");
                }
                else if(Convert.ToString(e.Value) == "back")
                {
                    this.View.Close();
                    return;
                }
                // Runs for every value but "back", including after "update", so the external page
                // opens unless the view is closed.
                MobileShowParameter showParameter = new MobileShowParameter();              
                // Same form, parent page and parameter as in ButtonClick, with qfxurl passed as a
                // fixed value.
                showParameter.FormId = "mob_dbhtmltest";                                
                //标记父界面
                showParameter.ParentPageId = View.PageId;
                //使用外部浏览器
                showParameter.OpenStyle.ShowType = ShowType.MobileOutWeb;
                //传递参数
                showParameter.CustomParams.Add("qfxurl", "xxx");
                this.View.ShowForm(showParameter);
            }
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            // The regular FButton path opens the external form without going through the HTML
            // layer.
            if (StringUtils.EqualsIgnoreCase(e.Key, "FButton"))
            {                
                MobileShowParameter showParameter = new MobileShowParameter();                
                showParameter.FormId = "mob_dbhtmltest";                               
                //标记父界面
                showParameter.ParentPageId = View.PageId;
                //使用外部浏览器
                showParameter.OpenStyle.ShowType = ShowType.MobileOutWeb;
                //传递参数
                showParameter.CustomParams.Add("qfxurl", "xxx");
                this.View.ShowForm(showParameter);
            }
        }
    }
}
