/*
 * Builds the control a designer shows in place of a form that failed to load. The control has a
 * header at the top and, below it, either a list of clickable compiler errors or a read-only box
 * with the exception message. CreateErrorDisplayControl picks the body by exception type. Clicking
 * a compiler error link passes that error back to the owning FormDesignerControl. The two fonts
 * created here are shared by every child control and live exactly as long as the returned panel.
 */
using Veldevik.Common;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WinFormsLinkLabel = System.Windows.Forms.LinkLabel;


namespace Veldevik.FormDesigner.WinForms
{
    public class FormDesignerErrorDisplay
    {
        public FormDesignerErrorDisplay(FormDesignerControl owner)
        {
            Owner = owner;
        }

        public FormDesignerControl Owner
        {
            get;
            private set;
        }

        public Control CreateErrorDisplayControl(Exception exception)
        {
            var panel = new System.Windows.Forms.Panel();

            var headFont = new Font("Segoe UI", 14.0f, FontStyle.Bold);
            var font = new Font("Segoe UI", 9.0f);

            // The fonts are shared by the header and body controls, so they are released once,
            // when the whole panel is disposed, rather than per control.
            panel.Disposed += (s, e) =>
            {
                headFont.Dispose();
                font.Dispose();
            };

            var headerLabelBackground = ColorHelper.FromRgb(0xFFFFDE);
            var headerLabelForeground = ColorHelper.FromRgb(0xCCC7BA);

            // A flat Button is used as the header so it can show the error image before the text.
            // Its mouse-over and mouse-down colors are set to the background below so it does not
            // react visually like a clickable button.
            var headerLabel = new System.Windows.Forms.Button()
            {
                AutoSize = false,
                Text = "Designer Loading Error",
                BackColor = headerLabelBackground,
                Font = headFont,
                Height = headFont.Height * 2,
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Top,
                Image = KnownDesignerImages.Error,
                ImageAlign = ContentAlignment.MiddleLeft,
                FlatStyle = FlatStyle.Flat,
                TextImageRelation = TextImageRelation.ImageBeforeText,
            };
            headerLabel.FlatAppearance.BorderSize = 1;
            headerLabel.FlatAppearance.BorderColor = headerLabelForeground;
            headerLabel.FlatAppearance.MouseDownBackColor = headerLabel.FlatAppearance.MouseOverBackColor = headerLabelBackground;

            IEnumerable<Control> controls;
            
            if (exception is DesignerLoadingCompilerErrorsException)
            {
                controls = CreateCompilerErrorLinkControls(((DesignerLoadingCompilerErrorsException)exception).CompilerErrors, font);
            }
            else
            {
                controls = CreateSimpleErrorMessageControl(exception.Message, font);
            }

            // Controls docked Top are laid out from the last added to the first, each taking the
            // top of the remaining space. So the body is reversed and the header is added last.
            // For example, an intro label, error A and error B are added as B, A, intro, then the
            // header, and they appear top-down as header, intro, A, B.
            panel.Controls.AddRange(controls.Reverse().ToArray());
            panel.Controls.Add(headerLabel);

            return panel;
        }

        /// <summary>
        /// Lazily yields an intro label followed by one link per error. Because the caller
        /// enumerates the sequence through Reverse, every control is created when the panel is
        /// filled.
        /// </summary>
        IEnumerable<Control> CreateCompilerErrorLinkControls(IEnumerable<DesignerCompilerError> compilerErrors, Font font)
        {
            yield return new Label()
                {
                    AutoSize = false,
                    Text = "The following loading errors have occured:",
                    Height = (int)(font.Height * 2.0f),
                    Dock = DockStyle.Top,
                    TextAlign = ContentAlignment.MiddleLeft
                };          

            foreach (var compilerError in compilerErrors)
            {
                var link = new WinFormsLinkLabel()
                {
                    AutoSize = false,
                    Text = compilerError.ToString(),
                    Height = (int)(font.Height * 1.2f),
                    Dock = DockStyle.Top,
                    Tag = compilerError,
                    TextAlign = ContentAlignment.MiddleLeft
                };

                // The handler reads the error back from the sender's Tag, so each link reports the
                // error it was built for.
                link.LinkClicked += (o, e) =>
                    {
                        Owner.OnCompilerErrorClick((DesignerCompilerError)((Control)o).Tag);
                    };

                yield return link;
            }
        }

        /// <summary>
        /// Returns a one-element array so both branches of CreateErrorDisplayControl produce a
        /// sequence. Fill docking gives the message all the space below the header.
        /// </summary>
        IEnumerable<Control> CreateSimpleErrorMessageControl(string message, Font font)
        {
            var textBox = new TextBox()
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

            return new TextBox[] { textBox };
        }
    }
}
