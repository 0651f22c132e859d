/*
 * Turns the appearance of a base-data field into the field shown on the mobile list filter, then
 * hands it to InitFieldAppearance for its placement and size.
 */
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Mobile.FormPlugIns.ListFilter
{
    /// <summary>
    /// 列表过滤服务类（基础资料）
    /// </summary>
    public partial class ListFilterService
    {
        /// <summary>
        /// 创建基础资料界面元素
        /// </summary>
        /// <param name="srcFieldAp">基础资料字段外观</param>
        /// <param name="containerKey">容器Key</param>
        /// <returns></returns>
        private FieldAppearance CreateBaseDataFieldAppearance(FieldAppearance srcFieldAp, string containerKey = "", string width = FIELD_WIDTH, string height = FIELD_HEIGHT, string labWidth = FIELD_LABEL_WIDTH)
        {
            FieldAppearance fieldAp = null;
            // The cast throws InvalidCastException when the appearance's field is not a
            // BaseDataField, so callers must pass only base-data appearances.
            var srcField = (BaseDataField)srcFieldAp.Field;
            if (srcFieldAp is AssistantFieldAppearance)
            {
                //辅助资料保留辅助资料外观
                fieldAp = (FieldAppearance)Kingdee.BOS.Util.ObjectUtils.CreateCopy(srcFieldAp);
            }
            else
            {
                //基础资料转换成可录入的基础资料，过滤时取录入的文本
                var tarF = new EditBaseDataField();
                // Only the lookup object is carried over from the source field; the new field's
                // other settings keep their defaults.
                tarF.LookUpObject = srcField.LookUpObject;
                fieldAp = new EditBaseDataFieldAppearance();
                fieldAp.Field = tarF;
            }

            //保留字段的Key及属性名，过滤界面按Key查找
            fieldAp.Key = srcField.Key;
            fieldAp.Caption = srcFieldAp.Caption;
            fieldAp.Field.Key = srcField.Key;
            fieldAp.Field.Name = srcField.Name;
            fieldAp.Field.PropertyName = srcField.PropertyName;
            fieldAp.Field.FieldName = srcField.FieldName;

            SetEmptyTip(fieldAp, new LocaleValue(ResManager.LoadKDString("请输入...", "00215424030037571", SubSystemType.BOS)));

            // Width, height and label width fall back to FIELD_WIDTH, FIELD_HEIGHT and
            // FIELD_LABEL_WIDTH unless the caller passes others, and the caller gets back whatever
            // InitFieldAppearance returns.
            return InitFieldAppearance(fieldAp, containerKey, width, height, labWidth);
        }
    }
}
