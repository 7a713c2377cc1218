using System;
using System.Windows.Forms;

namespace Midaro.ServiceConnector.Windows {
	/// <summary>
	/// Extensions to the "Form" system.
	/// </summary>
	public static class FormsExtensions {
		/// <summary>
		/// Clears the errors.
		/// </summary>
		/// <param name="provider">The provider.</param>
		/// <param name="control">The control.</param>
		public static void ClearErrors(this ErrorProvider provider, Control control) {
			// Clear removes every error icon of the provider. Setting an empty message on each
			// descendant never ends under Mono, whose provider adds an icon control beside each one.
			provider.Clear();
		}

		/// <summary>
		/// Sets the alignment of all of the text-boxes to
		/// the given value.
		/// </summary>
		/// <param name="provider">The error provider.</param>
		/// <param name="control">The parent/container control.</param>
		/// <param name="alignment">The alignment value.</param>
		public static void SetIconAlignmentToTextBoxes(this ErrorProvider provider, Control control, ErrorIconAlignment alignment) {
			// TextBoxBase covers TextBox and RichTextBox; other controls keep their own icon
			// alignment.
			ToAll(control, (ctrl) => {
				//Only do text boxes.
				if (ctrl is TextBoxBase)
					provider.SetIconAlignment(ctrl, alignment);
			});
		}

		/// <summary>
		/// Operates the action on all controls in the container.
		/// </summary>
		/// <param name="control">The container/control to use as the base.</param>
		/// <param name="action">The action to take on each control.</param>
		public static void ToAll(this Control control, Action<Control> action) {
			//Apply first.
			action(control);
			//Go through the children.
			foreach (Control c in control.Controls)
				ToAll(c, action);
		}
	}
}
