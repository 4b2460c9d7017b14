/*
 * Fills the translation preview with captions instead of record data. Each field shows its caption
 * in the destination locale, and each entry grid shows a single row of its fields' captions.
 * UpdateView walks the layout's controls, recursing into header and sub-header entities, and
 * writes each result through the form state. Nothing is bound while the model is null.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.PlugIn
{
    internal class TranslationDataBinder : AbstractDynamicFormDataBinder
    {
        private int DestLocaleID
        {
            get
            {
                // The value is read from the open parameter on every access, so each caption
                // lookup uses the view's current value.
                return Convert.ToInt32(View.OpenParameter.GetCustomParameter("DestLocaleID"));
            }
        }

        public override void UpdateView()
        {
            BindControlsData(View.LayoutInfo.Controls);
        }

        private void BindControlsData(List<ControlAppearance> list)
        {
            if (Model == null)
            {
                return;
            }

            foreach (ControlAppearance c in list)
            {
                BindControlData(c);
            }
        }

        private void BindControlData(ControlAppearance ctl)
        {
            if (ctl is EntityAppearance)
            {
                // Header and sub-header entities are containers, so their child controls are
                // bound. Any other entity is treated as a grid.
                if (ctl is HeadEntityAppearance || ctl is SubHeadEntityAppearance)
                {
                    BindControlsData(((EntityAppearance)ctl).Layoutinfo.Controls);
                }
                else
                {
                    FormState.SetControlProperty(ctl.Key, "data", GetEntryBindValue((EntityAppearance)ctl));
                }
            }
            else if (ctl is FieldAppearance)
            {
                FormState.SetControlProperty(ctl.Key, 0, "value", ctl.Caption[DestLocaleID]);
            }
        }

        private JSONObject GetEntryBindValue(EntityAppearance entityAppearance)
        {
            string seqFieldKey = entityAppearance.Entity.SeqFieldKey;

            JSONObject result = new JSONObject();
            JSONArray rows = new JSONArray();
            // The row count is fixed at one, so every entry grid shows a single row.
            int rowCount = 1;

            result.Put("rowcount", rowCount);
            result.Put("rows", rows);
            List<ControlAppearance> fieldsAp = entityAppearance.Layoutinfo.Controls;

            for (int i = 0; i < rowCount; i++)
            {
                rows.Add(GetEntryRowBindValue(seqFieldKey, fieldsAp, i));
            }

            return result;
        }

        private JSONArray GetEntryRowBindValue(string seqFieldKey, List<ControlAppearance> fieldsAp, int rowIndex)
        {
            JSONArray entryRowValue = new JSONArray();
            // The row array holds the row index, then a 0 sequence value when the entity has a
            // sequence field, then one caption for each visible field. For example, a sequence key
            // with two visible fields gives [0, 0, captionA, captionB].
            entryRowValue.Add(rowIndex);
            if (!StringUtils.IsEmpty(seqFieldKey))
            {
                entryRowValue.Add(0);
            }

            // Each control in the entry layout is cast to FieldAppearance, so this list must hold
            // only fields.
            foreach (FieldAppearance f in fieldsAp)
            {
                if (f.IsBillVisible())
                {
                    entryRowValue.Add(f.Caption[DestLocaleID]);
                }

            }
            return entryRowValue;
        }
    }
}
