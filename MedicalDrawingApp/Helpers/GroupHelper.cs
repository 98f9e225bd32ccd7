/*
 * Keeps a process-wide static table from group id to its grouped items, filled from a list and
 * then queried by id.
 */
using System.Collections.Generic;
using System.Linq;
using FormItems.Abstractions;

namespace MedicalDrawingApp.Helpers
{
    public static class GroupHelper
    {
        private static Dictionary<string, List<IGroupable>> groupsDic = new Dictionary<string, List<IGroupable>>();

        /// <summary>
        /// Only items with IsGrouped set are stored, kept in their original order within each
        /// group. A group id already in the table makes Add throw.
        /// </summary>
        public static void InitializeGroupTable(List<IGroupable> items)
        {
            var groups = items
                .Where(i => i.IsGrouped)
                .GroupBy(i => i.GroupId);

            foreach (var group in groups)
            {
                groupsDic.Add(group.Key, group.ToList());
            }
        }

        public static List<IGroupable> GetGroupItems(string groupId)
        {
            // An unknown id throws KeyNotFoundException. The stored list itself is returned, so
            // changes the caller makes to it alter the table.
            return groupsDic[groupId];
        }

    }
}
