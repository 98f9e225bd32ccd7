/*
 * Input modes stored by name; on load, unparseable names fall back to AnyText.
 */
using System.ComponentModel;

namespace TordaVex.UserControls
{
    public enum TextInputMode
    {
        [Description("Any Text")]
        AnyText,
        Integers, 
        Decimals
    }
}
