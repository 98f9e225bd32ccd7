/*
 * Links checkbox form items into a group by giving each the same short id and a shared random
 * thumb colour, and undoes that link. Group and Ungroup work on the form item through IGroupable
 * and on the rectangle's move thumb, so the two stay in step. AreGroup is the check Ungroup relies
 * on: every item must carry the same non-empty id.
 */
using FormItems.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TordaVex.Helpers
{
    public static class GroupHelper
    {
        public static string Group(IEnumerable<DocScanFx_Form_Editor.UserControls.InsertionRectangle> items)
        {
            // The id is the first six hex digits of a new GUID with its dashes removed, so two
            // groups can, rarely, get the same id.
            string groupId = Guid.NewGuid().ToString().Replace("-", string.Empty).Substring(0, 6);

            var color = Random.Color;

            foreach (var i in items)
            {
                // The type is checked per item inside the loop, so items before a rejected one are
                // already grouped and recoloured when the exception is thrown.
                if (i.FormItemType != typeof(FormItems.CheckedBox) && i.FormItemType != typeof(FormItems.UncheckedBox))
                    throw new InvalidOperationException("Grouping is limited to CheckedBox and UncheckedBox only");

                (i.FormItem as IGroupable).Group(groupId);
                i.MoveThumbColor = color;
            }

            return groupId;
        }

        public static void Ungroup(IEnumerable<DocScanFx_Form_Editor.UserControls.InsertionRectangle> items)
        {
            if (!AreGroup(items))
                throw new InvalidOperationException("These items are not a single group");

            foreach (var i in items)
            {
                IGroupable item = (IGroupable)i.FormItem;
                item.Ungroup();

                i.MoveThumbColor = DocScanFx_Form_Editor.UserControls.InsertionRectangle.DefaultMoveThumbColor;
            }
        }

        /// <summary>
        /// groupId is read from the first item only after every item has been shown to share it;
        /// otherwise it is null.
        /// </summary>
        public static bool AreGroup(IEnumerable<DocScanFx_Form_Editor.UserControls.InsertionRectangle> items, out string groupId)
        {
            bool result = AreGroup(items);

            if (result)
                groupId = (items.First().FormItem as IGroupable).GroupId;
            else
                groupId = null;

            return result;
        }

        public static bool AreGroup(IEnumerable<DocScanFx_Form_Editor.UserControls.InsertionRectangle> items)
        {
            var groups = items.Select(i => i.FormItem as IGroupable);
            // First throws on an empty sequence. A non-IGroupable first item gives a null gid,
            // which the check below rejects.
            var gid = groups.First()?.GroupId;
            
            return groups.All(g => g != null && g.GroupId == gid && !string.IsNullOrEmpty(g.GroupId));
        }
    }
}
