/*
 * Mobile report plugin shared by several forms, branching on the form id. Clicking a row of
 * F_MOB_TABLEFIELD opens MOB_dbAgg with that row's fid. When the plugin runs in that form,
 * BeforeLoadReportData narrows F_MOB_TABLEFIELD2's SQL to that fid, and AfterBindData then edits
 * the field's JSON. A button also opens a list and copies its returned MaterialId into FText.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [Description("移动报表测试插件")]
    public class TestMobileReport : AbstractMobilePlugin
    {
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            string formId = this.View.OpenParameter.FormId;
            if (formId.ToUpper().Equals("MOB_DBAGG"))
            {
                //本地JSON表格测试
                string str = Model.GetValue("F_MOB_TABLEFIELD2").ToString() ;
                JObject obj = JObject.Parse(str);
                // The last child token of the first row gets "666" appended to its fagentname
                // value before the JSON is written back and the field is redrawn.
                var last = obj["rows"][0].Last ;
                last["fagentname"] = last["fagentname"]+"666" ;
                Model.SetValue("F_MOB_TABLEFIELD2", obj.ToString());
                View.UpdateView("F_MOB_TABLEFIELD2");
            }

            if (formId.ToLower().Equals("kd_dball"))
            {
                //在线表格测试
                string strInfo = Model.GetValue("F_MOB_TableField").ToString();
                JSONObject jsObj = JSONObject.Parse(strInfo);
                // Only the multiLine flag is added; the rest of the table JSON is written back
                // unchanged.
                jsObj.Put("multiLine", true);
                Model.SetValue("F_MOB_TableField", jsObj.ToString());
                View.UpdateView("F_MOB_TableField");
            }
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            MobileListShowParameter showParam;
            if (e.Key.ToUpper().Equals("FBUTTON"))
            {
                showParam = new MobileListShowParameter()
                {
                    FormId = "MOB_YDWL_LZK",
                    ParentPageId = this.View.PageId   //调用小表或列表时,传当前表单PageId
                };
                View.ShowForm(showParam, (result) =>
                {
                    // The callback acts only when the list returned a JSONObject; any other return
                    // leaves FText unchanged.
                    if (result != null && result.ReturnData is JSONObject)
                    {
                        JSONObject obj = result.ReturnData as JSONObject;
                        // 获取返回数据
                        Model.SetValue("FText", obj["MaterialId"]);
                    }
                });
            }
            base.ButtonClick(e);
        }

        public override void BeforeLoadReportData(BeforeLoadReportDataEventArgs e)
        {
            base.BeforeLoadReportData(e);
            if (e.Key.ToUpper().Equals("F_MOB_TABLEFIELD2"))
            {
                string fid = Convert.ToString(this.View.OpenParameter.GetCustomParameter("fid"));
                long fidValue;
                // The fid passed in by TableFieldRowClick is parsed as a number before it goes
                // into the SQL text. A missing or non-numeric fid appends 1 = 0, so the report
                // loads no rows.
                if (long.TryParse(fid, out fidValue))
                {
                    e.SQL += string.Format(" and fid = {0}", fidValue);
                }
                else
                {
                    e.SQL += " and 1 = 0";
                }
            }
        }

        public override void TableFieldRowClick(TableFieldRowClickEventArgs e)
        {
            base.TableFieldRowClick(e);
            //移动报表
            if (e.Key.ToUpper().Equals("F_MOB_TABLEFIELD"))
            {
                MobileShowParameter msl = new MobileShowParameter();
                msl.FormId = "MOB_dbAgg";
                string strInfo = Model.GetValue(e.Key).ToString();
                JObject obj = JObject.Parse(strInfo);
                // e.Row indexes the rows array, and fid is read from the first child token of that
                // row.
                string fid = obj["rows"][e.Row].First["fid"].ToString();
                msl.CustomParams.Add("fid", fid);
                View.ShowForm(msl, (res) =>
                {                    
                    // The whole view is refreshed when the opened report returns.
                    View.Refresh();
                });
            }
        }
    }
}
