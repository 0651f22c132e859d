namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    public partial class FlexTextFieldEdit
    {
        /// <summary>
        /// 用父单据体行上的扩展属性值填充弹窗字段
        /// </summary>
        private void FillFlexText()
        {
            // The reverse of DataChanged: each generated field takes the parent row's
            // "$$<flex field key>__<attribute key>" value. BeginIniti keeps these values from being
            // written straight back to the parent.
            this.Model.BeginIniti();
            foreach (var fa in _lstAppearance)
            {
                string entryFieldkey = string.Format("$${0}__{1}", _flexFieldApp.Key, fa.Key);
                this.Model.SetValue(fa.Key, _parentView.Model.GetValue(entryFieldkey, _rowIndex));
            }
            this.Model.EndIniti();
        }
    }
}
