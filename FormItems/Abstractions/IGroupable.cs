/*
 * Contract for items that can join or leave a group named by a string.
 */
namespace FormItems.Abstractions
{
    public interface IGroupable
    {
        bool IsGrouped { get; }
        string GroupId { get; }
        void Group(string groupId);
        void Ungroup();
    }
}
