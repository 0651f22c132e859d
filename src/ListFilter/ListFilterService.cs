/*
 * Builds the controls of a mobile list-filter form from the source fields chosen in the list
 * condition settings. For each source field it looks up that field's appearance in a copy of the
 * source bill layout and skips any kind that Support rejects. Integer, decimal, date-time and time
 * fields become a container holding a title, a start input, a "~" label and an end input.
 * Check-box, combo and bill-type fields become a title label plus a drop-down, base data fields go
 * through CreateBaseDataFieldAppearance, and all other fields become one converted input. Each
 * group is followed by a split line, and one running counter gives ZOrderIndex values in the order
 * the controls are appended.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.Web;
using Kingdee.BOS.Resource;
using System.Collections.Generic;

namespace Kingdee.BOS.Mobile.FormPlugIns.ListFilter
{
    /// <summary>
    /// 列表过滤服务类
    /// </summary>
    public partial class ListFilterService
    {
        /// <summary>
        /// 左右缩进
        /// </summary>
        private const string LRPADDING = "15";

        /// <summary>
        /// 分割线默认宽度
        /// </summary>
        private const string LINE_WIDTH = "305";

        /// <summary>
        /// 组件默认宽度
        /// </summary>
        private const string FIELD_WIDTH = "290";

        /// <summary>
        /// 组件默认高度
        /// </summary>
        private const string FIELD_HEIGHT = "48";

        /// <summary>
        /// 输入框高度
        /// </summary>
        private const string FIELD_INPUT_HEIGHT = "30";

        /// <summary>
        /// 组件描述默认宽度
        /// </summary>
        private const string FIELD_LABEL_WIDTH = "100";

        /// <summary>
        /// 组件描述默认宽度比例
        /// </summary>
        private const double FIELD_LABEL_WIDTH_PER = 0.3448;

        /// <summary>
        /// 组件分割线默认宽度比例
        /// </summary>
        private const double FIELD_SPLIT_WIDTH_PER = 0.0483;

        /// <summary>
        /// 创建列表过滤界面元素
        /// </summary>
        /// <param name="listView">移动端列表</param>
        /// <param name="listMSrcField">列表条件设置 返回的字段值</param>
        /// <returns></returns>
        internal List<ControlAppearance> CreateFieldAppearance(MobileListView listView, List<MSrcField> listMSrcField)
        {
            // The result is flat: group containers, labels, inputs and split lines all sit side by
            // side, ordered as they should stack.
            List<ControlAppearance> listApp = new List<ControlAppearance>();
            // A null field list gives an empty control list, not an exception.
            if (listMSrcField == null)
            {
                return listApp;
            }
            var index = 0;
            //BOS.Core不是继承可克隆的类，这个属性是直接输出自己的对象，不克隆的话会自定义
            var srcLayoutInfo = (LayoutInfo)Kingdee.BOS.Util.ObjectUtils.CreateCopy(listView.OpenParameter.SrcBillFormMetaData.GetLayoutInfo());
            foreach (var item in listMSrcField)
            {
                // A key that is missing from the layout, or that does not belong to a field
                // appearance, gives null here; the field is then skipped entirely and gets no
                // split line either.
                var fieldAp = (srcLayoutInfo.GetAppearance(item.SrcKey) as FieldAppearance);
                if (fieldAp != null && Support(fieldAp.Field))
                {
                    //处理存在2倍组件的字段
                    int fieldCount = SplitFieldCount(fieldAp);

                    var listAp = new List<ControlAppearance>();

                    var sKey = fieldAp.Key;
                    // Range fields are tested first, so an integer, decimal, date-time or time
                    // field never falls through to the enum or generic branches.
                    if (fieldCount == 2)//时间范围
                    {
                        // Only the field and an empty container key are passed, so the group uses
                        // the default total width FIELD_WIDTH (290).
                        listAp = Create2FieldGroupAppearance(fieldAp, string.Empty);
                        //设置zIndex
                        listAp[0].ZOrderIndex = index++;

                        // Only the container takes a counter value; its four children keep the
                        // indexes 0 to 3 set inside Create2FieldGroupAppearance, which order them
                        // within the container.
                        listApp.AddRange(listAp);
                    }
                    else if (IsEnumField(fieldAp))//枚举类型
                    {
                        // The enum builder is given LINE_WIDTH (305), not FIELD_WIDTH, so both the
                        // label and the drop-down are as wide as the split line.
                        listAp = CreateEnumFieldAppearance(fieldAp, string.Empty, LINE_WIDTH, FIELD_HEIGHT);
                        //设置zIndex
                        listAp[0].ZOrderIndex = index++;
                        // The enum builder returns the label first and the drop-down second, so
                        // each takes its own counter value in that order.
                        listAp[1].ZOrderIndex = index++;

                        listApp.AddRange(listAp);
                    }
                    else if (fieldAp is BaseDataFieldAppearance)
                    {
                        //resetFieldAppearance
                        fieldAp = CreateBaseDataFieldAppearance(fieldAp, string.Empty, FIELD_WIDTH, FIELD_HEIGHT, FIELD_LABEL_WIDTH);
                        //设置zIndex
                        fieldAp.ZOrderIndex = index++;

                        // The reassigned fieldAp is what gets added, not the appearance from the
                        // layout copy.
                        listApp.Add(fieldAp);
                    }
                    else
                    {
                        //转换外观成筛选模式
                        fieldAp = CreateFieldAppearance(fieldAp, string.Empty, "", FIELD_WIDTH, FIELD_HEIGHT, FIELD_LABEL_WIDTH);
                        //设置zIndex
                        fieldAp.ZOrderIndex = index++;

                        // The converted appearance has its own key and properties, and its label
                        // width is FIELD_LABEL_WIDTH (100).
                        listApp.Add(fieldAp);
                    }
                    //分割线
                    var spline = CreateContainerAppearance(sKey + "_LINE", string.Empty, "background:rgba(234,239,243,1);", LINE_WIDTH, "1");
                    //设置zIndex
                    spline.ZOrderIndex = index++;
                    // The line's key is the source appearance key plus "_LINE". sKey is read
                    // before fieldAp is reassigned in the branches above.
                    listApp.Add(spline);
                }
            }
            return listApp;
        }

        /// <summary>
        /// 初始化界面元素
        /// </summary>
        /// <returns></returns>
        private FieldAppearance InitFieldAppearance(FieldAppearance fieldApp, string containerKey, string width, string height, string labWidth)
        {
            //统一key
            var key = fieldApp.Field.Key;
            // The appearance key is forced to the field key. For a range input built with suffix
            // "_1", both keys therefore end up as the field key plus "_1".
            fieldApp.Key = key;
            // Every shown control is placed in the FBillHead entity, whatever entity the source
            // field came from.
            fieldApp.Container = containerKey;
            fieldApp.EntityKey = "FBillHead";
            fieldApp.Width = new LocaleValue(width);
            fieldApp.Height = new LocaleValue(height);
            fieldApp.LabelWidth = new LocaleValue(labWidth);

            // This first assignment is replaced below; only edit base data appearances end with
            // FireUpdateEvent set to 1.
            fieldApp.Field.FireUpdateEvent = 0;
            fieldApp.Field.EntityKey = "FBillHead";
            // Clearing the default value makes a new filter control start blank, not with the
            // bill's default.
            fieldApp.Field.DefValue = string.Empty;

            //去掉拉宽的设置
            fieldApp.Margin = string.Empty;
            fieldApp.Padding = string.Empty;
            fieldApp.Font = string.Empty;
            fieldApp.BackColor = string.Empty;
            // Margin, padding, font and back color are cleared before Style is set, so the source
            // form's layout does not carry over.
            fieldApp.Style = 3;
            if (fieldApp is EditBaseDataFieldAppearance)
            {
                fieldApp.Field.FireUpdateEvent = 1;
            }
            else
            {
                fieldApp.Field.FireUpdateEvent = 0;
            }
            // Clearing update actions and child fields cuts links to other bill fields. Together
            // with MustInput 0 and Locked 0, every filter input stays optional and editable.
            fieldApp.Field.UpdateActions.Clear();
            fieldApp.Field.ChildrenFields.Clear();
            fieldApp.Locked = 0;
            fieldApp.LockedExt = string.Empty;
            fieldApp.Field.MustInput = 0;
            fieldApp.VisibleExt = "100";
            //默认可见
            fieldApp.Visible = 1023;

            // The same instance that was passed in is changed in place and returned; no copy is
            // made here.
            return fieldApp;
        }

        /// <summary>
        /// 转换模式
        /// </summary>
        /// <param name="srcFieldAp">字段外观</param>
        /// <param name="containerKey">容器Key</param>
        /// <returns></returns>
        private FieldAppearance CreateFieldAppearance(FieldAppearance srcFieldAp, string containerKey = "", string subffix = "", string width = FIELD_WIDTH, string height = FIELD_HEIGHT, string labWidth = FIELD_LABEL_WIDTH, string labTitle = "")
        {
            FieldAppearance fieldAp = null;

            var field = srcFieldAp.Field;

            //统一key
            var fieldName = field.FieldName + subffix;
            // Base property fields are rebuilt as plain text inputs, so the result is always a
            // TextFieldAppearance and ignores the source appearance type.
            if (field is BasePropertyField)
            {
                fieldAp = new TextFieldAppearance() { Field = new TextField() };
                //列表条件的时候，属性字段不加上前缀
                fieldName = field.Key;
            }//日期
            else if (field is DateField)
            {
                // Date fields get new objects that carry over only IsConvertDate, the mask and the
                // display format string.
                var srcFdF = srcFieldAp as DateFieldAppearance;
                var srcF = field as DateField;
                var tarFdF = new DateFieldAppearance();
                var tarF = new DateField();
                tarF.IsConvertDate = srcF.IsConvertDate;
                tarFdF.Mask = srcFdF.Mask;
                tarFdF.DisplayFormatString = srcFdF.DisplayFormatString;
                fieldAp = tarFdF;
                fieldAp.Field = tarF;
            }
            else
            {
                // Every other kind is deep-copied, so the key and name changes below do not touch
                // the appearance in the layout.
                fieldAp = (FieldAppearance)Kingdee.BOS.Util.ObjectUtils.CreateCopy(srcFieldAp);
            }

            var fieldText = field.Name;

            // The key and property name get the suffix. A decimal field with key F_Amount and
            // suffix "_3" becomes F_Amount_3.
            var key = field.Key + subffix;
            var propertyName = field.PropertyName + subffix;
            fieldAp.Key = key;
            // A blank or whitespace-only labTitle falls back to the field's own name as the
            // caption.
            fieldAp.Caption = string.IsNullOrWhiteSpace(labTitle) ? fieldText : new LocaleValue(labTitle);
            fieldAp.Field.Key = key;
            fieldAp.Field.Name = fieldText;

            fieldAp.Field.PropertyName = propertyName;
            fieldAp.Field.FieldName = fieldName;

            // This generic tip is set before InitFieldAppearance, which does not touch EmptyText.
            // Callers such as the range builder can overwrite it afterwards with their own tip.
            SetEmptyTip(fieldAp, new LocaleValue(ResManager.LoadKDString("请输入...", "00215424030037571", SubSystemType.BOS)));

            // Sizing, the container and filter-mode settings are applied last, on top of the
            // renamed appearance.
            return InitFieldAppearance(fieldAp, containerKey, width, height, labWidth);
        }

        /// <summary>
        /// 创建枚举界面元素.
        /// </summary>
        /// <param name="srcFieldAp">字段外观</param>
        /// <param name="containerKey">容器Key</param>
        /// <returns></returns>
        private List<ControlAppearance> CreateEnumFieldAppearance(FieldAppearance srcFieldAp, string containerKey = "", string width = FIELD_WIDTH, string height = FIELD_HEIGHT)
        {
            // An appearance comes only from the three rebuilt kinds or from a combo copy.
            // CreateFieldAppearance routes here only the kinds IsEnumField accepts.
            ComboFieldAppearance enumFieldAppearance = null;
            if (srcFieldAp.Field is CheckBoxField || srcFieldAp.Field is BillStatusField || srcFieldAp.Field is BillTypeField)
            {
                //往下克隆的换，会输出自己的CheckBoxField字段，然后导致界面看起来一样，但是不同fieldAppearance的问题，所以要new一个出来。
                enumFieldAppearance = new ComboFieldAppearance();
                // The new combo keeps the source key, caption, name, field name and property name,
                // so it binds like the source field.
                enumFieldAppearance.Key = srcFieldAp.Field.Key;
                enumFieldAppearance.Caption = srcFieldAp.Caption;
                var cmbField = new ComboField();
                cmbField.Key = srcFieldAp.Field.Key;
                cmbField.Name = srcFieldAp.Field.Name;
                cmbField.FieldName = srcFieldAp.Field.FieldName;
                cmbField.PropertyName = srcFieldAp.Field.PropertyName;
                var enumObjs = new EnumObject();
                //复选框
                if (srcFieldAp.Field is CheckBoxField)
                {
                    // A check-box filter gets two fixed choices: "是" with value "1" and "否" with
                    // value "0", in sequence 1 then 2.
                    var itemYes = new EnumItem() { EnumId = "1", Value = "1", Seq = 1, Caption = new LocaleValue(ResManager.LoadKDString("是", "00215424030037572", SubSystemType.BOS)) };
                    var itemNo = new EnumItem() { EnumId = "2", Value = "0", Seq = 2, Caption = new LocaleValue(ResManager.LoadKDString("否", "00215424030037573", SubSystemType.BOS)) };
                    enumObjs.Items.Add(itemYes);
                    enumObjs.Items.Add(itemNo);
                }//单据状态
                else if (srcFieldAp.Field is BillStatusField)
                {
                    var srcStss = (srcFieldAp.Field as BillStatusField).StatusItems;
                    // Each bill status becomes an enum item: its Id becomes EnumId, its status
                    // value becomes Value, and its LevelId becomes the sequence.
                    srcStss.ForEach(s => { enumObjs.Items.Add(new EnumItem { EnumId = s.Id, Value = s.StatusValue, Seq = s.LevelId, Caption = s.StatusName }); });
                }
                else if (srcFieldAp.Field is BillTypeField)
                {
                    var srcStss = (srcFieldAp.Field as BillTypeField).BuildEnumList(true);
                    // Bill-type items from BuildEnumList(true) are added as returned, without
                    // mapping.
                    srcStss.ForEach(s => { enumObjs.Items.Add(s); });
                }
                cmbField.EnumObject = enumObjs;
                enumFieldAppearance.Field = cmbField;

            }
            else if (srcFieldAp.Field is ComboField)
            {
                // A genuine combo keeps its own enum items through a deep copy.
                enumFieldAppearance = (ComboFieldAppearance)Kingdee.BOS.Util.ObjectUtils.CreateCopy(srcFieldAp);
            }
            //创建左侧描述
            var labCircularCa = CreateLabelAppearance(srcFieldAp.Field.Key + "_TITLE", (string)srcFieldAp.Caption, containerKey, width, height);
            //初始化同一fieldAp
            enumFieldAppearance = (ComboFieldAppearance)InitFieldAppearance(enumFieldAppearance, containerKey, width, height, "0");
            enumFieldAppearance.ComboStyle = 1;

            // The label comes first and the drop-down second; the caller sets their z-order by
            // these positions.
            return new List<ControlAppearance>() { labCircularCa, enumFieldAppearance };
        }

        /// <summary>
        /// 创建分割区域
        /// </summary>
        /// <param name="key"></param>
        /// <param name="style"></param>
        /// <returns></returns>
        private ControlAppearance CreateContainerAppearance(string key, string containerKey = "", string style = "", string width = FIELD_WIDTH, string height = FIELD_HEIGHT)
        {
            // Containers are flow-layout panels with FlowDirection 1. The style string is written
            // as-is into CSSStyle, as with the split line's background color.
            var container = new FlowLayoutPanelAppearance(key);
            container.Container = containerKey;
            container.EntityKey = "FBillHead";
            container.Width = new LocaleValue(width);
            container.Height = new LocaleValue(height);
            container.FlowDirection = 1;
            //去掉拉宽的设置
            container.Margin = string.Empty;
            container.Padding = string.Empty;
            container.Font = string.Empty;
            container.BackColor = string.Empty;
            container.CSSStyle = style;

            return container;
        }

        /// <summary>
        /// 创建文字标签
        /// </summary>
        /// <param name="key"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        private ControlAppearance CreateLabelAppearance(string key, string title, string containerKey = "", string width = FIELD_WIDTH, string height = FIELD_HEIGHT)
        {
            // The label is sized by the caller; its caption is the plain title wrapped in a
            // LocaleValue.
            var label = new LabelAppearance(key);
            label.Container = containerKey;
            label.EntityKey = "FBillHead";
            label.Width = new LocaleValue(width);
            label.Height = new LocaleValue(height);
            label.Caption = new LocaleValue(title);
            //去掉拉宽的设置
            label.Margin = string.Empty;
            label.Padding = string.Empty;
            label.Font = string.Empty;
            label.BackColor = string.Empty;

            return label;
        }

        /// <summary>
        /// 创建2个组件组成的界面元素.
        /// </summary>
        /// <param name="fieldAp">字段外观</param>
        /// <param name="containerKey">容器Key</param>
        /// <returns></returns>
        private List<ControlAppearance> Create2FieldGroupAppearance(FieldAppearance fieldAp, string containerKey = "", string width = FIELD_WIDTH, string height = FIELD_HEIGHT)
        {
            var field = fieldAp.Field;
            //统一key
            var key = field.Key;

            //获取左侧文字标签的大小
            var totalWidth = 0;
            // A width that is not an integer falls back to FIELD_WIDTH. For example, "abc" gives
            // 290.
            totalWidth = int.TryParse(width, out totalWidth) ? totalWidth : int.Parse(FIELD_WIDTH);
            var lableWidth = totalWidth * FIELD_LABEL_WIDTH_PER;

            double splitWidth = totalWidth * FIELD_SPLIT_WIDTH_PER;

            // With 290: the label is 290 × 0.3448 = 99.99 and the split is 290 × 0.0483 = 14.01,
            // leaving (290 − 99.99 − 14.01) / 2 = 88 for each input. Rounded, that is 100 + 14 +
            // 88 + 88 = 290.
            var singleWidth = (totalWidth - lableWidth - splitWidth) / 2;

            var list = new List<ControlAppearance>();
            //容器
            var containerCa = CreateContainerAppearance(key, containerKey, "-webkit-box-align: center;", totalWidth.ToString("0"), height);
            //创建左侧描述
            var labCircularCa = CreateLabelAppearance(key + "_TITLE", (string)fieldAp.Caption, key, lableWidth.ToString("0"), height);
            labCircularCa.ZOrderIndex = 0;
            //第一个数值输入框
            var fieldCas1 = CreateFieldAppearance(fieldAp, key, "_1", singleWidth.ToString("0"), FIELD_INPUT_HEIGHT, "0");
            fieldCas1.ZOrderIndex = 1;
            fieldCas1.TitleAlign = 3;
            fieldCas1.TextAlign = 3;
            // This overwrites the generic "请输入..." tip that CreateFieldAppearance set.
            SetEmptyTip(fieldCas1, new LocaleValue(ResManager.LoadKDString("开始", "00215424030037574", SubSystemType.BOS)));
            //创建中间描述
            var labMiddleCa = CreateLabelAppearance(field.Key + "_2", "~", key, splitWidth.ToString("0"), FIELD_INPUT_HEIGHT);
            labMiddleCa.ZOrderIndex = 2;
            labMiddleCa.TitleAlign = 3;
            labMiddleCa.TextAlign = 3;

            //第二个数值输入框
            var fieldCas2 = CreateFieldAppearance(fieldAp, key, "_3", singleWidth.ToString("0"), FIELD_INPUT_HEIGHT, "0");
            fieldCas2.ZOrderIndex = 3;
            fieldCas2.TitleAlign = 3;
            fieldCas2.TextAlign = 3;
            SetEmptyTip(fieldCas2, new LocaleValue(ResManager.LoadKDString("结束", "00215424030037575", SubSystemType.BOS)));

            // The container must come first, because the caller sets the group's z-order through
            // the first element.
            list.Add(containerCa);
            list.Add(labCircularCa);
            list.Add(fieldCas1);
            list.Add(labMiddleCa);
            list.Add(fieldCas2);

            return list;
        }

        private bool IsEnumField(FieldAppearance fieldAp)
        {
            // BillStatusField is not listed here, so such a field is routed to the enum builder
            // only if it also matches one of these three types.
            return (fieldAp.Field is CheckBoxField || fieldAp.Field is ComboField || fieldAp.Field is BillTypeField);
        }

        /// <summary>
        /// 支持数值范围对比查询标志
        /// </summary>
        /// <param name="fieldAp"></param>
        /// <returns></returns>
        public static int SplitFieldCount(FieldAppearance fieldAp)
        {
            // Only these four kinds count as range fields. Every other field counts as 1 and gets
            // a single control.
            if (fieldAp.Field is IntegerField || fieldAp.Field is DecimalField || fieldAp.Field is DateTimeField || fieldAp.Field is TimeField)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }

        public static bool Support(Field field)
        {
            // Text fields are accepted except image-server and attachment fields. Base data fields
            // are accepted except multi-select base data and multi-select assistant fields.
            // Decimal, date-time, time, check-box and combo fields are also accepted, and all
            // other kinds are rejected.
            if ((field is TextField && !(field is ImageFileServerField || field is AttachmentField)) || field is DecimalField || field is DateTimeField || field is TimeField || (field is BaseDataField && !(field is MulBaseDataField || field is MulAssistantField)) || field is CheckBoxField || field is ComboField)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 设置输入框提示
        /// </summary>
        /// <param name="fieldAp"></param>
        /// <param name="tip"></param>
        public void SetEmptyTip(FieldAppearance fieldAp, LocaleValue tip)
        {
            //时间
            if (fieldAp is TimeFieldAppearance)
            {
                (fieldAp as TimeFieldAppearance).EmptyText = tip;
            }//基础资料
            else if (fieldAp is BaseDataFieldAppearance)
            {
                (fieldAp as BaseDataFieldAppearance).EmptyText = tip;
            }//枚举/下拉
            else if (fieldAp is ComboFieldAppearance)
            {
                (fieldAp as ComboFieldAppearance).EmptyText = tip;
            }//多源文本框
            else if (fieldAp is CombinedFieldAppearance)
            {
                (fieldAp as CombinedFieldAppearance).EmptyText = tip;
            }//日期
            else if (fieldAp is DateTimeFieldAppearance)
            {
                (fieldAp as DateTimeFieldAppearance).EmptyText = tip;
            }//文本
            else if (fieldAp is TextFieldAppearance)
            {
                (fieldAp as TextFieldAppearance).EmptyText = tip;
            }//数值
            else if (fieldAp is DecimalFieldAppearance)
            {
                (fieldAp as DecimalFieldAppearance).EmptyText = tip;
            }
        }
    }
}
