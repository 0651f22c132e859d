/*
 * Opens entry-row detail forms over a sale order, the mobile field configuration forms, the field
 * pickers, and the bill default-value list and setting through the Play runner, then checks log
 * lines, model rows and stored records. The sale order has a main organisation, head fields, an
 * entry, a sub-entry and a proxy entry whose proxy fields mirror FMaterialId, FQty and FPicture.
 * Lookup rows exist for a customer, a material and a unit. Some tests add configuration rows by
 * inserting them at the front of the store text, and Rows reads an entry collection from the
 * newest open or embedded view of a form, so assertions see live model data rather than saved
 * records.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Xunit;

namespace FormPlugIns.Tests
{
    /// <summary>Entry-row details, the mobile field configuration forms and bill default values.</summary>
    public class EntryDetailsTests
    {
        /// <summary>
        /// In the field pickers the five head fields fill rows 0 to 4 and the FSaleOrderEntry
        /// fields follow in this order, so row 5 is FQty, 6 FMaterialId and 9 FSeqNo; the tick
        /// indices in the tests depend on this order.
        /// </summary>
        private const string Data = @"{
          `store`: {
            `BD_Customer`: [ { `Id`: 1001, `Number`: `C001`, `Name`: `华东客户` } ],
            `BD_Material`: [ { `Id`: 2001, `Number`: `M001`, `Name`: `螺丝`, `MasterId`: 2001 } ],
            `BD_Unit`: [ { `Id`: 10, `Number`: `Pcs`, `Name`: `个` } ] },
          `forms`: {
            `SAL_SaleOrder`: { `caption`: `销售订单`, `bill`: true, `mainOrg`: `FSaleOrgId`, `menu`: [ `tbSave` ],
              `entities`: [ { `key`: `FSaleOrderEntry`, `name`: `订单明细`, `menu`: [ `tbAddLine` ] }, { `key`: `FSubEntry`, `type`: `subentry` },
                { `key`: `FMobileProxyEntryEntity`, `type`: `proxyentry`, `source`: `FSaleOrderEntry` } ],
              `fields`: [
                { `key`: `FSaleOrgId`, `type`: `org`, `name`: `销售组织` }, { `key`: `FDate`, `type`: `datetime`, `name`: `日期` },
                { `key`: `FNote`, `name`: `备注` }, { `key`: `FCustId`, `type`: `basedata`, `name`: `客户`, `lookup`: `BD_Customer` },
                { `key`: `FImage`, `type`: `image`, `name`: `图片` },
                { `key`: `FQty`, `type`: `decimal`, `entity`: `FSaleOrderEntry`, `name`: `数量` },
                { `key`: `FMaterialId`, `type`: `basedata`, `entity`: `FSaleOrderEntry`, `name`: `物料`, `lookup`: `BD_Material` },
                { `key`: `FUnitID`, `type`: `basedata`, `entity`: `FSaleOrderEntry`, `lookup`: `BD_Unit` },
                { `key`: `FTaxPrice`, `type`: `decimal`, `entity`: `FSaleOrderEntry` }, { `key`: `FSeqNo`, `type`: `integer`, `entity`: `FSaleOrderEntry` },
                { `key`: `FPicture`, `entity`: `FSaleOrderEntry`, `appearance`: `picture` },
                { `key`: `FProxyMaterialId`, `type`: `proxy`, `entity`: `FMobileProxyEntryEntity`, `source`: `FMaterialId` },
                { `key`: `FProxyQty`, `type`: `proxy`, `entity`: `FMobileProxyEntryEntity`, `source`: `FQty` },
                { `key`: `FProxyPicture`, `type`: `proxy`, `entity`: `FMobileProxyEntryEntity`, `source`: `FPicture` } ] },
            `SAL_ReturnOrder`: { `caption`: `退货单`, `entities`: [ { `key`: `FSaleOrderEntry`, `name`: `退货明细` } ],
              `fields`: [ { `key`: `FReturnQty`, `type`: `decimal`, `entity`: `FSaleOrderEntry`, `name`: `退货数量` } ] },
            `MOB_SOEntryDetail`: { `fields`: [
                { `key`: `FEntryMaterialId`, `type`: `basedata`, `lookup`: `BD_Material` }, { `key`: `FEntryUnitID`, `type`: `basedata`, `lookup`: `BD_Unit` },
                { `key`: `FStockOrgId`, `type`: `org` }, { `key`: `FLot`, `type`: `lot`, `org`: `FStockOrgId`, `control`: `FEntryMaterialId`, `lookup`: `BD_BatchMainFile` } ] },
            `MOB_BillEntryFieldConfig`: { `entities`: [ { `key`: `FMobileConfigEntity` } ], `fields`: [ { `key`: `FObjectTypeID`, `type`: `basedata` } ] },
            `MOB_MobileFormConfig`: { `entities`: [ { `key`: `FMobileConfigEntity` } ], `fields`: [ { `key`: `FBillType`, `type`: `basedata` } ] },
            `BAS_MobileConfigFiledsInfo`: { `entities`: [ { `key`: `FFieldInfo` } ], `fields`: [ { `key`: `FIsSelect`, `entity`: `FFieldInfo` }, { `key`: `FFieldKey`, `entity`: `FFieldInfo` } ] },
            `MOB_BillDefaultValueSetting`: { `fields`: [ { `key`: `FBillType`, `type`: `basedata` } ] } },
          `plugins`: {
            `BAS_MobileConfigFiledsInfo`: `Kingdee.BOS.Mobile.FormPlugIns.MobileConfigFiledsInfoEdit`,
            `MOB_BillDefaultValueSetting`: `Kingdee.BOS.Mobile.FormPlugIns.BillDefaultValues.BillDefaultValueSettingEdit` }
        }";

        /// <summary>
        /// Points a detail form at row 0 of the proxy entry, through which it reaches the matching
        /// row of the bill's source entry.
        /// </summary>
        private const string Proxy = " ProxyEntryKey=FMobileProxyEntryEntity ProxyEntryRowIndex=0";

        /// <summary>A sale order as a mobile bill with one row (material M001, quantity 5).</summary>
        private static Runner Order()
        {
            var runner = Play.With(Data);
            // The last argument of set is the entry row index; these row 0 values are what the
            // detail forms are expected to copy.
            runner.Steps("open SAL_SaleOrder -", "set FMaterialId 2001 0", "set FUnitID 10 0", "set FQty 5 0");
            return runner;
        }

        private static DynamicObjectCollection Rows(Runner runner, string formId, string entry)
            => (DynamicObjectCollection)runner.Host.OpenForms.Concat(runner.Host.Embedded).Last(v => v.OpenParameter.FormId == formId).Model.DataObject[entry];

        [Fact]
        public void SaleOrderRowDetailCopiesTheRowInAndAppendsItWhenAdding()
        {
            var runner = Order();
            // ADDNEW copies the source row behind proxy row 0 into the detail form.
            var open = runner.Steps("open MOB_SOEntryDetail Kingdee.BOS.Mobile.FormPlugIns.Test.SOEntryDetailTestEdit" + Proxy + " Status=ADDNEW");
            Assert.Contains("value FEntryMaterialId = {`Id`:2001,`Number`:`M001`,`Name`:`螺丝`,`MasterId`:2001}".Replace('`', '"'), open);
            Assert.Contains("value FEntryQty = 5", open);
            var ok = runner.Steps("set FEntryQty 2", "event ButtonClick {`Key`: `FOK`}");
            Assert.Contains("return \"Ok\"", ok);
            Assert.Contains("close MOB_SOEntryDetail", ok);
            var rows = Rows(runner, "SAL_SaleOrder", "SaleOrderEntry");
            // OK appends a second row with the edited quantity 2 and the copied unit 10, leaving
            // row 0 at 5.
            Assert.Equal(2, rows.Count);
            Assert.Equal(2, rows[1]["Qty"]);
            Assert.Equal(10, rows[1]["UnitID_Id"]);
            Assert.Equal(5, rows[0]["Qty"]);
        }

        [Fact]
        public void SaleOrderRowDetailLooksUpTheLotsOfItsOrganisationAndMaterialOnlyAndClosesOnFClose()
        {
            var runner = Order();
            runner.Steps("open MOB_SOEntryDetail Kingdee.BOS.Mobile.FormPlugIns.Test.SOEntryDetailTestEdit" + Proxy + " Status=EDIT");
            var lot = runner.Steps("event BeforeF7Select {`FieldKey`: `FLot`}");
            // The stock organisation is still empty, so the lookup is refused before it starts.
            Assert.Equal(new[] { "message: 请先录入批号对应的库存组织和物料！", "cancelled BeforeF7Select" }, lot);
            // Lots 1 and 3 belong to organisation 100 and lot 2 to 200, and only lot 3 has cancel
            // status B.
            foreach (var (id, org, cancel) in new[] { (1, 100, "A"), (2, 200, "A"), (3, 100, "B") })
                runner.Host.Store.Rows("BD_BatchMainFile").Add(new DynamicObject { ["Id"] = id, ["FUseOrgId"] = org, ["FMaterialId"] = 2001, ["FLotStatus"] = "1", ["FBizType"] = "1", ["FCancelStatus"] = cancel });
            runner.Steps("set FStockOrgId 100");
            // With organisation 100 and material 2001, only lot 1 passes: lot 2 belongs to
            // organisation 200 and lot 3 is cancelled.
            Assert.Equal("lookup BD_BatchMainFile [1]", runner.Steps("event BeforeF7Select {`FieldKey`: `FLot`}").Last());
            // A user parameter for SAL_SaleOrder that allows cancelled lots lets lot 3 in as well.
            runner.Host.Store.Rows("UserParameter").Add(new DynamicObject { ["UserId"] = 100, ["Key"] = "SAL_SaleOrder", ["UseCancelLot"] = true });
            Assert.Equal("lookup BD_BatchMainFile [1,3]", runner.Steps("event BeforeF7Select {`FieldKey`: `FLot`}").Last());
            // FCLOSE only closes the form; the order keeps its single row.
            Assert.Equal(new[] { "close MOB_SOEntryDetail" }, runner.Steps("event ButtonClick {`Key`: `FCLOSE`}"));
            Assert.Single(Rows(runner, "SAL_SaleOrder", "SaleOrderEntry"));
        }

        [Fact]
        public void GenericDetailShowsTheProxyEntryFieldsAndWritesTheRowBack()
        {
            var runner = Order();
            var open = runner.Steps("open MOB_EntryDetail Kingdee.BOS.Mobile.FormPlugIns.EntryDetails.EntryDetailEdit" + Proxy + " Status=EDIT");
            // With no configuration, the controls are the source fields behind the proxy entry's
            // proxy fields.
            Assert.Contains("FEntryDetail.addcontrols [\"FQty\",\"FMaterialId\",\"FPicture\"]", open);
            // FPicture has the picture appearance and is hidden.
            Assert.Contains("FPicture.visible false", open);
            Assert.Contains("value FQty = 5", open);
            var ok = runner.Steps("set FQty 8", "event ButtonClick {`Key`: `FOK`}");
            // OK writes the new value back into row 0 of the bill entry.
            Assert.Contains("value FQty[0] = 8", ok);
            Assert.Contains("return \"Ok\"", ok);
            Assert.Equal(8, Rows(runner, "SAL_SaleOrder", "SaleOrderEntry")[0]["Qty"]);
        }

        [Fact]
        public void GenericDetailTakesTheConfiguredFieldsWhenTheFirstInOrderIsOfItsEntryClearsAnEmptyOneAndDropsTheRowALookupAddedOnClose()
        {
            // FUnitID has the lower FSeq and lives on FSaleOrderEntry, the proxy's source, so this
            // configuration is used, and the head field FNote is shown even though its row names
            // FSubEntry.
            var runner = Play.With(Data.Replace("`store`: {", "`store`: { `MOB_BillEntryFieldConfig`: [ { `FObjectTypeID`: `SAL_SaleOrder`, `FBillFEntryKey`: `FSubEntry`, `FFieldKey`: `FNote`, `FSeq`: 2 },"
                + " { `FObjectTypeID`: `SAL_SaleOrder`, `FBillFEntryKey`: `FSaleOrderEntry`, `FFieldKey`: `FUnitID`, `FSeq`: 1 } ],"));
            runner.Steps("open SAL_SaleOrder -", "set FQty 5 0");
            var open = runner.Steps("open MOB_EntryDetail Kingdee.BOS.Mobile.FormPlugIns.EntryDetails.EntryDetailEdit" + Proxy + " Status=ADDNEW");
            Assert.Contains("FEntryDetail.addcontrols [\"FNote\",\"FUnitID\"]", open);
            // The unit was never set on the bill, so FUnitID is shown cleared.
            Assert.Contains("value FUnitID = null", open);
            runner.Steps("event BeforeF7Select {`FieldKey`: `FUnitID`}");
            // In ADDNEW the lookup already makes the bill add its new entry row before OK, giving
            // two rows.
            Assert.Equal(2, Rows(runner, "SAL_SaleOrder", "SaleOrderEntry").Count);
            var close = runner.Steps("event ButtonClick {`Key`: `FCLOSE`}");
            // Closing without OK deletes that added row again.
            Assert.Contains("deleterow FSaleOrderEntry[1]", close);
            Assert.Single(Rows(runner, "SAL_SaleOrder", "SaleOrderEntry"));
        }

        [Fact]
        public void GenericDetailLeavesOutAConfiguredFieldThatTheBillWasOpenedWithout()
        {
            var runner = Play.With(Data.Replace("`store`: {", "`store`: { `MOB_BillEntryFieldConfig`: [ { `FObjectTypeID`: `SAL_SaleOrder`, `FBillFEntryKey`: `FSaleOrderEntry`, `FFieldKey`: `FUnitID`, `FSeq`: 1 },"
                + " { `FObjectTypeID`: `SAL_SaleOrder`, `FBillFEntryKey`: `FSaleOrderEntry`, `FFieldKey`: `FQty`, `FSeq`: 2 } ],"));
            runner.Steps("open SAL_SaleOrder -", "set FQty 5 0");
            var bill = runner.Host.Top;
            // FUnitID's appearance is removed from a copy of the bill's metadata, and the copy
            // then replaces the metadata the bill was opened with.
            var meta = (FormMetadata)ObjectUtils.CreateCopy(bill.OpenParameter.FormMetaData);
            meta.GetLayoutInfo().Appearances.RemoveAll(a => a.Key == "FUnitID");
            bill.OpenParameter.FormMetaData = meta;
            var open = runner.Steps("open MOB_EntryDetail Kingdee.BOS.Mobile.FormPlugIns.EntryDetails.EntryDetailEdit" + Proxy + " Status=EDIT");
            // The configured FUnitID is left out because the bill's layout lacks it, and FQty
            // remains.
            Assert.Contains("FEntryDetail.addcontrols [\"FQty\"]", open);
            Assert.Contains("value FQty = 5", open);
        }

        [Fact]
        public void EntryFieldConfigurationListsTheEntriesInsertsPickedFieldsMovesAndSavesWhatItHad()
        {
            var runner = Play.With(Data);
            runner.Steps("open MOB_BillEntryFieldConfig Kingdee.BOS.Mobile.FormPlugIns.EntryDetails.BillEntryFieldConfigEdit");
            // Choosing fields before choosing a bill is refused.
            Assert.Equal("error: 【单据】字段没有输入，请先选择需要配置的单据！", runner.Steps("event BeforeF7Select {`FieldKey`: `FFieldName`, `Row`: 0}")[0]);
            var bill = runner.Steps("set FObjectTypeID SAL_SaleOrder");
            // The sub-entry is not offered, and the proxy entry has no name, so its key serves as
            // its caption.
            Assert.Contains("FBillFEntryKey.items [{`Value`:`FSaleOrderEntry`,`Caption`:`订单明细`},{`Value`:`FMobileProxyEntryEntity`,`Caption`:`FMobileProxyEntryEntity`}]".Replace('`', '"'), bill);
            // The first offered entry becomes the default.
            Assert.Contains("value FBillFEntryKey = \"FSaleOrderEntry\"", bill);
            // Rows 5 and 6 of the picker are FQty and FMaterialId.
            runner.Steps("event BeforeF7Select {`FieldKey`: `FFieldName`, `Row`: 0}", "set FIsSelect true 5", "set FIsSelect true 6");
            var picked = runner.Steps("event BarItemClick {`BarItemKey`: `tbButton_OK`}");
            // The field name is shown as the entry name and the field name joined by a dot.
            Assert.Contains("value FFieldName[1] = \"订单明细.物料\"", picked);
            // Row 1 is selected and moved up, so FMaterialId comes before FQty.
            runner.Steps("event EntityRowClick {`Key`: `FMobileConfigEntity`, `Row`: 1}", "event EntryBarItemClick {`BarItemKey`: `tbButton_Up`}");
            Assert.Contains("saved MOB_BillEntryFieldConfig 100001", runner.Steps("event BarItemClick {`BarItemKey`: `tbSave`}"));
            // Neither change to FFieldKey is saved, the one before closing and the one after
            // reopening, so the store keeps what was saved.
            runner.Steps("set FFieldKey FUnitID 0", "close", "open MOB_BillEntryFieldConfig Kingdee.BOS.Mobile.FormPlugIns.EntryDetails.BillEntryFieldConfigEdit PKey=100001", "set FFieldKey FUnitID 0");
            var rows = (DynamicObjectCollection)runner.Host.Store.Find("MOB_BillEntryFieldConfig", 100001)["MobileConfigEntity"];
            Assert.Equal(new[] { "FMaterialId", "FQty" }, rows.Select(r => (string)r["FFieldKey"]));
            // Seq values 1 and 2 follow the order after the move.
            Assert.Equal(new object[] { 1, 2 }, rows.Select(r => r["Seq"]));
        }

        [Fact]
        public void EntryFieldConfigurationKeepsHeaderFieldsOnAnotherEntryAndDropsAllOnAnotherBill()
        {
            var runner = Play.With(Data);
            // Ticks row 2, the head field FNote, and row 5, the entry field FQty.
            runner.Steps("open MOB_BillEntryFieldConfig Kingdee.BOS.Mobile.FormPlugIns.EntryDetails.BillEntryFieldConfigEdit", "set FObjectTypeID SAL_SaleOrder",
                "event BeforeF7Select {`FieldKey`: `FFieldName`, `Row`: 0}", "set FIsSelect true 2", "set FIsSelect true 5", "event BarItemClick {`BarItemKey`: `tbButton_OK`}");
            Assert.Equal(new[] { "FNote", "FQty" }, Rows(runner, "MOB_BillEntryFieldConfig", "MobileConfigEntity").Select(r => (string)r["FFieldKey"]));
            runner.Steps("set FBillFEntryKey FMobileProxyEntryEntity", "set FBillFEntryKey FSaleOrderEntry");
            // Changing the entry drops FQty, which belongs to the old entry, and keeps the head
            // field; switching back does not restore it.
            Assert.Equal(new[] { "FNote" }, Rows(runner, "MOB_BillEntryFieldConfig", "MobileConfigEntity").Select(r => (string)r["FFieldKey"]));
            runner.Steps("set FObjectTypeID SAL_ReturnOrder");
            // Choosing another bill empties the list.
            Assert.Empty(Rows(runner, "MOB_BillEntryFieldConfig", "MobileConfigEntity"));
        }

        [Fact]
        public void EntryFieldConfigurationRefusesMoreThanFiftyFields()
        {
            var runner = Play.With(Data);
            runner.Steps("open MOB_BillEntryFieldConfig Kingdee.BOS.Mobile.FormPlugIns.EntryDetails.BillEntryFieldConfigEdit");
            // Fifty-one rows are one over the limit.
            for (int i = 0; i < 51; i++) runner.Host.Top.Model.CreateNewEntryRow("FMobileConfigEntity");
            // SkipWhile drops the newrow lines that come before the save's own lines.
            var save = runner.Steps("event BarItemClick {`BarItemKey`: `tbSave`}").SkipWhile(l => l.StartsWith("newrow"));
            Assert.Equal(new[] { "message: 配置的字段超过50个，不便于移动端显示，请精简！", "save cancelled" }, save);
        }

        [Fact]
        public void MobileFormConfigurationInsertsTypeCodesAndAnotherEntryDropsTheEntryFields()
        {
            var runner = Play.With(Data);
            runner.Steps("open MOB_MobileFormConfig Kingdee.BOS.Mobile.FormPlugIns.MobileFormConfigEdit", "set FBillType SAL_SaleOrder",
                "event BeforeF7Select {`FieldKey`: `FFieldName`, `Row`: 0}", "set FIsSelect true 1", "set FIsSelect true 3", "set FIsSelect true 5", "set FIsSelect true 9");
            runner.Steps("event BarItemClick {`BarItemKey`: `tbButton_OK`}");
            var rows = Rows(runner, "MOB_MobileFormConfig", "MobileConfigEntity");
            Assert.Equal(new[] { "FDate", "FCustId", "FQty", "FSeqNo" }, rows.Select(r => (string)r["FFieldKey"]));
            // Type codes follow the field types: datetime 1, integer 2, decimal 3 and basedata 4.
            Assert.Equal(new object[] { 1, 4, 3, 2 }, rows.Select(r => r["FFieldTypeName"]));
            Assert.Equal(new object[] { true, true, false, false }, rows.Select(r => r["FIsHeadField"]));
            var entry = runner.Steps("set FEntryMarkID FMobileProxyEntryEntity");
            // Changing the entry warns, then removes the entry fields from the same collection
            // read above, keeping FDate and FCustId.
            Assert.Equal("message: 修改【单据体】字段将删除已配置的位于单据体的字段记录！", entry[0]);
            Assert.Equal(new[] { "FDate", "FCustId" }, rows.Select(r => (string)r["FFieldKey"]));
            for (int i = 0; i < 29; i++) runner.Host.Top.Model.CreateNewEntryRow("FMobileConfigEntity");
            // Two kept rows plus 29 make 31, over this form's limit of 30.
            Assert.Contains("message: 配置的字段超过30个，不便于移动端显示，请精简！", runner.Steps("event BarItemClick {`BarItemKey`: `tbSave`}"));
            runner.Steps("set FEntryMarkID FSaleOrderEntry", "set FBillType SAL_ReturnOrder");
            // Changing the bill empties the rows.
            Assert.Empty(Rows(runner, "MOB_MobileFormConfig", "MobileConfigEntity"));
        }

        [Fact]
        public void FieldPickerListsHeaderAndEntryFieldsAndAnswersTheTickedKeys()
        {
            var runner = Play.With(Data);
            runner.Steps("open BAS_MobileConfigFiledsInfo Kingdee.BOS.Mobile.FormPlugIns.MobileConfigFiledsInfoEdit FORMID=SAL_SaleOrder FENTRYMARKID=FMobileProxyEntryEntity");
            // For the proxy entry only the five head fields are listed; its proxy fields are not
            // offered.
            Assert.Equal(new[] { "FSaleOrgId", "FDate", "FNote", "FCustId", "FImage" }, Rows(runner, "BAS_MobileConfigFiledsInfo", "FieldInfo").Select(r => (string)r["FFieldKey"]));
            // OK with nothing ticked is refused.
            Assert.Equal(new[] { "message: 字段选择错误，请重新选择！" }, runner.Steps("event BarItemClick {`BarItemKey`: `tbButton_OK`}"));
            var ok = runner.Steps("set FIsSelect true 3", "event BarItemClick {`BarItemKey`: `tbButton_OK`}");
            // Row 3 is FCustId, and the chosen keys come back as an array.
            Assert.Contains("return {\"FieldKey\":[\"FCustId\"]}", ok);
            Assert.Contains("close BAS_MobileConfigFiledsInfo", ok);
        }

        [Fact]
        public void FieldPickerWithoutAFormSaysSo()
        {
            var runner = Play.With(Data);
            var open = runner.Steps("open BAS_MobileConfigFiledsInfo Kingdee.BOS.Mobile.FormPlugIns.MobileConfigFiledsInfoEdit");
            // Without FORMID the picker reports the missing bill as soon as it opens.
            Assert.Contains("error: 没有传递单据的唯一标识！", open);
        }

        [Fact]
        public void FieldTreeAnswersTheChosenFieldAndRefusesASection()
        {
            var runner = Play.With(Data);
            runner.Steps("open BAS_MobileConfigFiledInfo Kingdee.BOS.Business.PlugIns.MobileConfigFiledInfoEdit FORMID=SAL_SaleOrder FENTRYMARKID=FSaleOrderEntry");
            // Node 0 is the root; its data holds the entry node under the entry's name and entry
            // fields such as FSeqNo.
            var tree = runner.Steps("event GetTreeViewData {`NodeId`: `0`}").Single();
            Assert.Contains("\"text\":\"订单明细\"", tree);
            Assert.Contains("\"id\":\"FSeqNo\"", tree);
            Assert.Equal(new[] { "message: 字段选择错误，请重新选择！" }, runner.Steps("event BarItemClick {`BarItemKey`: `tbButton_OK`}"));
            // Node 1 is a section rather than a field, so choosing it by click and OK, or by
            // double-click, is refused.
            Assert.Equal(new[] { "message: 字段选择错误，请重新选择！" }, runner.Steps("event TreeNodeClick {`NodeId`: `1`}", "event BarItemClick {`BarItemKey`: `tbButton_OK`}"));
            Assert.Equal(new[] { "message: 字段选择错误，请重新选择！" }, runner.Steps("event TreeNodeDoubleClick {`NodeId`: `1`}"));
            var ok = runner.Steps("event TreeNodeClick {`NodeId`: `FQty`}", "event TreeNodeDoubleClick {`NodeId`: `FQty`}");
            // A field node is answered as a single key string, unlike the array of the
            // multi-select picker, and the tree then closes.
            Assert.Equal(new[] { "return {\"FieldKey\":\"FQty\"}", "close BAS_MobileConfigFiledInfo" }, ok);
        }

        [Fact]
        public void DefaultValueListOpensTheSettingOfTheRowOrANewOneAndRefreshesOnReturn()
        {
            // The store gets a default-value row with Id 7, and the setting form's plug-in entry
            // is replaced by an unrelated key, so the setting form opens without that plug-in.
            var runner = Play.With(Data.Replace("`store`: {", "`store`: { `MOB_BillDefaultValues`: [ { `Id`: 7, `ObjectTypeId_Id`: `SAL_SaleOrder`, `DefautlValue`: `{}` } ],")
                .Replace("`MOB_BillDefaultValueSetting`: `Kingdee.BOS.Mobile.FormPlugIns.BillDefaultValues.BillDefaultValueSettingEdit`", "`X`: `Kingdee.BOS.Mobile.FormPlugIns.MobileConfigFiledsInfoEdit`"));
            runner.Steps("open MOB_BillDefaultValues Kingdee.BOS.Mobile.FormPlugIns.BillDefaultValues.BillDefaultValueList");
            var row = runner.Steps("event ListRowDoubleClick {`Row`: 1}");
            // Row 1 is the only stored row; a double-click opens its setting as a popup with ID 7
            // and cancels the list's own handling.
            Assert.Equal("showform MOB_BillDefaultValueSetting (DynamicFormShowParameter) Pop {\"ID\":\"7\"}", row[0]);
            Assert.Contains("cancelled ListRowDoubleClick", row);
            // Returning from the setting refreshes the list.
            Assert.Contains("refresh MOB_BillDefaultValues", runner.Steps("return"));
            // Add opens the setting without an ID.
            Assert.Equal("showform MOB_BillDefaultValueSetting (DynamicFormShowParameter) Pop", runner.Steps("event AfterBarItemClick {`BarItemKey`: `tbAdd`}")[0]);
        }

        [Fact]
        public void DefaultValueSettingStoresTheBillsValuesAndAppliesThemAgain()
        {
            var runner = Play.With(Data);
            runner.Steps("open MOB_BillDefaultValueSetting Kingdee.BOS.Mobile.FormPlugIns.BillDefaultValues.BillDefaultValueSettingEdit");
            // Choosing a bill type shows that bill inside the setting form, and the in steps then
            // edit it there.
            Assert.Contains("showform SAL_SaleOrder (BillShowParameter) InContainer", runner.Steps("set FBillType SAL_SaleOrder"));
            runner.Steps("in SAL_SaleOrder set FNote x", "in SAL_SaleOrder set FQty 3 0", "in SAL_SaleOrder set FTaxPrice 0 0", "in SAL_SaleOrder set FCustId 1001", "in SAL_SaleOrder set FSaleOrgId 1");
            Assert.Contains("message: 保存成功。", runner.Steps("event AfterBarItemClick {`BarItemKey`: `tbSave`}"));
            var saved = runner.Host.Store.Find("MOB_BillDefaultValues", 100001);
            // FTaxPrice set to 0 and the organisation FSaleOrgId are left out of the stored
            // values, and the customer is stored by its number, C001.
            Assert.Equal("{\"FNote\":\"x\",\"FCustId\":\"C001\",\"FQty\":3}", saved["DefautlValue"]);
            Assert.Equal("SAL_SaleOrder", saved["ObjectTypeId_Id"]);
            runner.Steps("close", "open MOB_BillDefaultValueSetting Kingdee.BOS.Mobile.FormPlugIns.BillDefaultValues.BillDefaultValueSettingEdit ID=100001");
            var apply = runner.Steps("event ButtonClick {`Key`: `FbtnDefaultValue`}");
            // Applying first hides the bill's save and add-line buttons and shows the bill panel,
            // and only then writes the stored values.
            Assert.Equal(new[] { "tbSave.visible false", "FSaleOrderEntry.tbAddLine.visible false", "FPanelBillDetail.visible true", "value FNote = \"x\"" }, apply.Take(4));
            Assert.Contains("value FQty[0] = 3", apply);
            // The stored number C001 is turned back into the full customer row 1001.
            Assert.Contains("value FCustId = {\"Id\":1001,\"Number\":\"C001\",\"Name\":\"华东客户\"}", apply);
            // The last two steps disable the organisation field and the image field.
            Assert.Equal(new[] { "FSaleOrgId.enabled false", "FImage.enabled false" }, apply.Skip(apply.Count - 2));
        }
    }
}
