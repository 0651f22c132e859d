/*
 * Builds a mobile popup for editing the flexible properties of one entry row of a parent view.
 * When the form opens, it reads the row list, the flex group field appearance and the row index
 * from open parameters. It then adds one field and appearance to this form's business and layout
 * metadata for each listed property that the group's layout contains, and places those controls in
 * the "FDetail" container. Each edit is written straight to the parent view's row as a
 * "$$group__property" field, after which the parent's flex field is refreshed. Helper methods walk
 * data entities to decide whether a flex value is empty, find or save its flex data record, and
 * write the record id back onto the referencing property. OnSetLayoutInfo uses _lstAppearance, so
 * it depends on OnSetBusinessInfo having filled it first.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    [HotUpdate]
    /// <summary>
    /// 移动端扩展属性编辑
    /// </summary>
    public partial class FlexTextFieldEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Stays -1 until OnSetBusinessInfo reads "__rowIndex". It is the parent entry row that
        /// edits are written to and that the emptiness check reads the flex group from.
        /// </summary>
        int _rowIndex = -1;     //单据体行
        string _flexFieldKey = "";      //扩展属性Key
        string _flexGroupId = "";       //扩展属性组ID
        string _flexGroupMasterId = "";    //扩展属性组-组织ID
        /// <summary>
        /// The form id passed to FlexServiceHelper.GetFlexDataId when FillFlexFieldPKValue looks up
        /// an existing flex data record.
        /// </summary>
        string _flexDataFormId = "";    //扩展属性组-基础资料表单ID

        string _flexFilter = "";
        /// <summary>
        /// Used with _flexFieldKey in FillFlexFieldPKValue: a walked flex property is handled only
        /// when its complex type name matches this value and its field key matches _flexFieldKey,
        /// both ignoring case.
        /// </summary>
        string _flexCpxTypeName = "";
        #region MyDefinition

        /// <summary>
        /// 指定的业务对象信息
        /// </summary>
        private BusinessInfo _myBusinessInfo = null;

        /// <summary>
        /// 指定的布局信息
        /// </summary>
        private LayoutInfo _myLayoutInfo = null;

        /// <summary>
        /// 所有外观
        /// </summary>
        private List<FieldAppearance> _lstAppearance = null;

        /// <summary>
        /// 完整字段
        /// </summary>
        private RelatedFlexGroupFieldAppearance _flexFieldApp = null;

        /// <summary>
        /// 单据体 dynamicobject集合
        /// </summary>
        private List<DynamicObject> _objList = null;

        /// <summary>
        /// 父窗体引用，这里是单据体弹窗
        /// </summary>
        private IDynamicFormView _parentView = null;

        /// <summary>
        /// 拦截自带的插件列表
        /// </summary>
        private List<AbstractDynamicFormPlugIn> _lstPlugIns = null;

        /// <summary>
        /// 是否取消关闭
        /// </summary>
        private bool isCancel = true;

        /// <summary>
        /// 是否开启真正关闭，若要开启真正关闭，必须先开启isRealClose=true;
        /// </summary>
        private bool _isRealClose = false;
        #endregion

        /// <summary>
        /// 接收带过来的子单据体对象
        /// </summary>
        private Object curSubEntityObj;

        #region override
        /// <summary>
        /// 预打开界面
        /// </summary>
        /// <param name="e"></param>
        public override void PreOpenForm(PreOpenFormEventArgs e)
        {
            base.PreOpenForm(e);
            // The caller's plugin list is kept so OnSetBusinessInfo can remove plugins from the
            // parent by type name. It is null when the caller passed none, and that loop skips the
            // null case.
            _lstPlugIns = e.OpenParameter.GetCustomParameter(FormConst.PlugIns) as List<AbstractDynamicFormPlugIn>;
        }
        /// <summary>
        /// 设置业务对象信息,生成指定的业务对象信息
        /// </summary>
        /// <param name="e"></param>
        public override void OnSetBusinessInfo(SetBusinessInfoArgs e)
        {
            // The parent is kept here, where the form opens: FillFlexText and every edit read it.
            _parentView = this.View.ParentFormView;
            _objList = this.View.OpenParameter.GetCustomParameter("__objList") as List<DynamicObject>;
            _flexFieldApp = this.View.OpenParameter.GetCustomParameter("__flexfieldapp") as RelatedFlexGroupFieldAppearance;
            // Convert.ToInt32 turns a missing "__rowIndex" (null) into 0, so a caller that omits
            // it targets the parent's first row.
            _rowIndex = Convert.ToInt32(this.View.OpenParameter.GetCustomParameter("__rowIndex"));
            _myBusinessInfo = (BusinessInfo)ObjectUtils.CreateCopy(this.View.OpenParameter.FormMetaData.BusinessInfo);
            _myLayoutInfo = (LayoutInfo)ObjectUtils.CreateCopy(this.View.OpenParameter.FormMetaData.GetLayoutInfo());
            // CreateFlexFieldAppearance reads _objList and _flexFieldApp, so it must come after
            // the two reads above.
            _lstAppearance = CreateFlexFieldAppearance();
            foreach (var fa in _lstAppearance)
            {
                // Each flex appearance's field is added to the business info before that info is
                // returned as both BusinessInfo and BillBusinessInfo, so the model holds a field
                // for every generated control.
                _myBusinessInfo.Add(fa.Field);
            }
            e.BusinessInfo = _myBusinessInfo;
            e.BillBusinessInfo = _myBusinessInfo;

            //移除自动的扩展属性弹窗编辑插件。基础资料别写
            if (_lstPlugIns != null) {
                foreach (var plugin in _lstPlugIns)
                {
                    // Plugins are matched on their unqualified type name, ignoring case, and
                    // removed from the parent view. Any plugin there with this class's name
                    // therefore stops handling the parent's events.
                    if (StringUtils.EqualsIgnoreCase(plugin.GetType().Name, "FlexTextFieldEdit"))
                    {
                        this.View.ParentFormView.RemovePlugIn(plugin);
                    }
                }
            }
        }
        /// <summary>
        /// 设置布局信息对象，指定布局信息对象的实现路径
        /// </summary>
        /// <param name="e"></param>
        public override void OnSetLayoutInfo(SetLayoutInfoArgs e)
        {
            // myLayout holds only the flex appearances, so the container receives just those
            // controls. _myLayoutInfo, the full layout returned for this view, also receives them.
            LayoutInfo myLayout = new LayoutInfo();
            foreach (var fa in _lstAppearance)
            {
                _myLayoutInfo.Add(fa);
                myLayout.Add(fa);
            }

            e.LayoutInfo = _myLayoutInfo;
            // With no flex appearances, the FDetail container is left as designed.
            if (_lstAppearance.Count > 0)
            {
                var container = this.View.GetControl<Container>("FDetail");
                container.AddControls(myLayout);
            }
        }

        //新建数据后填充扩展属性
        public override void AfterCreateNewData(EventArgs e)
        {
            // Filling waits until the model has created its new data, so the values go into fields
            // the model already holds.
            FillFlexText();
        }

        /// <summary>
        /// 字段值变更时触发
        /// </summary>
        /// <param name="e"></param>
        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);
            //此操作不能放到插件行发生变化地方做，因为如果放在弹窗插件中执行，弹窗关闭后数据会丢失
            foreach (var obj in _objList)
            {
                // Object2String is used here, so a row with no FDataFieldName yields a key that
                // matches no changed field.
                string fieldKey = ObjectUtils.Object2String(obj["FDataFieldName"]);       //扩展属性的Key

                // Only a changed field that is listed in _objList and known to the group's layout
                // is copied to the parent. Every other change still triggers the refresh below.
                if (StringUtils.EqualsIgnoreCase(e.Field.Key, fieldKey) && _flexFieldApp.RelateFlexLayoutInfo.ContainsKey(fieldKey))
                {
                    object ovalue = this.Model.GetValue(fieldKey);
                    // The parent keeps each property as its own entry field. For example, group
                    // key "FGrp" and property "FP1" give "$$FGrp__FP1".
                    string entryFieldkey = string.Format("$${0}__{1}", _flexFieldApp.Key, fieldKey);
                    _parentView.Model.SetValue(entryFieldkey, ovalue, _rowIndex);        //直接修改源数据

                }
            }
            // The refresh runs on every DataChanged, whether or not any property was copied.
            _parentView.UpdateView(_flexFieldApp.Key);
        }
        #endregion
        #region MyDefinition

        /// <summary>
        /// 填充扩展属性
        /// </summary>
        private void FillFlexFieldPKValue(Context ctx, BusinessInfo info, DynamicObject[] dataEntities, int iRow)
        {
            IDataEntityType flexCpxType = null;   //弹性域数据类型       
            DynamicObject flexObj = null;
            DynamicObject flexNewObj = null;
            DynamicObject obj = null;
            var lstEntitys = info.Entrys.ToList();
            // The callback runs once per entity type reached from dataEntities. e.DataEntities
            // holds all instances of that type, and the row is picked from them below.
            OrmUtils.DataEntityWalker(dataEntities, info.GetDynamicObjectType(), e =>     //已保存的参考实体也会被遍历到
            {
                // t.Item1 is the property that stores the flex record id. t.Item2 names the
                // related field (ReferenceField) and the complex property (ReferenceTo).
                foreach (var t in GetFlexProperties(e.DataEntityType as DynamicObjectType))  //包含扩展属性的组
                {
                    // A break ends the property loop for the current entity type only; the walker
                    // goes on to the next type.
                    if (lstEntitys.Count(p => p.DynamicObjectType == e.DataEntityType as DynamicObjectType) < 1) break;  //扩展属性实体没有添加，直接跳出
                    var flexFld = info.GetField(t.Item2.ReferenceField) as RelatedFlexGroupField;
                    if (flexFld == null) break;       //如果找不到该字段，则跳出
                    var flexPro = e.DataEntityType.Properties[t.Item2.ReferenceTo];
                    flexCpxType = flexPro.ComplexPropertyType;
                    //流水号类型的扩展属性
                    if (StringUtils.EqualsIgnoreCase(_flexCpxTypeName, flexCpxType.Name) && StringUtils.EqualsIgnoreCase(_flexFieldKey, flexFld.Key))
                    {
                        // GetEntityObj picks the instance at iRow, unless curSubEntityObj is set
                        // and present among the instances.
                        obj = GetEntityObj(e.DataEntities.ToList(), iRow);
                        flexObj = flexPro.GetValue(obj) as DynamicObject;
                        bool isNull = CheckFlexFieldIsNull(ctx, info, flexFld, flexObj, iRow);
                        FlexFieldValidate(flexFld, flexObj);

                        // If every in-use property is empty, the flex object's Id and both field
                        // properties are cleared, so the row keeps no flex reference.
                        if (isNull)
                        {
                            if (flexObj != null) flexObj["Id"] = null;
                            flexFld.DynamicProperty.SetValue(obj, null);
                            flexFld.RefIDDynamicProperty.SetValue(obj, null);
                        }
                        else
                        {
                            long flexId = 0;
                            //弹性域基础资料Id
                            flexId = FlexServiceHelper.GetFlexDataId(ctx, flexObj, _flexDataFormId);
                            if (flexId < 0) break;    //有错误直接跳出
                            if (flexId > 0)
                            {
                                flexObj["Id"] = flexId;
                                t.Item1.SetValue(obj, flexId);
                                continue;
                            }
                            //如果弹性域表已实现数据存储，则此处行不通
                            //根据扩展属性组与参考网络、组织、扩展属性三列必须保证唯一性
                            flexNewObj = OrmUtils.Clone(flexObj, false, true) as DynamicObject;
                            // The clone is saved, and the saved object's value for the primary key
                            // of RefFormDynamicObjectType becomes the id on both the flex object
                            // and the referencing property.
                            var resultObj = BusinessDataServiceHelper.Save(ctx, flexNewObj);
                            var pk = flexFld.RefFormDynamicObjectType.PrimaryKey as ISimpleProperty;
                            flexObj["Id"] = pk.GetValue(resultObj);
                            t.Item1.SetValue(obj, pk.GetValue(resultObj));   //设置引用属性ID值
                        }
                    }
                }
            }, false);

        }
        /// <summary>
        ///判断扩展属性值是否为空
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private bool CheckFlexFieldIsNull(Context ctx, BusinessInfo info, RelatedFlexGroupField field, DynamicObject obj, int iRow)
        {
            // result starts true and is ANDed with each property's emptiness, so one non-empty
            // property makes it false. With no in-use items, or a null obj, it stays true.
            var result = true;
            var isEmpty = false;
            //扩展属性组
            DynamicObject flexGroup = this._parentView.Model.GetValue(field.RelatedBaseDataFlexGroupField, iRow) as DynamicObject;
            BaseDataField basedataitem = this._parentView.BusinessInfo.GetField(field.RelatedBaseDataFlexGroupField) as BaseDataField;
            //加载属性sql,包含总数，false表示获取全部
            int totalcount;
            int pageindex = 0;
            // The in-use property list comes from the flex group chosen on row iRow of the parent.
            // The field is looked up in the parent's business info, so it must be a BaseDataField
            // there.
            List<DynamicObject> flexitemlst = basedataitem.Controller.GetInUseFlexItemInfo(base.Context, info, field, flexGroup, "", out totalcount, out pageindex);
            if (flexitemlst != null && flexitemlst.Count > 0)
            {
                if (obj != null)
                {
                    foreach (var flexitem in flexitemlst)
                    {
                        // The property name is FFlexNumber without its first character; for
                        // example, "FX1" maps to "X1". A one-character number gives an empty name,
                        // and that item is skipped without affecting result.
                        var propertyname = flexitem["FFlexNumber"].ToString().Substring(1);
                        isEmpty = false;
                        if (!string.IsNullOrEmpty(propertyname))
                        {
                            if (!obj.DynamicObjectType.Properties.ContainsKey(propertyname))
                            {
                                // A property missing from the loaded type stops the check with an
                                // error instead of reading a key that does not exist.
                                throw new KDException("101", ResManager.LoadKDString("新增属性后，请关闭当前已打开单据，再重新打开。\r\n否则，缓存中取不到该属性值!", "002013030004324", SubSystemType.MOB));
                            }
                            var propname = "";
                            // Value types 0 and 3 read the "_Id" property and treat null, blank or
                            // 0 as empty. Type 1 treats only null or blank as empty. Any other
                            // type is custom and is judged by FCustomDataType.
                            if (Convert.ToInt32(flexitem["FValueType"]) == 0 || Convert.ToInt32(flexitem["FValueType"]) == 3)
                            {
                                propname = propertyname + "_Id";
                                if (obj[propname] == null || obj[propname].ToString() == "" || Convert.ToInt32(obj[propname]) == 0)
                                {
                                    isEmpty = true;
                                }
                            }
                            else if (Convert.ToInt32(flexitem["FValueType"]) == 1)//从列表
                            {
                                propname = propertyname + "_Id";
                                if (obj[propname] == null || obj[propname].ToString() == "")
                                {
                                    isEmpty = true;
                                }
                            }
                            else//自定义
                            {
                                propname = propertyname;
                                var customtype = flexitem["FCustomDataType"].ToString();
                                // Custom types 1 and 5 are empty at null or 0, types 2, 3 and 6 at
                                // null or blank text, and type 4 only at null. Any other custom
                                // type always counts as empty.
                                if (customtype == "1" || customtype == "5")
                                {
                                    if (obj[propname] == null || Convert.ToInt32(obj[propname]) == 0)
                                    {
                                        isEmpty = true;
                                    }
                                }
                                else if (customtype == "2" || customtype == "3" || customtype == "6")
                                {
                                    if (obj[propname] == null || obj[propname].ToString() == "")
                                    {
                                        isEmpty = true;
                                    }
                                }
                                else if (customtype == "4")
                                {
                                    if (obj[propname] == null)
                                    {
                                        isEmpty = true;
                                    }
                                }
                                else
                                {
                                    isEmpty = true;
                                }
                            }
                            result &= isEmpty;
                        }
                    }
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }
        private DynamicObject GetEntityObj(List<object> objs, int iRow)
        {
            // objs[iRow] is read first, so iRow must be in range even when curSubEntityObj will
            // replace the result.
            var obj = objs[iRow] as DynamicObject;
            if (curSubEntityObj == null) return obj;
            var i = objs.IndexOf(curSubEntityObj);
            // If curSubEntityObj is not found in objs, the row at iRow is kept.
            if (i >= 0) obj = objs[i] as DynamicObject;
            return obj;
        }
        private bool FlexFieldValidate(RelatedFlexGroupField field, DynamicObject flexObj)
        {
            return true;
        }
        /// <summary>
        /// 搜索所有扩展属性组的属性
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private IEnumerable<Tuple<DynamicProperty, RelatedFlexGroupAttribute>> GetFlexProperties(DynamicObjectType dt)
        {
            // Results are yielded lazily, one per simple property that carries a
            // RelatedFlexGroupAttribute; only the first such attribute is used.
            foreach (var p in OrmUtils.GetSimpleProperties(dt.Properties, true))
            {
                var attrs = p.GetCustomAttributes(typeof(RelatedFlexGroupAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    var attr = (RelatedFlexGroupAttribute)attrs[0];
                    yield return Tuple.Create(p as DynamicProperty, attr);
                }
            }
        }

        /// <summary>
        /// 判断某个字段是否为扩展属性
        /// </summary>
        /// <param name="key">字段或参数属性KEY</param>
        /// <returns></returns>
        private bool IsFlexField(string key)
        {
            // Whether a key is a flex field is answered by the parent's model, not this popup's.
            return this._parentView.Model.IsFlexField(key);
        }
        /// <summary>
        /// 创建扩展属性值外观集合
        /// </summary>
        /// <returns></returns>
        private List<FieldAppearance> CreateFlexFieldAppearance()
        {
            List<FieldAppearance> result = new List<FieldAppearance>();
            int i = 0;
            //流水号扩展属性里面每个属性的FieldAppearance，每次弹出窗口会重新调用
            foreach (var obj in _objList)
            {
                // Rows whose key is absent from the group's layout produce no appearance and no
                // field.
                string fieldKey = obj["FDataFieldName"].ToString();       //扩展属性的Key
                if (_flexFieldApp.RelateFlexLayoutInfo.ContainsKey(fieldKey))   //如果扩展属性组中包含对应属性
                {
                    var fa = _flexFieldApp.RelateFlexLayoutInfo.GetFieldAppearance(fieldKey);    //每个扩展属性的FieldAppearance
                    // Appearances are bound to the header entity FBillHead, so each property
                    // becomes a single header field of this form. Label width, width and height
                    // are set only for the current user's locale.
                    fa.EntityKey = "FBillHead";
                    fa.LabelWidth[Context.UserLocale.LCID] = "100";
                    fa.Width[Context.UserLocale.LCID] = "300";            //FS界面宽度是300
                    fa.Height[Context.UserLocale.LCID] = "30";             //行高
                    // ZOrderIndex counts only matched properties, so order follows _objList. For
                    // example, three rows with the second unmatched give indexes 0 and 1.
                    fa.ZOrderIndex = i;
                    result.Add(fa);
                    i++;
                }
            }
            return result;
        }

        #endregion

    }
}
