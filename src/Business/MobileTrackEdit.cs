/*
 * Builds a mobile page that lists the bills linked to one source bill, either upward or downward,
 * one linked form at a time. OnInitialize reads formId, fid and lookupType from the open
 * parameters and has MobileTrackService build the track. AfterBindData picks the service's
 * UpLookupNodeDict or DownLookupNodeDict, and InitPageInfo loads the cards of the first form,
 * fills the form combo and sets the tips area. Changing the combo resets BillNodes and
 * BillFirstNode and reloads the cards, which are sent as JSON to a client script method. Field
 * permissions, form names, loaded rows and CvpMkHelper instances are cached per form, and a
 * counter of changed values decides whether the tips area is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Business.Bill.Service.MobileService;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata.EntityElement;
using System.Collections.Concurrent;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.BusinessEntity.BillTrack;
using Kingdee.BOS.Model.DynamicForm;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Core.Cvp.Mk;
using Kingdee.BOS.Web.Utils;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    /// <summary>
    ///  移动上下查
    /// </summary>
    [Description("移动上下查")]
    [HotUpdate]
    public class MobileTrackEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Combo field that lists the linked forms; DataChanged reacts only to this key, by calling
        /// ChangeBillType with the selected form id.
        /// </summary>
        private const string FBILLTYPESELECTKEY = "FBILLTYPESELECT";
        /// <summary>
        /// Sent as kdid with every card list so the client script knows which layout to fill.
        /// </summary>
        private const string FBILLLISTLAYOUTLKEY = "FBILLLISTLAYOUT";
        /// <summary>
        /// Form id of the mobile form configuration; it is both the form loaded in
        /// GetMobileFormConfig and the value required in that query's FFORMID filter.
        /// </summary>
        private const string CFGFORMIDKEY = "BAS_MobileFormConfig";
        private const string CFGMOBILEFORMCONFIGENTRYKEY = "BAS_MobileFormConfigEntry";
        /// <summary>
        /// Property names read from the configuration rows; FFIELDKEY gives the field key that is
        /// shown on a card.
        /// </summary>
        private const string CFGFIELDKEY = "FFIELDKEY";
        private const string CFGISHEADFIELDKEY = "FISHEADFIELD";
        private const string CFGISHEADFIELDATTRKEY = "IsHeadField";
        private const string CFGHEADKEYFIELDKEY = "FHEADKEYFIELD";
        /// <summary>
        /// Keys of the labels and layout that make up the tips area handled in LabelClick and
        /// ShowMkTipsArea.
        /// </summary>
        public const string FMKCTLKEY = "FMKCTL";
        public const string FMKTIPSCLOSEKEY = "FMKTIPSCLOSE";
        public const string FMKFLOWLAYOUTKEY = "FMKFLOWLAYOUT";
        public const string FMKTIPSKEY = "FMKTIPS";

        private string _formId = string.Empty;
        private string _fid = string.Empty;

        /// <summary>
        /// Nullable; if the open parameter is missing or of another type, AfterBindData matches
        /// neither case and the page stays empty.
        /// </summary>
        private ViewLinkDataParameter.Enum_LookUpType? _lookupType;

        private MobileTrackService _trackService;
        /// <summary>
        /// Nodes of the form currently selected in the combo; null when that form has no entry in
        /// LookupNodeDict.
        /// </summary>
        protected List<RouteTreeNodeWithTableDefine> BillNodes;
        protected RouteTreeNodeWithTableDefine BillFirstNode;
        /// <summary>
        /// Upper bound on the number of fields on one card, applied both to the configured keys and
        /// to the final key list.
        /// </summary>
        protected int FieldCount = 6;
        /// <summary>
        /// Rows loaded per form id by LoadBillList, stored even when the load returns null;
        /// SetBillTypeCombo reads it to count rows without querying again.
        /// </summary>
        protected ConcurrentDictionary<string, DynamicObject[]> LookupDataDict = new ConcurrentDictionary<string, DynamicObject[]>();

        /// <summary>
        /// Form id to route nodes, taken over from the service's up or down dictionary in
        /// InitPageInfo.
        /// </summary>
        protected ConcurrentDictionary<string, List<RouteTreeNodeWithTableDefine>> LookupNodeDict;

        /// <summary>
        /// Form ids already added to the combo, mapped to their names; a second group whose first
        /// node has the same form id adds no further item.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _lookupFormTypeDict = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Field permission results keyed by form id, or by form id and main organisation id,
        /// filled on first use in AddDataToCards.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<FieldAuthResult>> _formFieldAuthDict = new ConcurrentDictionary<string, List<FieldAuthResult>>();
        protected string FormId
        {
            get { return _formId; }
        }

        protected string Fid
        {
            get { return _fid; }
        }

        protected ViewLinkDataParameter.Enum_LookUpType? LookupType
        {
            get { return _lookupType; }
        }

        protected MobileTrackService TrackService
        {
            get { return _trackService; }
        }

        /// <summary>
        /// Set once in OnInitialize; LoadHtmlTemplate applies an extra page class name when it is
        /// true.
        /// </summary>
        protected bool IsNewClient { get; private set; }

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // The service has to exist before GetTrackListByPkValue runs, because that method
            // returns without doing anything while TrackService is null.
            IsNewClient = MobileServiceHelper.IsNewClient();
            _trackService = new MobileTrackService(View);
            _formId = Convert.ToString(View.OpenParameter.GetCustomParameter("formId"));
            _fid = Convert.ToString(View.OpenParameter.GetCustomParameter("fid"));
            // The as cast yields null when the parameter is absent or not the lookup enum.
            _lookupType = View.OpenParameter.GetCustomParameter("lookupType") as ViewLinkDataParameter.Enum_LookUpType?;
            GetTrackListByPkValue(_formId, _fid);
        }

        /// <summary>
        /// 创建数据后
        /// </summary>
        /// <param name="e">事件参数</param>
        public override void AfterCreateNewData(EventArgs e)
        {
            // Only the HTML template is loaded here; cards and combo items are filled later in
            // AfterBindData, once the track nodes are known.
            base.AfterCreateNewData(e);
            // 1.加载HTML模板
            LoadHtmlTemplate();
        }

        /// <summary>
        /// 数据绑定完成后
        /// </summary>
        /// <param name="e">事件参数</param>
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            // Without nodes the track produced nothing, so neither the card list nor the combo is
            // filled.
            if (TrackService == null || TrackService.Nodes == null)
            {
                return;
            }
            switch (_lookupType)
            {
                case ViewLinkDataParameter.Enum_LookUpType.UpLookup: //上查
                    InitPageInfo(TrackService.UpLookupNodeDict);
                    break;
                case ViewLinkDataParameter.Enum_LookUpType.DownLookup://下查
                    InitPageInfo(TrackService.DownLookupNodeDict);
                    break;
            }
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);
            if (e.Field == null)
            {
                return;
            }
            switch (e.Field.Key)
            {
                case FBILLTYPESELECTKEY:
                    ChangeBillType(Convert.ToString(e.NewValue));
                    break;
            }
        }

        public override void AfterMobileClientRequest(MobileClientRequestEventArgs e)
        {
            base.AfterMobileClientRequest(e);
            switch (e.Key)
            {
                // The client sends the card's billId as e.Value, which ShowBillForm passes on
                // together with the selected form id.
                case "cardClick":
                    ShowBillForm(e);
                    break;
                default:
                    break;
            }
        }

        public override void LabelClick(Kingdee.BOS.Mobile.PlugIn.Args.LabelClickEventArgs e)
        {
            base.LabelClick(e);
            switch (e.Key)
            {
                case FMKCTLKEY:
                    {
                        // Clearing this flag makes ShowMkValue return unchanged every value whose
                        // helper reports IsShowMskData, so the reloaded cards show those values as
                        // they are. _cvpMkCount is not reset here.
                        _isShowMkValue = false;
                        LoadBillList();
                        ShowMkTipsArea();
                        View.GetControl(FMKTIPSKEY).SetValue(ResManager.LoadKDString("已显示您可以明文查看的所有数据", "002406030043067", SubSystemType.MOBILE));
                        View.GetControl(FMKTIPSCLOSEKEY).Visible = true;
                        View.GetControl(FMKCTLKEY).Visible = false;
                    }
                    break;
                case FMKTIPSCLOSEKEY:
                    {
                        // Once this flag is false GetMkTipsVisible stays false for the rest of the
                        // page's life.
                        _isShowMKTips = false;
                        View.GetControl(FMKFLOWLAYOUTKEY).Visible = GetMkTipsVisible();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Virtual hook; the shown code only forwards to the service, which keeps the resulting
        /// nodes for AfterBindData.
        /// </summary>
        protected virtual void GetTrackListByPkValue(string formId, string fid)
        {
            if (TrackService == null)
            {
                return;
            }
            TrackService.GetTrackListByPkValue(formId, fid);
        }

        protected virtual void LoadHtmlTemplate()
        {
            // The bottom menu gets its own class names; new clients receive a further active page
            // class before the track template fragment is added.
            View.SetActivePageClassName("kd-mob-track-wrap");
            View.SetControlCustomProperty("FTABMENUFIELD", "className", "kd-mob-xwf-bottom-menu-wrap kd-billd-bottom-menu");
            if (IsNewClient)
            {
                View.SetActivePageClassName("kd-xmob-view");
            }

            View.AddHtmlFragments("../mobile/template/mob/mob_trackTpl.html", "");
        }

        protected virtual void ChangeBillType(string key)
        {
            // Nodes must be switched before LoadBillList reads BillNodes, and the tips area is
            // refreshed last so it sees the count updated while building the cards.
            InitNodeInfo(key);
            LoadBillList();
            ShowMkTipsArea();
        }

        protected virtual void LoadBillList()
        {
            // Every path ends in LoadBillListInPage; when nodes, form id, list permission,
            // metadata or data are missing, an empty array is sent so the client clears the list.
            var cards = new JSONArray();
            var firstFormId = TrackService.GetNodeFormId(BillFirstNode);
            if (BillNodes == null || BillNodes.Count == 0 || firstFormId.IsEmpty() || !TrackService.CheckListViewPermission(firstFormId))
            {
                LoadBillListInPage(cards);
                return;
            }
            // Entry ids of all nodes of the selected form restrict the load to the linked rows.
            var entryIds = GetEntryIds();
            var formMetadata = TrackService.GetFormMetadata(firstFormId);
            if (formMetadata == null)
            {
                LoadBillListInPage(cards);
                return;
            }
            var businessInfo = formMetadata.BusinessInfo;
            //查询指定单据上配置的展示字段
            var configFieldKeys = GetMobileFormConfigFieldKeys(firstFormId);
            //根据表单元数据获取需要查询的字段（优先取上面根据配置查询的字段,其次首个带编码的字段，然后首个单据日期字段）
            var fieldKeys = GetFieldKeys(businessInfo, firstFormId, configFieldKeys);
            //指定数据包含的实体,当前单据没有对应的单据体数据时将会带出非单据体实体
            var includeEntitys = MobileBillService.GetQuerySubBusinessInfo(formMetadata, fieldKeys);
            // The result is cached under the first node's form id even when null, so
            // SetBillTypeCombo later counts zero rows for it.
            var billDatas = TrackService.GetBillDataByEntity(businessInfo, BillFirstNode.TableDefine.EntityKey, entryIds, includeEntitys);
            LookupDataDict[BillFirstNode.TableDefine.FormId] = billDatas;
            if (billDatas == null)
            {
                LoadBillListInPage(cards);
                return;
            }
            foreach (var billData in billDatas)
            {
                AddDataToCards(formMetadata, includeEntitys, billData, fieldKeys, cards);
            }
            LoadBillListInPage(cards);
        }

        /// <summary>
        /// Builds one card {billId, row:[{text}...]} per bill. metadata is the full form metadata
        /// while businessInfo is the reduced info covering only the queried entities, so the
        /// primary key and fields are resolved against the reduced info. Rows without the primary
        /// key property produce no card.
        /// </summary>
        private void AddDataToCards(FormMetadata metadata, BusinessInfo businessInfo, DynamicObject billData, List<string> fieldKeys, JSONArray cards)
        {
            List<FieldAuthResult> fieldAuthResults;
            var form = businessInfo.GetForm();
            var formId = form.Id;
            // Field permissions follow the bill's main organisation, so they are worked out once per
            // form and organisation and reused for every later card of that pair.
            var mainOrgField = metadata.BusinessInfo.MainOrgField;
            // Example: form F1 whose main organisation object holds 100 at index 0 gives key
            // "F1|100"; a form without a main organisation field, or data without that property,
            // uses just "F1".
            var authKey = mainOrgField != null && DynamicObjectUtils.Contains(billData, mainOrgField.PropertyName)
                ? formId + "|" + Convert.ToString((billData[mainOrgField.PropertyName] as DynamicObject)?[0]) : formId;
            if (!_formFieldAuthDict.TryGetValue(authKey, out fieldAuthResults))
            {
                fieldAuthResults = MobileBillService.GetFieldAuthResultsByMainOrgField(this.Context, metadata, billData);
                _formFieldAuthDict[authKey] = fieldAuthResults;
            }

            var dynamicObjectType = businessInfo.GetDynamicObjectType();
            var pkFiledName = form.PkFieldName;
            var pkName = dynamicObjectType.PrimaryKey.Name;
            // Such rows are skipped silently, so the card count can be lower than the number of
            // loaded rows.
            if (!DynamicObjectUtils.Contains(billData, pkName))
            {
                return;
            }
            var dataModel = new DynamicFormModel();
            dataModel.SetContext(this.Context, businessInfo, new FormServiceProvider());
            dataModel.DataObject = billData;
            var card = new JSONObject();
            var pkValue = Convert.ToString(billData[pkName]);
            card["billId"] = pkValue;
            var row = new JSONArray();
            card["row"] = row;
            string billNoFieldKey = string.Empty;
            var billNoField = businessInfo.GetBillNoField();
            if (billNoField != null)
            {
                billNoFieldKey = billNoField.Key ?? string.Empty;
            }

            // Keys are skipped when they name the primary key field, are unknown to the reduced
            // info, are hidden in the standard edition, or are image or file fields.
            for (var i = 0; i < fieldKeys.Count; i++)
            {
                var fieldKey = fieldKeys[i];
                if (fieldKey.EqualsIgnoreCase(pkFiledName))
                {
                    continue;
                }
                var field = dataModel.BusinessInfo.GetField(fieldKey);
                if (field == null)
                {
                    continue;
                }
                if (!field.IsVisible4StandardEdition(this.Context))
                {
                    continue;
                }
                if (MobileBillService.IsImgOrFileField(field))
                {
                    continue;
                }

                var item = new JSONObject();
                // A field without permission is still listed, with its name and *** in place of
                // the value.
                if (!MobileBillService.IsFieldAllow(fieldAuthResults, fieldKey))
                {
                    item["text"] = field.Name + ": ***";
                    row.Add(item);
                    continue;
                }
                var dataObj = billData;
                // Fields outside the first entity are read from row 0 of their own entity
                // collection, so one entry row at most contributes to a card.
                if (field.Entity.Key != dataModel.BusinessInfo.Entrys[0].Key)
                {
                    dataObj = field.Entity.DynamicProperty.GetValue<DynamicObjectCollection>(billData)[0];
                }
                var fieldValue = MobileFieldValueUitils.GetValue(metadata, dataModel, field.Key, dataObj, 0, this.View);
                fieldValue = ShowMkValue(formId, fieldValue, field.Key);
                // The bill number is shown without its label only when it is the first key, which
                // GetFieldKeys arranges whenever the form has a bill number field.
                if (i == 0 && StringUtils.EqualsIgnoreCase(billNoFieldKey, field.Key))
                {
                    item["text"] = fieldValue;
                }
                else
                {
                    item["text"] = field.Name + ": " + fieldValue;
                }
                row.Add(item);
            }
            cards.Add(card);
        }

        /// <summary>
        /// Returns distinct positive entry ids of the current nodes; null when there are no nodes
        /// and an empty list when no node carries an entry id.
        /// </summary>
        protected List<long> GetEntryIds()
        {
            if (BillNodes == null)
            {
                return null;
            }
            var entryIds = BillNodes.Where(item => item.RouteTreeNode != null && item.RouteTreeNode.Id != null && item.RouteTreeNode.Id.EId > 0).Select(item => item.RouteTreeNode.Id.EId).Distinct().ToList();
            return entryIds;
        }

        /// <summary>
        /// Loads configuration rows whose FBILLType equals formId, with single quotes doubled
        /// inside the literal, and whose FFORMID is the configuration form; only the first row is
        /// returned, or null for an empty form id or no match.
        /// </summary>
        protected DynamicObject GetMobileFormConfig(Context ctx, string formId)
        {
            if (ctx == null || formId.IsEmpty())
            {
                return null;
            }
            var filter = new OQLFilter();
            var numFilterItem = new OQLFilterHeadEntityItem()
            {
                EntityKey = "BillHead",
                FilterString = "FBILLType='" + formId.Replace("'", "''") + "'",
            };
            filter.Add(numFilterItem);
            var permissionControlIdFilter = new OQLFilterHeadEntityItem
            {
                EntityKey = "BillHead",
                FilterString = "FFORMID='" + CFGFORMIDKEY + "'",
            };
            filter.Add(permissionControlIdFilter);
            var selector = new List<SelectorItemInfo>() { new SelectorItemInfo(CFGFIELDKEY), new SelectorItemInfo(CFGISHEADFIELDKEY), new SelectorItemInfo(CFGHEADKEYFIELDKEY) };
            var drs = BusinessDataServiceHelper.Load(ctx, CFGFORMIDKEY, selector, filter);
            if (drs == null || drs.Length < 1)
            {
                return null;
            }
            var feature = drs.FirstOrDefault();
            return feature;
        }

        protected List<string> GetMobileFormConfigFieldKeys(DynamicObject mobileFormConfig)
        {
            if (mobileFormConfig == null || !mobileFormConfig.Contains(CFGMOBILEFORMCONFIGENTRYKEY))
            {
                return null;
            }
            var mobileFormConfigEntry = mobileFormConfig[CFGMOBILEFORMCONFIGENTRYKEY] as DynamicObjectCollection;
            if (mobileFormConfigEntry == null || mobileFormConfigEntry.Count == 0)
            {
                return null;
            }
            // A row counts only when both flags hold a boxed true; the order of the rows is kept
            // and at most FieldCount keys are taken.
            var fieldKeys = mobileFormConfigEntry.Where(item => true.Equals(item[CFGISHEADFIELDATTRKEY]) && true.Equals(item[CFGHEADKEYFIELDKEY])).Select(item => Convert.ToString(item[CFGFIELDKEY])).Take(FieldCount).ToList();
            return fieldKeys;
        }

        protected List<string> GetMobileFormConfigFieldKeys(string formId)
        {
            // Stays null when no configuration exists, which GetFieldKeys treats as no
            // configuration and falls back to the creation date field.
            List<string> fieldKeys = null;
            var mobileFormConfig = GetMobileFormConfig(this.Context, formId);
            if (mobileFormConfig != null)
            {
                fieldKeys = GetMobileFormConfigFieldKeys(mobileFormConfig);
            }
            return fieldKeys;
        }

        protected virtual void InitNodeInfo(string key)
        {
            // Both are cleared first, so an unknown key leaves no nodes and LoadBillList sends an
            // empty list.
            BillFirstNode = null;
            BillNodes = null;

            if (LookupNodeDict == null)
            {
                return;
            }

            if (!LookupNodeDict.TryGetValue(key, out BillNodes))
            {
                return;
            }

            BillFirstNode = TrackService.GetFirstNode(BillNodes);
        }

        protected virtual void LoadBillListInPage(JSONArray cards = null)
        {
            var data = new JSONObject();
            data["kdid"] = FBILLLISTLAYOUTLKEY;
            data["list"] = cards;
            // The data object carries the target layout key and the card array; cards may be null
            // when the parameter is omitted.
            View.InvokeMobileClientJsMethod("MOB_TrackTpl.loadbillCards", data);
        }

        /// <summary>
        ///     获取单据列表数据（这些配置从单据的缓存元数据获取，单据远端使用需要这样处理）
        /// </summary>
        /// <param name="businessInfo">元数据</param>
        /// <param name="pkValues">主键</param>
        /// <param name="fieldKeys">字段</param>
        /// <returns>单据列表数据</returns>
        protected virtual DynamicObject[] GetBillDatas(BusinessInfo businessInfo, object[] pkValues, List<string> fieldKeys)
        {
            // With an empty key list the bill number and the first CreateDateField key are added
            // to the caller's own list, so that list is changed as well; rows are then loaded by
            // primary key through a sub business info limited to those keys.
            if (businessInfo == null || pkValues == null || pkValues.Length == 0)
            {
                return null;
            }
            if (fieldKeys == null)
            {
                fieldKeys = new List<string>();
            }
            if (fieldKeys.Count == 0)
            {
                var billNoField = businessInfo.GetBillNoField();
                if (billNoField != null)
                {
                    fieldKeys.Add(businessInfo.GetBillNoField().Key);
                }
                var fields = businessInfo.GetFieldList();
                var dateField = fields == null ? null : fields.FirstOrDefault(filed => filed is CreateDateField);
                if (dateField != null)
                {
                    fieldKeys.Add(dateField.Key);
                }
            }

            var businessSubInfo = businessInfo.GetSubBusinessInfo(fieldKeys);
            var billDatas = BusinessDataServiceHelper.Load(Context, pkValues, businessSubInfo.GetDynamicObjectType());
            return billDatas;
        }

        protected virtual List<string> GetFieldKeys(BusinessInfo businessInfo, string formId, List<string> configFieldKeys)
        {
            // Example: bill number FBillNo with configuration [FDate, FBillNo, FCust] gives
            // [FBillNo, FDate, FBillNo, FCust], and Distinct reduces it to [FBillNo, FDate, FCust]
            // before Take(FieldCount); without configuration the result is FBillNo plus the first
            // creation date field, if any.
            var fieldKeys = new List<string>();
            if (formId.IsEmpty() || businessInfo == null)
            {
                return fieldKeys;
            }
            var billNoField = businessInfo.GetBillNoField();
            if (billNoField != null)
            {
                fieldKeys.Add(billNoField.Key);
            }
            if (configFieldKeys == null || configFieldKeys.Count == 0)
            {
                var fields = businessInfo.GetFieldList();
                var dateField = fields != null ? fields.FirstOrDefault(filed => filed is CreateDateField) : null;
                if (dateField != null)
                {
                    fieldKeys.Add(dateField.Key);
                }
            }
            else
            {
                fieldKeys.AddRange(configFieldKeys);
            }

            fieldKeys = fieldKeys.Distinct().Take(FieldCount).ToList();
            return fieldKeys;
        }

        #region 初值化页面信息(after binddata)

        /// <summary>
        ///     初始化页面信息（界面数据设置/事件加载及绑定）
        /// </summary>
        /// <param name="lookupNodeDict"></param>
        protected virtual void InitPageInfo(ConcurrentDictionary<string, List<RouteTreeNodeWithTableDefine>> lookupNodeDict)
        {
            if (lookupNodeDict == null)
            {
                return;
            }
            // ConcurrentDictionary enumeration order is unspecified, so the group shown first is
            // whichever one the enumeration yields first.
            LookupNodeDict = lookupNodeDict;
            BillNodes = lookupNodeDict.FirstOrDefault().Value; // 显示首个单据
            BillFirstNode = TrackService.GetFirstNode(BillNodes); // 显示首个单据
            // Cards are loaded before the combo is filled so the first form's count comes from the
            // cached rows, and the tips area is set last, after ShowMkValue has counted changed
            // values.
            LoadBillList();
            SetBillTypeCombo(lookupNodeDict);
            ShowMkTipsArea();
        }

        /// <summary>
        ///     设置下拉框选项
        /// </summary>
        /// <param name="lookupNodeDict"></param>
        protected virtual void SetBillTypeCombo(ConcurrentDictionary<string, List<RouteTreeNodeWithTableDefine>> lookupNodeDict)
        {
            // Adds one item per distinct first-node form id, with the caption "name (count)", e.g.
            // a form named Order with three rows shows "Order (3)". The count comes from
            // LookupDataDict when that form was loaded, otherwise from the service.
            ComboFieldEditor comboBillType = View.GetControl<ComboFieldEditor>(FBILLTYPESELECTKEY);
            var items = new List<EnumItem>();
            foreach (KeyValuePair<string, List<RouteTreeNodeWithTableDefine>> item in lookupNodeDict)
            {
                if (item.Value != null)
                {
                    var routeTreeNodes = item.Value;
                    var node = TrackService.GetFirstNode(routeTreeNodes);
                    string formName = String.Empty;
                    if (node != null && !_lookupFormTypeDict.TryGetValue(node.TableDefine.FormId, out formName))
                    {
                        var enumItem = new EnumItem(new DynamicObject(EnumItem.EnumItemType));
                        enumItem.EnumId = node.TableDefine.FormId;
                        enumItem.Value = node.TableDefine.FormId;
                        formName = GetFormName(node);
                        // The node list is fetched again by form id; if that key is missing the
                        // out parameter becomes null before it is passed to the count query.
                        LookupNodeDict.TryGetValue(node.TableDefine.FormId, out routeTreeNodes);
                        DynamicObject[] dynamicObjects;
                        int rootCount;
                        if (LookupDataDict.TryGetValue(node.TableDefine.FormId, out dynamicObjects))
                        {
                            rootCount = dynamicObjects == null ? 0 : dynamicObjects.Length;
                        }
                        else
                        {
                            rootCount = TrackService.GetNodeBillDataCount(node.TableDefine.FormId, node.TableDefine.EntityKey, routeTreeNodes);
                        }
                        var caption = String.Format("{0} ({1})", formName, rootCount);
                        enumItem.Caption = new LocaleValue(caption);
                        items.Add(enumItem);
                        _lookupFormTypeDict[node.TableDefine.FormId] = formName;
                    }
                }
            }
            comboBillType.SetComboItems(items);
            var firstFormId = TrackService.GetNodeFormId(BillFirstNode);
            // The combo value is set to the form whose cards are already shown, so the selection
            // matches the list.
            Model.SetValue(FBILLTYPESELECTKEY, firstFormId);
            View.UpdateView(FBILLTYPESELECTKEY);
        }

        protected string GetFormName(RouteTreeNodeWithTableDefine node)
        {
            // Returns an empty name when the node, its table definition, the business info or the
            // form is missing.
            var formId = node == null || node.TableDefine == null ? string.Empty : node.TableDefine.FormId;
            var businessInfo = TrackService.LoadBusinessInfo(formId);
            if (businessInfo == null)
            {
                return string.Empty;
            }
            var form = businessInfo.GetForm();
            if (form == null)
            {
                return string.Empty;
            }
            return form.Name;
        }

        protected virtual void ShowBillForm(MobileClientRequestEventArgs e)
        {
            // The bill is opened in the form currently selected, using the clicked card's billId.
            var firstFormId = TrackService.GetNodeFormId(BillFirstNode);
            TrackService.ShowBillForm(firstFormId,  Convert.ToString(e.Value));
        }
        #endregion

        #region 智能CVP显示

        private void ShowMkTipsArea()
        {
            // The close label is shown only after FMKCTL has been clicked and the flag has been
            // cleared; the whole layout also needs GetMkTipsVisible.
            View.GetControl(FMKTIPSCLOSEKEY).Visible = !_isShowMkValue;
            View.GetControl(FMKFLOWLAYOUTKEY).Visible = GetMkTipsVisible();
        }

        private long _cvpMkCount;

        private readonly ConcurrentDictionary<string, CvpMkHelper> _cvpMkDict = new ConcurrentDictionary<string, CvpMkHelper>();

        /// <summary>
        /// One helper per form id is created on first use and reused; a null form id gives null,
        /// which makes ShowMkValue return its input.
        /// </summary>
        protected CvpMkHelper GetCvpMkHelper(string formId)
        {
            if (formId == null)
            {
                return null;
            }
            CvpMkHelper cvpMkHelper;
            if (_cvpMkDict.TryGetValue(formId, out cvpMkHelper))
            {
                return cvpMkHelper;
            }
            cvpMkHelper = new CvpMkHelper(this.Context, formId);
            _cvpMkDict[formId] = cvpMkHelper;
            return cvpMkHelper;
        }

        protected object ShowMkValue(string formId, object inputData, string fieldKey, CvpMkShowType showType = CvpMkShowType.OutMk)
        {
            var cvpMkHelper = GetCvpMkHelper(formId);
            // The input is returned unchanged when there is no helper, the input is empty, the
            // field needs no processing, or FMKCTL has been clicked and the helper reports
            // IsShowMskData for this field.
            if (cvpMkHelper == null || inputData.IsNullOrEmpty() || (!_isShowMkValue && cvpMkHelper.IsShowMskData(fieldKey, showType)) || !cvpMkHelper.IsNeedMk(fieldKey, showType))
            {
                return inputData;
            }
            var value = cvpMkHelper.GetMkValue(inputData, fieldKey, showType);
            // Only values that GetMkValue actually changed are counted; this count is what makes
            // the tips area visible.
            if (!inputData.Equals(value))
            {
                _cvpMkCount++;
            }
            return value;
        }

        #region 是否显示mk tips信息

        public bool GetMkTipsVisible()
        {
            // Requires that the tips were not closed and that at least one shown value was changed
            // since the page opened.
            return _isShowMKTips && _cvpMkCount > 0;
        }
        #endregion

        /// <summary>
        /// Both flags start true, so values are processed and tips may show until the user clicks
        /// FMKCTL or FMKTIPSCLOSE.
        /// </summary>
        private bool _isShowMkValue = true;
        private bool _isShowMKTips = true;
        #endregion
    }
}
