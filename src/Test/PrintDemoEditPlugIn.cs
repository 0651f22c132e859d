/*
 * Sends demo print jobs from a mobile form when its buttons are clicked. Each click creates a
 * print helper for a template id and an empty print entity. Most keys add one element (a text
 * line, a 1D barcode, a 2D barcode or an image) and pass the entity to the view's mobile print.
 * One key builds a receipt-style entity from a second template, with header, footer and column
 * rows. The print key instead composes a tagged text string and hands it to the client as an
 * action.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.Printer.Common;
using Kingdee.BOS.Mobile.Printer.Entities;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Util;
using System.Text;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [System.ComponentModel.Description("移动打印-Demo")]
    public class PrintDemoEditPlugIn : AbstractMobilePlugin
    {
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            base.AfterButtonClick(e);

            // The helper and entity are created before the key is known, so they exist on every
            // click, including keys that use their own helper or none.
            PrintHelper demoHelper = PrintHelper.CreateHelper(this.Context, "MOB_PrintDemo");
            PrintEntity demoEntity = demoHelper.CreateEntity();

            // Keys are upper-cased before matching, so the comparison ignores case, and a key not
            // listed here ends the handler with nothing printed.
            switch (e.Key.ToUpper())
            {
                case "FBUTTON":
                    demoEntity.ElementCollection.Add(demoHelper.GetFormatString("HelloWorld!"));
                    this.View.MobilePrint(demoEntity);
                    break;
                case "FBUTTON1":
                    demoEntity.ElementCollection.Add(demoHelper.GetFormat1DBarcode("123456789012"));
                    this.View.MobilePrint(demoEntity);
                    break;
                case "FBUTTON2":
                    demoEntity.ElementCollection.Add(demoHelper.GetFormat2DBarcode("HelloWorld!"));
                    this.View.MobilePrint(demoEntity);
                    break;
                case "FBUTTON3":
                    // The image is resolved to a physical path from a relative folder and file
                    // name before the helper formats it as a picture element.
                    demoEntity.ElementCollection.Add(demoHelper.GetFormatPicture(PathUtils.GetPhysicalPath("images/js", "ico_xtsz_2.gif")));
                    this.View.MobilePrint(demoEntity);
                    break;
                case "FBUTTON4":
                    // This key uses a separate template id and builds its own entity, leaving the
                    // entity created above unused.
                    PrintHelper demoEntityHelper = PrintHelper.CreateHelper(this.Context, "MOB_PrintShop");
                    PrintEntity storeEntity = demoEntityHelper.CreateEntity();
                    // The header is only filled when the template's new entity has no header, so a
                    // header that already exists is kept as it is.
                    if (ListUtils.IsEmpty(storeEntity.Header))
                    {
                        PrintStringEelement storeEntityHeader = demoEntityHelper.GetFormatString("示例商城");

                        //设置条目为反白且宽始体
                        storeEntityHeader.Format.AntiWhite = true;
                        storeEntityHeader.Format.DoubleWidth = true;
                        storeEntity.Header.Add(storeEntityHeader);
                        storeEntity.Header.Add(demoEntityHelper.GetFormatString("----------------------------"));

                        // The footer check sits inside the header branch, so a footer is only
                        // added when the header was empty too.
                        if (ListUtils.IsEmpty(storeEntity.Footer))
                        {
                            storeEntity.Footer.Add(demoEntityHelper.GetFormatString("----------------------------"));
                        }
                    }

                    // Each row is passed as three text cells that the helper formats as columns.
                    storeEntity.ElementCollection.Add(demoEntityHelper.GetFormatCollumns(new string[] { "拖把（促销）", "$100", "2.0" }));
                    storeEntity.ElementCollection.Add(demoEntityHelper.GetFormatCollumns(new string[] { "叼牌洗面奶（促销）", "$200", "5.0" }));
                    storeEntity.ElementCollection.Add(demoEntityHelper.GetFormatCollumns(new string[] { "购物袋", "$2", "1.0" }));

                    // These rows mix Latin and Chinese text and include a long first cell, which
                    // varies the width of the column content.
                    storeEntity.ElementCollection.Add(demoEntityHelper.GetFormatCollumns(new string[] { "HelloWorld", "$100", "2.0" }));
                    storeEntity.ElementCollection.Add(demoEntityHelper.GetFormatCollumns(new string[] { "Oh中文MyGod.", "$100", "2.0" }));
                    storeEntity.ElementCollection.Add(demoEntityHelper.GetFormatCollumns(new string[] { "你好吗？这是超长商品名称，谢谢光顾！", "$2", "1.0" }));
                    this.View.MobilePrint(storeEntity);
                    break;
                case "FBTPRINT":
                    // The content is plain text with inline tags such as C, F, R, B and QR, and
                    // every line ends with a BR tag; it is sent without any interpretation here.
                    StringBuilder contentBuilder = new StringBuilder();
                    contentBuilder.Append("<C><F>都市大厨房<BR></F></C>");
                    contentBuilder.Append("名称　　　　　 单价  数量 金额<BR>");
                    contentBuilder.Append("--------------------------------<BR>");
                    contentBuilder.Append("饭　　　　　　 1.0    1   1.0<BR>");
                    contentBuilder.Append("炒饭　　　　　 10.0   10  10.0<BR>");
                    contentBuilder.Append("蛋炒饭　　　　 10.0   10  100.0<BR>");
                    contentBuilder.Append("鸡蛋炒饭　　　 100.0  1   100.0<BR>");
                    contentBuilder.Append("番茄蛋炒饭　　 1000.0 1   100.0<BR>");
                    contentBuilder.Append("西红柿蛋炒饭　 1000.0 1   100.0<BR>");
                    contentBuilder.Append("西红柿鸡蛋炒饭 100.0  10  100.0<BR>");
                    contentBuilder.Append("备注：加辣<BR>");
                    contentBuilder.Append("--------------------------------<BR>");
                    contentBuilder.Append("<R>合计：xx.0元<BR></R>");
                    contentBuilder.Append("送货地点：深圳市南山区xx路xx号<BR>");
                    contentBuilder.Append("<B>联系电话：13888888888888<BR></B>");
                    contentBuilder.Append("订餐时间：2016-08-08 08:08:08<BR>");
                    contentBuilder.Append("<QR>http://www.demo.example</QR>");
                    JSONObject btContent = new JSONObject();
                    btContent.Put("content", contentBuilder.ToString());
                    // Nothing goes through the print entity here: the text is wrapped in a JSON
                    // object under "content" and sent to the client as the btPrint action.
                    this.View.AddAction("btPrint", btContent);
                    break;
            }
        }
    }
}
