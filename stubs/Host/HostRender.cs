// Stand-in for the host platform's SDK: renders what an open form shows as plain text, for the start and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Host
{
    public static class HostRender
    {
        public static string Render(HostView view)
        {
            var sb = new StringBuilder();
            sb.AppendLine("== " + view.GetFormTitle() + " [" + view.Metadata.Id + "] page " + view.PageId + (view.Parent == null ? "" : " parent " + view.Parent.PageId));
            foreach (Entity entity in view.IsList || view.IsReport ? new List<Entity>() : view.BusinessInfo.Entrys)
            {
                var fields = entity.Fields.Where(f => f.PropertyType != null).ToList();
                if (entity is HeadEntity)
                {
                    foreach (Field f in fields) sb.AppendLine("  " + f.Key + " = " + Text(view.Model.GetValue(f.Key)));
                    continue;
                }
                // A grid built from a layout shows the columns whose visibility flags hold the list bit (1).
                var grid = view.Controls.OfType<EntryGrid>().FirstOrDefault(g => g.Key == entity.Key && g.DynamicList != null);
                if (grid != null) fields = fields.Where(f => ((grid.DynamicList.Layoutinfo.GetControlAppearance(f.Key)?.Visible ?? -1) & 1) != 0).ToList();
                var rows = view.Model.GetEntityDataObject(entity);
                sb.AppendLine("  [" + entity.Key + "] " + (rows == null ? 0 : rows.Count) + " rows");
                for (int i = 0; rows != null && i < rows.Count; i++)
                {
                    sb.AppendLine("    " + i + ": " + string.Join(" | ", fields.Select(f => f.Key + "=" + Text(rows[i][f.PropertyName]))));
                }
            }
            if (view.IsList || view.IsReport) sb.AppendLine("  [FList] " + view.Rows.Count + " rows");
            for (int i = 0; i < view.Rows.Count; i++)
            {
                HostRow r = view.Rows[i];
                sb.AppendLine("    " + i + ": " + (r.Selected ? "* " : "") + string.Join(" | ", r.Values.Select(kv => kv.Key + "=" + Text(kv.Value)))
                    + (r.BackColor == null ? "" : " {" + r.BackColor + (r.Bold ? " bold" : "") + "}"));
            }
            foreach (Control c in view.Controls.Where(c => !(c is EntryGrid) || c.CustomProperties.Count > 0))
            {
                string state = (c.Enabled ? "" : " disabled") + (c.Visible ? "" : " hidden") + (c.Text == null || c.Text == c.Key || c.ControlAppearance != null && Convert.ToString(c.ControlAppearance.Caption) == c.Text ? "" : " text=" + c.Text)
                    + (c.Value == null ? "" : " value=" + Text(c.Value)) + string.Concat(c.CustomProperties.Select(kv => " " + kv.Key + "=" + Text(kv.Value)));
                if (c is ComboFieldEditor) state += " items=" + string.Join(",", ((ComboFieldEditor)c).ComboItems.Select(i => i.Value + ":" + i.Caption));
                var tree = c as TreeView;
                if (state.Length == 0 && (tree == null || tree.RootNode == null)) continue;
                sb.AppendLine("  <" + c.Key + "> " + c.GetType().Name + state);
                if (tree != null && tree.RootNode != null) Tree(sb, tree, tree.RootNode, "    ");
            }
            foreach (BarItemControl b in view.BarItems.Where(b => !b.Enabled || !b.Visible))
            {
                sb.AppendLine("  bar " + b.Key + (b.Enabled ? "" : " disabled") + (b.Visible ? "" : " hidden"));
            }
            return sb.ToString();
        }

        static void Tree(StringBuilder sb, TreeView tree, TreeNode node, string indent)
        {
            sb.AppendLine(indent + (node.id == tree.SelectedNodeId ? "* " : "- ") + node.id + " " + node.text);
            foreach (TreeNode child in node.children ?? new System.Collections.Generic.List<TreeNode>()) Tree(sb, tree, child, indent + "  ");
        }

        static string Text(object value)
        {
            var obj = value as DynamicObject;
            if (obj != null) return Convert.ToString(obj["Name"] ?? obj["Id"]);
            if (value is JSONObject || value is JSONArray) return KDObjectConverter.SerializeObject(value);
            if (value is IEnumerable && !(value is string)) return "[" + string.Join(", ", ((IEnumerable)value).Cast<object>().Select(Text)) + "]";
            return Convert.ToString(value);
        }
    }
}
