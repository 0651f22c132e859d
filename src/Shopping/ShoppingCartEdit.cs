/*
 * Shows the current user's shopping cart as a mobile list and keeps the selection, quantities and
 * totals in step with it. On load, UpdateViewEntity reads the user's cart records and builds one
 * list row per record. It also fills rowDic, which pairs each view row with its cart record, and
 * SelectRows, which holds the selection flags by row index. Button clicks and row double-clicks
 * change the counts or the selection, and then UpdateSelectCountAndCosts recomputes the totals
 * from those two maps. Changed counts are written back only on submit or close, through
 * UpdateShoppingCartData. Deleted rows are removed from storage straight away.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ElementService;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.MultiLanElement;
using Kingdee.BOS.Core.Metadata.PrintConfigEntity;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Metadata.SchemaDesignElement;
using Kingdee.BOS.Core.Metadata.TreeElement;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.BusinessObject;
using System.Security.Cryptography;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.DataRuleElement;
using Kingdee.BOS.Core.Metadata.DynamicForm;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Scheme;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.PlugIn;

namespace Kingdee.BOS.Mobile.FormPlugIns.Shopping
{
    public class ShoppingCartEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Maps each list row's data object to the cart record loaded for it; the cart record also
        /// carries its material object, attached during load. Lookups depend on the same row object
        /// instances staying in the model.
        /// </summary>
        Dictionary<DynamicObject, DynamicObject> rowDic = new Dictionary<DynamicObject, DynamicObject>();

        /// <summary>
        /// Selection flags keyed by zero-based row index; a missing key means the row is not
        /// selected.
        /// </summary>
        private Dictionary<int, bool> SelectRows = new Dictionary<int, bool>();
        /// <summary>
        /// Loads the material form metadata on first use and caches it for the plugin's lifetime;
        /// UpdateViewEntity uses it to load each material.
        /// </summary>
        protected FormMetadata MaterialMetadata
        {
            get
            {
                if (_materialMetadata == null)
                {
                    _materialMetadata = MetaDataServiceHelper.GetFormMetaData(this.Context, "MOB_CommodityBase");
                }
                return _materialMetadata;
            }
        }
        private FormMetadata _materialMetadata;
        /// <summary>
        /// Cached the same way; its BusinessInfo is what FDELETE passes when deleting cart records.
        /// </summary>
        protected FormMetadata ShoppingCartDataMetadata
        {
            get
            {
                if (_shoppingCartDataMetadata == null)
                {
                    _shoppingCartDataMetadata = MetaDataServiceHelper.GetFormMetaData(this.Context, "MOB_ShoppingCartData");
                }
                return _shoppingCartDataMetadata;
            }
        }
        private FormMetadata _shoppingCartDataMetadata;

        public override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Rows must exist and be marked selected before the totals are computed, so every
            // loaded item counts toward the first totals shown.
            UpdateViewEntity();
            UpdateSelectCountAndCosts();
        }

        public override void ButtonClick(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            int rowIndex;
            // Every case below, including the whole-list actions, runs only when MenuKey parses as
            // an integer; that integer is used as the clicked row's index.
            if (e.MenuKey != null && int.TryParse(e.MenuKey, out rowIndex))
            {
                Entity entity = this.View.BusinessInfo.GetEntity("FMobileListViewEntity");
                DynamicObject srcObj = this.View.Model.GetEntityDataObject(entity, rowIndex);

                switch (e.Key.ToUpper())
                {
                    case "FSELECTALL":
                        this.SelectAllRows(entity);
                        break;
                    case "FDELETE":
                        List<object> ids = new List<object>();
                        bool deleted = false;
                        int entryRowCount = this.View.Model.GetEntryRowCount(entity.Key);
                        // Walks from the last row down, so deleting a row never shifts the indexes
                        // of rows still to be checked.
                        for (int i = entryRowCount - 1; i >= 0; i--)
                        {
                            if (SelectRows.ContainsKey(i) && SelectRows[i])
                            {
                                DynamicObject tmpObj = this.View.Model.GetEntityDataObject(entity, i);
                                if (rowDic.ContainsKey(tmpObj))
                                {
                                    ids.Add(rowDic[tmpObj]["Id"]);
                                    rowDic.Remove(tmpObj);
                                }
                                this.View.Model.DeleteEntryRow(entity.Key, i);
                                deleted = true;
                            }
                        }
                        if (deleted)
                        {
                            // The stored indexes no longer match the rows after a delete. Every
                            // selected row was deleted, so the rows left are all unselected.
                            SelectRows.Clear();//此处为重置SelectRow;
                            // SelectRows is empty at this point, so this clears the grid's
                            // selection.
                            this.View.GetControl<EntryGrid>(entity.Key).SelectRows(SelectRows.Keys.ToArray());
                            UpdateSelectCountAndCosts();
                            this.View.UpdateView(entity.Key);
                        }
                        // Storage delete runs only for rows that had a cart record; a failure is
                        // shown to the user, and the view rows stay deleted.
                        if (!ListUtils.IsEmpty(ids))
                        {
                            try
                            {
                                BusinessDataServiceHelper.Delete(this.Context, this.ShoppingCartDataMetadata.BusinessInfo, ids.ToArray());
                            }
                            catch (Exception ex)
                            {
                                this.View.ShowMessage(ex.ToString());
                            }

                        }
                        break;
                    case "FSUB":
                        // The guard keeps the count at zero or above; at zero, a decrement does
                        // nothing.
                        if (Convert.ToInt32(srcObj["FCount"]) > 0)
                        {
                            srcObj["FCount"] = Convert.ToInt32(srcObj["FCount"]) - 1;
                            this.View.UpdateView(entity.Key);
                            // Like an increment, this changes only the row; UpdateShoppingCartData
                            // copies changed counts into the cart records on submit or close.
                            UpdateSelectCountAndCosts();
                        }
                        break;
                    case "FADD":
                        // No upper bound is applied to the count.
                        srcObj["FCount"] = Convert.ToInt32(srcObj["FCount"]) + 1;
                        this.View.UpdateView(entity.Key);
                        UpdateSelectCountAndCosts();
                        break;
                    case "FSUBMIT":
                        // Saves changed counts first; the message then shows the total for the
                        // selected rows only, formatted with the default decimal format.
                        UpdateShoppingCartData();
                        int allCount = 0;
                        decimal totalCost = 0;
                        GetAllCountAndTotalCost(out allCount, out totalCost);
                        this.View.ShowMessage(string.Format("提交订单,待付款金额：{0}", totalCost));
                        break;
                    case "FDETAIL":
                        MobileShowParameter parameter = new MobileShowParameter();
                        parameter.FormId = "MOB_CommodityDetail";
                        parameter.ParentPageId = this.View.PageId;
                        // Rows with no cart record open the detail form without a primary key.
                        if (rowDic.ContainsKey(srcObj))
                        {
                            parameter.PKey = rowDic[srcObj]["FMaterialId_Id"].ToString();
                        }
                        this.View.ShowForm(parameter);
                        break;
                }
            }
        }

        public override void EntityRowDoubleClick(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.EntityRowClickEventArgs e)
        {
            base.EntityRowDoubleClick(e);
            // e.Row is one-based, so row 1 maps to index 0; a value of 0 or less is ignored.
            int index = e.Row - 1;
            if (index >= 0 && StringUtils.EqualsIgnoreCase(e.Key, "FMobileListViewEntity"))
            {
                // Toggles the row; the first double-click on a row with no entry selects it.
                if (SelectRows.ContainsKey(index))
                { SelectRows[index] = !SelectRows[index]; }
                else
                { SelectRows[index] = true; }
                // Only indexes flagged true are sent to the grid, because toggling can leave false
                // entries in the map.
                this.View.GetControl<EntryGrid>(e.Key).SelectRows(SelectRows.Where(w => w.Value).Select(s => s.Key).ToArray());
                UpdateSelectCountAndCosts();
            }
        }

        public override void BeforeClosed(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.BeforeClosedEventArgs e)
        {
            base.BeforeClosed(e);
            UpdateShoppingCartData();
        }

        private void SelectAllRows(Entity entity)
        {
            DynamicObjectCollection rows = this.View.Model.DataObject[entity.DynamicObjectType.Name] as DynamicObjectCollection;
            if (!ListUtils.IsEmpty(rows))
            {
                var tmpIndexes = this.SelectRows.Where(w => w.Value).Select(s => s.Key).ToList();
                // Acts as a toggle. With 3 rows all selected, everything is cleared. With 2 of 3
                // selected, all 3 become selected.
                if (tmpIndexes.Count() == rows.Count())
                {
                    SelectRows.Clear();
                }
                else
                {
                    int rowIndex = 0;
                    // Rebuilds the map as 0..n-1 all true; rowIndex is incremented once per row by
                    // the key selector.
                    SelectRows = rows.ToDictionary(c => rowIndex++, c => true);
                }
                this.View.GetControl<EntryGrid>(entity.Key).SelectRows(SelectRows.Keys.ToArray());
                this.View.UpdateView(entity.Key);
            }
            // Runs even when the list is empty, so the totals still reset to zero.
            UpdateSelectCountAndCosts();
        }

        private void UpdateSelectCountAndCosts()
        {
            int allCount = 0;
            decimal totalCost = 0;
            GetAllCountAndTotalCost(out allCount, out totalCost);
            // The displayed count and total are set and refreshed separately; FTotal is stored as
            // a two-decimal string, so 33.5 shows as "33.50".
            this.View.Model.SetValue("FAllCount", allCount);
            this.View.UpdateView("FAllCount");
            this.View.Model.SetValue("FTotal", string.Format("{0:f2}", totalCost));
            this.View.UpdateView("FTotal");
        }

        /// <summary>
        /// Sums only the selected rows. Quantities come from the row's FCount, and prices come from
        /// the material attached to the cart record, not from the display price string with its
        /// currency symbol. Example: selected counts 2 and 3 at prices 10 and 4.5 give allCount 5
        /// and totalCost 33.5. A selected row with no cart record adds its quantity but no cost.
        /// </summary>
        private void GetAllCountAndTotalCost(out int allCount, out decimal totalCost)
        {
            decimal tmpTotalCost = 0;
            int tmpAllCount = 0;
            Entity entity = this.View.BusinessInfo.GetEntity("FMobileListViewEntity");
            int entryRowCount = this.View.Model.GetEntryRowCount(entity.Key);
            for (int i = entryRowCount - 1; i >= 0; i--)
            {
                if (SelectRows.ContainsKey(i) && SelectRows[i])
                {
                    DynamicObject tmpObj = this.View.Model.GetEntityDataObject(entity, i);
                    var tmpCount = Convert.ToInt32(tmpObj["FCount"]);
                    if (rowDic.ContainsKey(tmpObj))
                    {
                        DynamicObject srcObj = rowDic[tmpObj];
                        tmpTotalCost += Convert.ToDecimal((srcObj["FMaterialId"] as DynamicObject)["FPrice"]) * tmpCount;
                    }
                    tmpAllCount += tmpCount;
                }
            }
            allCount = tmpAllCount;
            totalCost = tmpTotalCost;
        }

        /// <summary>
        /// 购物车信息实际的更新方法
        /// </summary>
        private void UpdateShoppingCartData()
        {
            if (ListUtils.IsEmpty(rowDic)) return;
            List<DynamicObject> updObjs = new List<DynamicObject>();
            foreach (var item in rowDic)
            {
                // Only rows edited in the view with a count differing from the record are copied
                // back; all changed records are saved together in one call.
                if (item.Key.DataEntityState.DataEntityDirty && item.Value["FCount"] != item.Key["FCount"])
                {
                    item.Value["FCount"] = item.Key["FCount"];
                    updObjs.Add(item.Value);
                }
            }
            if (!ListUtils.IsEmpty(updObjs))
            {
                BusinessDataServiceHelper.Save(this.Context, updObjs.ToArray());
            }
        }

        private void UpdateViewEntity()
        {
            // Loads the cart records whose FModifierId is the current user.
            var filter = OQLFilter.CreateHeadEntityFilter(string.Format("FModifierId = {0}", this.Context.UserId));
            var tmpObjs = BusinessDataServiceHelper.Load(this.Context, "MOB_ShoppingCartData", null, filter);
            List<MobileFormatCondition> formatConditions = new List<MobileFormatCondition>();
            Entity entry = this.View.BusinessInfo.GetEntity("FMobileListViewEntity");
            // Clears the existing rows and the row-to-record map before refilling, so repeated
            // calls do not duplicate rows.
            this.View.Model.DeleteEntryData(entry.Key);
            this.rowDic.Clear();
            if (!ListUtils.IsEmpty(tmpObjs))
            {
                this.Model.BeginIniti();
                int entryRowCount = 0;
                foreach (var item in tmpObjs)
                {
                    // The new row is read back by index right after creation, which relies on each
                    // new row being appended at the end.
                    this.View.Model.CreateNewEntryRow(entry.Key);
                    // Each material is loaded separately and attached to the cart record, which is
                    // where GetAllCountAndTotalCost later reads the price.
                    var tmpMaterialObj = BusinessDataServiceHelper.LoadSingle(this.Context, item["FMaterialId_Id"], this.MaterialMetadata.BusinessInfo, null);
                    item["FMaterialId"] = tmpMaterialObj;
                    var data = this.View.Model.DataObject[entry.DynamicObjectType.Name] as DynamicObjectCollection;
                    data[entryRowCount]["FName"] = tmpMaterialObj["Name"].ToString();
                    string tmpPrice = tmpMaterialObj["FPrice"].ToString();
                    // If the price parses, it is shown with two decimals, so 12.5 becomes "12.50";
                    // otherwise the raw text is kept. The currency symbol is prepended when a
                    // currency is set.
                    if (float.TryParse(tmpPrice, out float floatValue))
                    {
                        tmpPrice = string.Format("{0:f2}", floatValue);
                    }
                    data[entryRowCount]["FPrice"] = (tmpMaterialObj["FCurrency"] == null ? "" : (tmpMaterialObj["FCurrency"] as DynamicObject)["Sysmbol"].ToString()) + tmpPrice;
                    data[entryRowCount]["FCount"] = item["FCount"];
                    rowDic[data[entryRowCount]] = item;
                    // Every loaded row starts out selected.
                    SelectRows[entryRowCount] = true;
                    entryRowCount++;
                    object tmpImage = tmpMaterialObj["FPictureName"];
                    if (tmpImage != null)
                    {
                        // Row is taken after entryRowCount is incremented, so the first row's
                        // image format uses Row 1.
                        var filename = getFileName(tmpMaterialObj, tmpImage);
                        formatConditions.Add(new MobileFormatCondition()
                        {
                            Key = "FImg",
                            ImageKey = getImagePath(filename, tmpImage),
                            Row = entryRowCount,
                        });
                    }
                }
                this.Model.EndIniti();
                this.View.GetControl<MobileListViewControl>(entry.Key).setFormat(formatConditions);
                // The grid selection is pushed only after EndIniti, once all rows exist.
                this.View.GetControl<EntryGrid>(entry.Key).SelectRows(SelectRows.Where(w => w.Value).Select(s => s.Key).ToArray());
            }
            this.View.UpdateView(entry.Key);
        }

        /// <summary>
        /// A string picture is treated as a file name under the template pictures folder. A byte
        /// picture gets a name built from the material Id and a hex hash of its bytes, such as
        /// pic{Id}_A1-B2-….jpg, so identical bytes produce the same name.
        /// </summary>
        private string getFileName(DynamicObject obj, object image)
        {
            if (image is string)
            {
                return "../TemplateFiles/pictures/" + image;
            }
            // If hashing throws, the catch keeps this hash-code string as the name part.
            string strHash = image.GetHashCode().ToString();//随机文件名 防止相同Id覆盖
            try
            {
                using (HashAlgorithm hashAlgorithm = HashAlgorithm.Create())
                {
                    using (MemoryStream ms = new MemoryStream(image as byte[]))
                    {
                        byte[] output = hashAlgorithm.ComputeHash(ms);
                        strHash = BitConverter.ToString(output);
                    }
                }
            }
            catch
            {

            }
            return string.Format("pic{0}_{1}.jpg", obj["Id"], strHash);
        }

        /// <summary>
        /// Byte pictures are written under images/mobile only when no file with that name exists
        /// yet, so the same picture is reused across loads. Both branches return the bare file
        /// name, not the physical path.
        /// </summary>
        private string getImagePath(string filename, object image)
        {
            if (image is string)
            {
                return filename;
            }
            string pictureAbsolutePath = PathUtils.GetPhysicalPath(@"images/mobile", filename);
            if (!File.Exists(pictureAbsolutePath))
            {
                File.WriteAllBytes(pictureAbsolutePath, image as byte[]);

            }
            return filename;
        }
    }
}
