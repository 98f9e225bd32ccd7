/*
 * Two mark choices, each carrying its display glyph in a Description attribute.
 */
using System.ComponentModel;

namespace FormItems.Models {
	public enum CheckBoxMark {
		[Description( "✓" )]Check	//default
		,[Description( "×" )]X
	}
}
