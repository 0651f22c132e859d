/*
 * Edits one sales order entry row in a separate detail form. FillEntryDetail copies material,
 * unit, quantity and tax price from the source row into this form's fields, and ReturnToProxyEntry
 * writes them back. Both call the base class first, and the material lookup takes its organisation
 * from the source field.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Mobile.FormPlugIns.EntryDetails;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    public class SOEntryDetailTestEdit: EntryDetailBaseEdit
    {
        protected override void FillEntryDetail()
        {
            base.FillEntryDetail();

            // Base-data fields hold a record object, so only its Id is passed on, and the target
            // field loads the record by that ID.
            var material = GetSourceFieldValue("FMaterialId") as DynamicObject;
            if (material != null)
            {
                var id = material["Id"];
                this.Model.SetItemValueByID("FEntryMaterialId", id,-1);
            }

            var unit = GetSourceFieldValue("FUnitID") as DynamicObject;
            if (unit != null)
            {
                var id = unit["Id"];
                this.Model.SetItemValueByID("FEntryUnitID", id,-1);
            }

            // Plain values are copied exactly as read, null included.
            var qty = GetSourceFieldValue("FQty");
            this.Model.SetValue("FEntryQty", qty);

            var taxprice = GetSourceFieldValue("FTaxPrice");
            this.Model.SetValue("FEntryTaxPrice", taxprice);
        }

        protected override void ReturnToProxyEntry()
        {
            base.ReturnToProxyEntry();

            // Because of the null check, a cleared material or unit leaves the source field as it
            // was.
            var material = this.Model.GetValue("FEntryMaterialId") as DynamicObject;
            if (material != null)
            {
                var id = material["Id"];
                SetSourceItemValueByID("FMaterialId", id);
            }

            var unit = this.Model.GetValue("FEntryUnitID") as DynamicObject;
            if (unit != null)
            {
                var id = unit["Id"];
                SetSourceItemValueByID("FUnitID", id);
            }

            var qty = this.Model.GetValue("FEntryQty");
            SetSourceFieldValue("FQty", qty);

            var taxprice = this.Model.GetValue("FEntryTaxPrice");
            SetSourceFieldValue("FTaxPrice", taxprice);
            
        }

        public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            // The base class checks lot lookups (organisation and material first); the override had left it out.
            base.BeforeF7Select(e);
            if (e.FieldKey == "FEntryMaterialId")//物料F7
            {
                var sourceOrgId = GetSourceFieldUserOrgId("FMaterialId");
                // Only a positive organisation id narrows the lookup; otherwise the list keeps its
                // default organisation.
                if (sourceOrgId > 0)
                {
                    ((ListShowParameter)e.DynamicFormShowParameter).UseOrgId = sourceOrgId;
                }
            }
        }
    }
}
