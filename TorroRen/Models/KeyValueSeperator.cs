/*
 * Selects the character ArgumentsContainer splits each argument at: a space or '='.
 */
namespace TorroRen.Models
{
    public enum KeyValueSeperator
    {
        Space,
        Equal
    }
}
