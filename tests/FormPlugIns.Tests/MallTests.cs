/*
 * Drives the shopping plug-ins through a scripted runner over one JSON fixture, then checks the
 * lines they log and the rows they leave in the in-memory store. Each test builds a fresh runner,
 * opens a form with its plug-in type and feeds it events. It then inspects either runner.Host.Top,
 * the form now on top, or runner.Host.Store. Commodities 1 and 2 and three cart rows make the
 * totals and row counts below traceable by hand: two cart rows belong to the context user 100 and
 * one to user 101.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class MallTests
    {
        /// <summary>
        /// The fixture is written with single quotes so it can sit in a verbatim string, and Runner
        /// turns them into double quotes before parsing. Commodity 2 has no currency and an empty
        /// picture name, and the list, detail and cart tests use it as their fallback case. Cart
        /// row 3 belongs to user 101, so it must stay out of user 100's cart.
        /// </summary>
        private const string Mall = @"{
          'context': { 'userId': 100 },
          'store': {
            'MOB_CommodityBase': [
              { 'Id': 1, 'Name': '苹果', 'FPrice': 3.5, 'FCurrency': { 'Id': 1, 'Sysmbol': '￥' }, 'FPictureName': 'apple.jpg', 'FPreferentialType': '1', 'FImage': { 'base64': 'AQID' } },
              { 'Id': 2, 'Name': '香蕉', 'FPrice': 2, 'FCurrency': null, 'FPictureName': '', 'FPreferentialType': '3' } ],
            'MOB_ShoppingCartData': [
              { 'Id': 1, 'FMaterialId_Id': 1, 'FCount': 4, 'FModifierId_Id': 100 },
              { 'Id': 2, 'FMaterialId_Id': 2, 'FCount': 1, 'FModifierId_Id': 100 },
              { 'Id': 3, 'FMaterialId_Id': 2, 'FCount': 9, 'FModifierId_Id': 101 } ]
          },
          'forms': {
            'MOB_CommodityBase': { 'fields': [ { 'key': 'FPreferentialType', 'type': 'Combo', 'items': [ { 'value': '1', 'caption': '促销' }, { 'value': '3', 'caption': '新品' } ] } ] },
            'MOB_CommodityOrder': { 'entities': [ { 'key': 'FMobileListViewEntity' } ] },
            'MOB_ShoppingCart': { 'entities': [ { 'key': 'FMobileListViewEntity' } ] },
            'MOB_ShoppingCartData': { 'fields': [ { 'key': 'FModifierId', 'type': 'BaseData', 'lookup': 'SEC_User' } ] }
          },
          'plugins': { 'MOB_CommodityDetail': 'Kingdee.BOS.Mobile.FormPlugIns.Shopping.CommodityDetailEdit' }
        }";

        /// <summary>
        /// An open command names the form id and then the plug-in type, and a test may append
        /// arguments such as PKey=1.
        /// </summary>
        private const string Base = "open MOB_CommodityBase Kingdee.BOS.Mobile.FormPlugIns.Mall.CommodityBasePlugin";
        private const string Order = "open MOB_CommodityOrder Kingdee.BOS.Mobile.FormPlugIns.Mall.CommodityOrderMobPlugin";
        private const string Cart = "open MOB_ShoppingCart Kingdee.BOS.Mobile.FormPlugIns.Shopping.ShoppingCartEdit";

        /// <summary>
        /// Each call parses the fixture anew, so no store or form state carries over between tests.
        /// </summary>
        private static Example.Runner Runner() => Play.With(Mall.Replace('\'', '"'));

        /// <summary>
        /// MenuKey carries the zero-based cart row the button belongs to; in the cart tests row 0
        /// is cart record 1 and row 1 is record 2.
        /// </summary>
        private static string Click(string key, int row) => "event ButtonClick {`Key`: `" + key + "`, `MenuKey`: `" + row + "`}";

        /// <summary>
        /// Returns null when the record is missing. The boxed value is compared as it is, so an int
        /// and a long holding the same number are not equal in the asserts below.
        /// </summary>
        private static object Stored(Example.Runner runner, string table, object id, string field) => runner.Host.Store.Find(table, id)?[field];

        [Fact]
        public void CommodityBaseWritesThePictureOnSaveAndShowsItWhenTheFileIsThere()
        {
            var runner = Runner();
            // The stored row already has an FImage value, yet opening logs no picture value while
            // no file exists.
            Assert.DoesNotContain(runner.Steps(Base + " PKey=1"), l => l.StartsWith("value FImage"));
            runner.Host.Top.Model.DataObject["FImage"] = new byte[] { 7, 8 };
            // BeforeSave writes the bytes set above to a picture file, and the reopen below finds
            // that file and reports it back as base64.
            runner.Steps("event BeforeSave {}", "close");
            Assert.Contains("value FImage = \"Bwg=\"", runner.Steps(Base + " PKey=1"));
        }

        [Fact]
        public void CommodityBaseGivesABlankNameAGeneratedOneAndWritesNoEmptyPicture()
        {
            var runner = Runner();
            // A new, unsaved commodity has a blank FPictureName and no image bytes.
            runner.Steps(Base, "event BeforeSave {}");
            var name = (string)runner.Host.Top.Model.DataObject["FPictureName"];
            // The generated name is ten or more digits followed by .jpg. With no bytes, no picture
            // file appears anywhere under the web root.
            Assert.Matches(@"^\d{10,}\.jpg$", name);
            Assert.Empty(Directory.GetFiles(runner.WebRoot, "*.jpg", SearchOption.AllDirectories));
        }

        [Fact]
        public void HomeAndBottomMenusOpenTheirPages()
        {
            var runner = Runner();
            runner.Steps("open MOB_CommodityHome Kingdee.BOS.Mobile.FormPlugIns.Mall.CommodityHomePlugin");
            // On the home form, a click with any key opens the order list.
            Assert.Equal(new[] { "showform MOB_CommodityOrder (MobileShowParameter)" }, runner.Steps("event AfterButtonClick {`Key`: `FAny`}"));
            runner.Steps("open MOB_Menu Kingdee.BOS.Mobile.FormPlugIns.Mall.CommodityMobPlugin");
            // FOther maps to no page, so four clicks log only three showform lines.
            var log = runner.Steps("event ButtonClick {`Key`: `Fmenu1`}", "event ButtonClick {`Key`: `Fmenu2`}", "event ButtonClick {`Key`: `Fmenu3`}", "event ButtonClick {`Key`: `FOther`}");
            Assert.Equal(new[] { "showform MOB_CommodityHome (MobileShowParameter)", "showform MOB_ShoppingCart (MobileShowParameter)", "showform MOB_CommodityMine (MobileShowParameter)" }, log);
            // The second bottom menu uses different button keys for the same three pages.
            runner.Steps("open MOB_Menu2 Kingdee.BOS.Mobile.FormPlugIns.Shopping.ShoppingBottomMenuEdit");
            log = runner.Steps("event ButtonClick {`Key`: `FirstPage`}", "event ButtonClick {`Key`: `CartPage`}", "event ButtonClick {`Key`: `PersonalPage`}");
            Assert.Equal(new[] { "showform MOB_CommodityHome (MobileShowParameter)", "showform MOB_ShoppingCart (MobileShowParameter)", "showform MOB_CommodityMine (MobileShowParameter)" }, log);
        }

        [Fact]
        public void OrderListShowsEveryCommodityOpensItsDetailAndAddsARowToTheCart()
        {
            var runner = Runner();
            var log = runner.Steps(Order);
            // Row 1 shows apple.jpg from its picture name, while row 2, whose name is empty, falls
            // back to guodong1.jpg. Each preferential type gets its own BackColor.
            Assert.Contains("FMobileListViewEntity.format [{`Key`:`FImg`,`Row`:1,`Visible`:true,`ImageKey`:`../TemplateFiles/pictures/apple.jpg`,`ForeColor`:null},{`Key`:`FPreferentialType`,`Row`:1,`Visible`:true,`ImageKey`:null,`ForeColor`:null,`BackColor`:`255,0,255,255`},{`Key`:`FImg`,`Row`:2,`Visible`:true,`ImageKey`:`../TemplateFiles/pictures/guodong1.jpg`,`ForeColor`:null},{`Key`:`FPreferentialType`,`Row`:2,`Visible`:true,`ImageKey`:null,`ForeColor`:null,`BackColor`:`255,255,0,0`}]".Replace('`', '"'), log);
            // The combo value is shown as its caption from the form metadata. The price gets the
            // currency symbol even for commodity 2, whose currency is null, and FCommentNum stays
            // empty.
            Assert.Contains("data {`MobileListViewEntity`:[{`Id`:1,`FCommodityName`:`苹果`,`FPreferentialType`:`促销`,`FPrice`:`￥3.5`,`FCommentNum`:``},{`Id`:2,`FCommodityName`:`香蕉`,`FPreferentialType`:`新品`,`FPrice`:`￥2`,`FCommentNum`:``}]}".Replace('`', '"'), runner.Steps("show"));
            // Row in the double-click is one-based, so row 2 opens commodity 2. The detail is then
            // closed so the order list is on top again.
            Assert.Contains("showform MOB_CommodityDetail (MobileShowParameter) pkey=2", runner.Steps("event EntityRowDoubleClick {`Key`: `FMobileListViewEntity`, `Row`: 2}", "close"));
            // MenuKey here is zero-based, so 1 picks commodity 2. New records are numbered from
            // 100001, and the cart row takes count 1 with the context user 100 as modifier.
            Assert.Equal(new[] { "saved MOB_ShoppingCartData 100001", "message: 加入购物车成功！" }, runner.Steps("event AfterButtonClick {`Key`: `FImg1`, `MenuKey`: `1`}"));
            // This path stores the material id as a long.
            Assert.Equal(2L, Stored(runner, "MOB_ShoppingCartData", 100001, "FMaterialId_Id"));
            Assert.Equal(1, Stored(runner, "MOB_ShoppingCartData", 100001, "FCount"));
            Assert.Equal(100L, Stored(runner, "MOB_ShoppingCartData", 100001, "FModifierId_Id"));
        }

        [Fact]
        public void DetailShowsTheCommodityAndPutsItsCountInTheCart()
        {
            var runner = Runner();
            // Double-clicking row 1 opens the detail of commodity 1, whose carousel holds its
            // single picture path as both image and key.
            var log = runner.Steps(Order, "event EntityRowDoubleClick {`Key`: `FMobileListViewEntity`, `Row`: 1}");
            Assert.Contains("FPictureCarousel.items [{`image`:`../TemplateFiles/pictures/apple.jpg`,`key`:`../TemplateFiles/pictures/apple.jpg`}]".Replace('`', '"'), log);
            var data = runner.Host.Top.Model.DataObject;
            // The name is copied into both FName and FDescription, and the price is shown with two
            // decimals after the symbol.
            Assert.Equal(new object[] { "苹果", "苹果", "￥3.50" }, new[] { data["FName"], data["FDescription"], data["FPrice"] });
            // Two adds and one sub leave the count at 1, which is the count the cart row stores.
            runner.Steps("event ButtonClick {`Key`: `FAdd`}", "event ButtonClick {`Key`: `FAdd`}", "event ButtonClick {`Key`: `FSub`}");
            Assert.Equal(new[] { "saved MOB_ShoppingCartData 100001", "message: 加入购物车成功！" }, runner.Steps("event ButtonClick {`Key`: `FAddShoppingCart`}"));
            // Unlike the list path, the detail stores the material id as an int.
            Assert.Equal(1, Stored(runner, "MOB_ShoppingCartData", 100001, "FMaterialId_Id"));
            Assert.Equal(1, Stored(runner, "MOB_ShoppingCartData", 100001, "FCount"));
        }

        [Fact]
        public void DetailCountStopsAtZeroAndAZeroCountSavesNothing()
        {
            var runner = Runner();
            runner.Steps(Order, "event EntityRowDoubleClick {`Key`: `FMobileListViewEntity`, `Row`: 2}");
            // With no currency, the detail price carries no symbol, unlike the ￥2 shown in the
            // order list.
            Assert.Equal("香蕉2.00", string.Concat(runner.Host.Top.Model.DataObject["FName"], runner.Host.Top.Model.DataObject["FPrice"]));
            runner.Steps("event ButtonClick {`Key`: `FAdd`}", "event ButtonClick {`Key`: `FSub`}");
            // A sub at zero keeps the count at zero, and adding a zero count logs and saves
            // nothing.
            Assert.Empty(runner.Steps("event ButtonClick {`Key`: `FSub`}", "event ButtonClick {`Key`: `FAddShoppingCart`}"));
            // The store still holds only the three fixture rows.
            Assert.Equal(3, runner.Host.Store.Rows("MOB_ShoppingCartData").Count);
        }

        [Fact]
        public void CartTotalsTheUsersRowsAndSavesChangedCountsOnSubmit()
        {
            var runner = Runner();
            var log = runner.Steps(Cart);
            // Only user 100's rows count, and all of them start selected: 4 + 1 = 5 items, and 4 ×
            // 3.5 + 1 × 2 = 16.00.
            Assert.Contains("value FAllCount = 5", log);
            Assert.Contains("value FTotal = \"16.00\"", log);
            Assert.Equal("￥3.50", runner.Host.Top.Model.GetValue("FPrice", 0));
            // Row 1's commodity has no currency, so its price shows no symbol.
            Assert.Equal("2.00", runner.Host.Top.Model.GetValue("FPrice", 1));
            log = runner.Steps("event EntityRowDoubleClick {`Key`: `FMobileListViewEntity`, `Row`: 2}");
            // Double-clicking the second row toggles it off, leaving row 0 selected and only its 4
            // items counted.
            Assert.Equal(new[] { "FMobileListViewEntity.selectrows [0]", "value FAllCount = 4" }, log.Take(2));
            log = runner.Steps(Click("FAdd", 0), Click("FSubmit", 0));
            // The add raises row 0 to 5. Submit then saves record 1 and reports 5 × 3.5 = 17.5 for
            // the selected row only.
            Assert.Equal(new[] { "saved MOB_ShoppingCartData 1", "message: 提交订单,待付款金额：17.5" }, log.Skip(log.Count - 2));
            Assert.Equal(5, Stored(runner, "MOB_ShoppingCartData", 1, "FCount"));
            // FDetail on row 1 opens that row's commodity, which is 2.
            Assert.Contains("showform MOB_CommodityDetail (MobileShowParameter) pkey=2", runner.Steps(Click("FDetail", 1)));
        }

        [Fact]
        public void CartKeepsALoweredCountWhenClosed()
        {
            var runner = Runner();
            runner.Steps(Cart, Click("FSub", 0));
            // The sub changes only the form, so the store still holds 4.
            Assert.Equal(4, Stored(runner, "MOB_ShoppingCartData", 1, "FCount"));
            // Closing saves the lowered count of 3, and a reopened cart reads it back.
            Assert.Contains("saved MOB_ShoppingCartData 1", runner.Steps("close"));
            Assert.Equal(3, Stored(runner, "MOB_ShoppingCartData", 1, "FCount"));
            runner.Steps(Cart);
            Assert.Equal(3, runner.Host.Top.Model.GetValue("FCount", 0));
        }

        [Fact]
        public void CartSelectAllTogglesAndDeleteRemovesTheSelectedRecords()
        {
            var runner = Runner();
            // Rows start selected, so the first select-all clears them all and the count drops to
            // 0.
            Assert.Contains("value FAllCount = 0", runner.Steps(Cart, Click("FSelectAll", 0)));
            // Reselects only the first row, which is record 1.
            runner.Steps("event EntityRowDoubleClick {`Key`: `FMobileListViewEntity`, `Row`: 1}");
            var log = runner.Steps(Click("FDelete", 0));
            Assert.Contains("deleted MOB_ShoppingCartData 1", log);
            // Column 0 of a stored row is its Id. Only record 1 is gone, and the form keeps one
            // row, since record 3 never belonged to this cart.
            Assert.Equal(new object[] { 2, 3 }, runner.Host.Store.Rows("MOB_ShoppingCartData").Select(r => r[0]));
            Assert.Equal(1, runner.Host.Top.Model.GetEntryRowCount("FMobileListViewEntity"));
        }

        [Fact]
        public void CartDeleteLeavesTheRemainingRowsUnselected()
        {
            // Giving row 3 to user 100 puts three rows in the cart, so two remain after the
            // delete.
            var runner = Play.With(Mall.Replace("'FModifierId_Id': 101", "'FModifierId_Id': 100").Replace('\'', '"'));
            runner.Steps(Cart, Click("FSelectAll", 0), "event EntityRowDoubleClick {`Key`: `FMobileListViewEntity`, `Row`: 1}");
            var log = runner.Steps(Click("FDelete", 0));
            // The remaining rows come back with no selection and a count of 0.
            Assert.Contains("FMobileListViewEntity.selectrows []", log);
            Assert.Contains("value FAllCount = 0", log);
            Assert.Equal(new object[] { 2, 3 }, runner.Host.Store.Rows("MOB_ShoppingCartData").Select(r => r[0]));
        }
    }
}
