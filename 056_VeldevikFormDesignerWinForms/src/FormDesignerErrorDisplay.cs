/*
 * Builds the panel shown in place of a form when loading fails. A flat header button reading
 * "Designer Loading Error" sits above either a list of clickable compiler errors or a read-only
 * text box holding the exception message. Clicking an error link passes the DesignerCompilerError
 * stored in its Tag to the owning FormDesignerControl's OnCompilerErrorClick.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.FormDesigner.WinForms.Properties;

namespace Veldevik.FormDesigner.WinForms
{
	public class FormDesignerErrorDisplay
	{
		public FormDesignerErrorDisplay(FormDesignerControl owner)
		{
			Owner = owner;
		}

		public FormDesignerControl Owner { get; private set; }

		public Control CreateErrorDisplayControl(System.Exception exception)
		{
			var errorControl = new Panel();

			var descriptionFont = new Font("Segoe UI", 14, FontStyle.Bold);
			var controlFont = new Font("Segoe UI", 9);

			errorControl.Disposed += (s, e) =>
			{
				descriptionFont.Dispose();
				controlFont.Dispose();
			};

			var backColor = ColorHelper.FromRgb(0xFFFFDE);
			var borderColor = ColorHelper.FromRgb(0xCCC7BA);

			// The header is a flat Button; setting its hover and pressed colors to the background
			// below keeps it looking unchanged under the mouse.
			var description = new Button
			{
				AutoSize = false,
				Text = @"Designer Loading Error",
				BackColor = backColor,
				Font = descriptionFont,
				Height = descriptionFont.Height * 2,
				TextAlign = ContentAlignment.MiddleLeft,
				Dock = DockStyle.Top,
				Image = Resources.Error,
				ImageAlign = ContentAlignment.MiddleLeft,
				FlatStyle = FlatStyle.Flat,
				TextImageRelation = TextImageRelation.ImageBeforeText
			};

			description.FlatAppearance.BorderSize = 1;
			description.FlatAppearance.BorderColor = borderColor;
			description.FlatAppearance.MouseDownBackColor = description.FlatAppearance.MouseOverBackColor = backColor;

			IEnumerable<Control> content;

			if (exception is DesignerLoadingCompilerErrorsException)
			{
				content = CreateCompilerErrorLinkControls(((DesignerLoadingCompilerErrorsException)exception).CompilerErrors, controlFont);
			}
			else
			{
				content = CreateSimpleErrorMessageControl(exception.Message, controlFont);
			}

			// Windows Forms docks the last-added control first, so the content is added in reverse
			// to keep its top-to-bottom order. The header, added last, takes the top edge before a
			// Fill text box takes the rest.
			errorControl.Controls.AddRange(content.Reverse().ToArray());

			errorControl.Controls.Add(description);

			return errorControl;
		}

		/// <summary>
		/// An iterator, so the labels are only created when Reverse enumerates them during
		/// CreateErrorDisplayControl.
		/// </summary>
		IEnumerable<Control> CreateCompilerErrorLinkControls(IEnumerable<DesignerCompilerError> compilerErrors, Font font)
		{
			yield return new Label
			{
				AutoSize = false,
				Text = @"The following loading errors have occured:",
				Height = (int)(font.Height * 2.0f),
				Dock = DockStyle.Top,
				TextAlign = ContentAlignment.MiddleLeft
			};

			foreach (var error in compilerErrors)
			{
				var linkLabel = new LinkLabel
				{
					AutoSize = false,
					Text = error.ToString(),
					Height = (int)(font.Height * 1.2f),
					Dock = DockStyle.Top,
					Tag = error,
					TextAlign = ContentAlignment.MiddleLeft
				};

				// The handler reads the error back from the sender's Tag, so it does not depend on
				// the loop variable.
				linkLabel.LinkClicked += (o, e) =>
				{
					Owner.OnCompilerErrorClick((DesignerCompilerError)((Control)o).Tag);
				};

				yield return linkLabel;
			}
		}

		IEnumerable<Control> CreateSimpleErrorMessageControl(string message, Font font)
		{
			// Fills the space left under the header and is read-only, so the message can be
			// selected and copied but not edited.
			var errorTextBox = new TextBox
			{
				AutoSize = false,
				ReadOnly = true,
				Multiline = true,
				Text = message,
				Font = font,
				Dock = DockStyle.Fill,
				BorderStyle = BorderStyle.None,
				BackColor = Color.White
			};

			return new[] {errorTextBox};
		}
	}
}
