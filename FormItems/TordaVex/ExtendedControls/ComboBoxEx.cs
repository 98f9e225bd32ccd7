/*
 * ComboBox that exposes the caret of its template's editable text box and can move that caret to
 * the end of the text whenever the box gains keyboard focus.
 */
using TorroRen.Helpers;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordaVex.ExtendedControls {
	using Helpers;

	public class ComboBoxEx : ComboBox {
		private TextBox _editableTextBox = null;

		public static readonly System.Windows.DependencyProperty AutoAppendCaretProperty
			= DP.Register<bool, ComboBoxEx>( nameof( AutoAppendCaret ), false );

		public bool AutoAppendCaret
		{
			get { return ( bool )GetValue( AutoAppendCaretProperty ); }
			set { SetValue( AutoAppendCaretProperty, value ); }
		}

		public int CaretIndex
		{
			get => (_editableTextBox == null) ? 0 : _editableTextBox.CaretIndex;
			set {
				if( _editableTextBox != null ) _editableTextBox.CaretIndex = value;
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// This stays null if the template lacks the part or the part is not a TextBox;
			// CaretIndex then reads 0 and ignores writes.
			_editableTextBox = this.GetTemplateChild( "PART_EditableTextBox" ) as TextBox;
		}

		protected override void OnGotKeyboardFocus( KeyboardFocusChangedEventArgs e )
		{
			base.OnGotKeyboardFocus( e );

			if( AutoAppendCaret && ( _editableTextBox != null ) )
			{
				CaretIndex = _editableTextBox.Text.Length;
			}
		}
	}
}
