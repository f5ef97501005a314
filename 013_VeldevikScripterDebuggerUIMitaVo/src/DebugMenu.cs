using System;
using System.Collections.Generic;
using System.Linq;

using Veldevik.Common;
using Veldevik.Drawing;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// "Debug" menu.
    /// </summary>
    public class DebugMenu : MenuItem
    {
        /// <summary>
        /// Gets or sets whether SVG image provider should add default color to images without it.
        /// This value is used in <see cref="InitImages"/>.
        /// </summary>
        public virtual bool UseColorImages { get; set; } = true;

        /// <summary>
        /// Held weakly so the menu does not keep the controller alive; every click handler reads
        /// Value with ?. and does nothing once the controller is gone.
        /// </summary>
        private WeakReferenceValue<DebuggerController> controller = new();

        /// <summary>
        /// Combined with each Can* flag of the controller in OnUpdateItemsEnabled; false disables
        /// every item whatever the controller reports.
        /// </summary>
        private bool isDebugEnabled = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebugMenu"/> class.
        /// </summary>
        public DebugMenu()
        {
            // All items are created before any property or handler is set, because the click
            // lambdas, InitImages and the Items.Add calls below all reference them.
            CompileMenuItem = new MenuItem();
            StartDebugMenuItem = new MenuItem();
            StopDebugMenuItem = new MenuItem();
            DebugBreakMenuItem = new MenuItem();
            StepIntoMenuItem = new MenuItem();
            StepOverMenuIem = new MenuItem();
            StepOutMenuIem = new MenuItem();
            EvaluateMenuItem = new MenuItem();
            RunToCursorMenuItem = new MenuItem();
            StartWithoutDebugMenuItem = new MenuItem();

            Name = "miDebug";
            Text = "Debug";

            CompileMenuItem.Name = "miCompile";
            CompileMenuItem.ShortcutKeys = Keys.F6;
            CompileMenuItem.Text = StringConsts.DebuggerCompile;

            StartDebugMenuItem.Name = "miStartDebug";
            StartDebugMenuItem.ShortcutKeys = Keys.F5;
            StartDebugMenuItem.Text = StringConsts.DebuggerStart;

            StartWithoutDebugMenuItem.Name = "miStartWithoutDebugMenuItem";
            StartWithoutDebugMenuItem.ShortcutKeys = Keys.F5 | Keys.Control;
            StartWithoutDebugMenuItem.Text = StringConsts.StartWithoutDebugging;

            StopDebugMenuItem.Name = "miStopDebug";
            StopDebugMenuItem.ShortcutKeys = Keys.F5 | Keys.Shift;
            StopDebugMenuItem.Text = StringConsts.DebuggerStop;
            // Starts disabled because no controller exists yet; the Controller setter recomputes
            // enabled state as soon as one is assigned.
            StopDebugMenuItem.IsEnabled = false;

            DebugBreakMenuItem.Name = "miDebugBreak";
            DebugBreakMenuItem.Text = StringConsts.DebuggerBreak;

            StepIntoMenuItem.Name = "miStepInto";
            StepIntoMenuItem.ShortcutKeys = Keys.F11;
            StepIntoMenuItem.Text = StringConsts.DebuggerStepInto;

            StepOverMenuIem.Name = "miStepOver";
            StepOverMenuIem.ShortcutKeys = Keys.F10;
            StepOverMenuIem.Text = StringConsts.DebuggerStepOver;

            StepOutMenuIem.Name = "miStepOut";
            StepOutMenuIem.ShortcutKeys = Keys.F11 | Keys.Shift;
            StepOutMenuIem.Text = StringConsts.DebuggerStepOut;

            EvaluateMenuItem.Name = "miEvaluate";
            EvaluateMenuItem.ShortcutKeys = Keys.F9 | Keys.Shift;
            EvaluateMenuItem.Text = StringConsts.DebuggerEvaluate;
            EvaluateMenuItem.IsEnabled = false;

            RunToCursorMenuItem.Name = "RunToCursorMenuItem";
            RunToCursorMenuItem.ShortcutKeys = Keys.F10 | Keys.Control;
            RunToCursorMenuItem.Text = StringConsts.RunToCursor;
            RunToCursorMenuItem.IsEnabled = false;

            // Each lambda reads controller.Value at click time rather than capturing a controller,
            // so swapping or losing the controller needs no rewiring here.
            StepIntoMenuItem.ClickAction = () =>
            {
                controller.Value?.StepInto();
            };

            StepOverMenuIem.ClickAction = () =>
            {
                controller.Value?.StepOver();
            };

            StepOutMenuIem.ClickAction = () =>
            {
                controller.Value?.StepOut();
            };

            EvaluateMenuItem.ClickAction = () =>
            {
                controller.Value?.EvalExpression();
            };

            RunToCursorMenuItem.ClickAction = () =>
            {
                controller.Value?.RunToCursor();
            };

            CompileMenuItem.ClickAction = () => controller.Value?.Compile();

            StartDebugMenuItem.ClickAction = () =>
            {
                controller.Value?.StartDebug();
            };

            StartWithoutDebugMenuItem.ClickAction = () =>
            {
                controller.Value?.StartWithoutDebug();
            };

            StopDebugMenuItem.ClickAction = () =>
            {
                controller.Value?.StopDebug();
            };

            DebugBreakMenuItem.ClickAction = () =>
            {
                controller.Value?.DebugBreak();
            };

            // Must run after the items exist; images depend on UseColorImages and the static
            // button colors as they are at construction, so later changes to those do not recolor
            // these items.
            InitImages();

            // Items appear in the order added; FindMenuItem searches in this same order and
            // returns the first match.
            Items.Add(CompileMenuItem);
            Items.Add(StartDebugMenuItem);
            Items.Add(StartWithoutDebugMenuItem);
            Items.Add(StopDebugMenuItem);
            Items.Add(DebugBreakMenuItem);
            Items.Add(StepIntoMenuItem);
            Items.Add(StepOverMenuIem);
            Items.Add(StepOutMenuIem);
            Items.Add(RunToCursorMenuItem);
            Items.Add(EvaluateMenuItem);
        }

        /// <summary>
        /// Gets or sets <see cref="DebuggerController"/>.
        /// </summary>
        public virtual DebuggerController? Controller
        {
            get
            {
                return controller.Value;
            }

            set
            {
                // Assigning the same controller again returns early, so handlers are never
                // subscribed twice.
                if (Controller == value)
                    return;

                // unsubscribe from previous debugger controller
                if (Controller != null)
                {
                    // Unsubscribe before replacing the value, otherwise the old controller would
                    // keep raising updates into this menu.
                    Controller.UpdateDebugButtonsEnabled -= OnUpdateItemsEnabled;
                    Controller.UpdateDebugButtonsVisible -= OnUpdateItemsVisible;
                }

                // Controller reads through the weak reference, so after this line it refers to the
                // new value.
                controller.Value = value;

                // subscribe to new debugger controller
                if (Controller != null)
                {
                    Controller.UpdateDebugButtonsEnabled += OnUpdateItemsEnabled;
                    Controller.UpdateDebugButtonsVisible += OnUpdateItemsVisible;
                }

                // Refreshes state immediately so the menu matches the new controller, or falls
                // back to all-disabled and default visibility when it is set to null.
                OnUpdateItemsEnabled(controller, EventArgs.Empty);
                OnUpdateItemsVisible(controller, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets start debug "Debug" menu item.
        /// </summary>
        public MenuItem StartDebugMenuItem { get; }

        /// <summary>
        /// Gets start without debug "Debug" menu item.
        /// </summary>
        public MenuItem StartWithoutDebugMenuItem { get; }

        /// <summary>
        /// Gets 'Compile without run' "Debug" menu item.
        /// </summary>
        public MenuItem CompileMenuItem { get; }

        /// <summary>
        /// Gets 'stop debug' "Debug" menu item.
        /// </summary>
        public MenuItem StopDebugMenuItem { get; }

        /// <summary>
        /// Gets 'Break All' "Debug" menu item.
        /// </summary>
        public MenuItem DebugBreakMenuItem { get; }

        /// <summary>
        /// Gets 'Step Into' "Debug" menu item.
        /// </summary>
        public MenuItem StepIntoMenuItem { get; }

        /// <summary>
        /// Gets 'Step Over' "Debug" menu item.
        /// </summary>
        public MenuItem StepOverMenuIem { get; }

        /// <summary>
        /// Gets 'Step Out' "Debug" menu item.
        /// </summary>
        public MenuItem StepOutMenuIem { get; }

        /// <summary>
        /// Gets 'Evaluate Statement' "Debug" menu item.
        /// </summary>
        public MenuItem EvaluateMenuItem { get; }

        /// <summary>
        /// Gets 'Run to Cursor' menu item.
        /// </summary>
        public MenuItem RunToCursorMenuItem { get; }

        /// <summary>
        /// Gets or sets whether this debug menu is enabled, i.e. this menu item and all children are enabled.
        /// </summary>
        public virtual bool IsDebugEnabled
        {
            get
            {
                return isDebugEnabled;
            }

            set
            {
                if (isDebugEnabled == value)
                    return;

                isDebugEnabled = value;
                // Only the enabled state depends on this flag, so visibility is left as is.
                OnUpdateItemsEnabled(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets current allowed commands.
        /// </summary>
        public virtual AllowedDebuggerCommands AllowedDebuggerCommands
        {
            // With no controller, visibility comes from
            // DebuggerConsts.DefaultAllowedDebuggerCommands.
            get => controller.Value?.AllowedDebuggerCommands ?? DebuggerConsts.DefaultAllowedDebuggerCommands;
        }

        /// <summary>
        /// Gets the start button color.
        /// </summary>
        public static LightDarkColor RestartButtonColor { get; set; } = LightDarkColors.Blue;

        /// <summary>
        ///  Gets the stop button color.
        /// </summary>
        public static LightDarkColor StopButtonColor { get; set; }
            = LightDarkColors.Red;

        /// <summary>
        /// Gets the step into button color.
        /// </summary>
        public static LightDarkColor StepIntoButtonColor { get; set; }
            = LightDarkColors.Blue;

        /// <summary>
        /// Gets the step over button color.
        /// </summary>
        public static LightDarkColor StepOverButtonColor { get; set; }
            = LightDarkColors.Blue;

        /// <summary>
        /// Gets the step out button color.
        /// </summary>
        public static LightDarkColor StepOutButtonColor { get; set; }
            = LightDarkColors.Blue;

        /// <summary>
        /// Gets the start button color.
        /// </summary>
        public static LightDarkColor StartButtonColor { get; set; } = LightDarkColors.Green;

        /// <summary>
        /// Localizes all child items of this toolbar. After localization, you need to redraw UI.
        /// </summary>
        public virtual void Localize()
        {
            // Reapplies StringConsts texts; Start's text is then overwritten by the controller's
            // StartDebugMenuText on the next enabled-state update.
            LoadFromResource();
        }

        /// <summary>
        /// Changes shortcut key of an arbitrary menu item.
        /// <see cref="FindMenuItem"/> is used to find the menu item.
        /// If the menu item is not found, nothing is done.
        /// </summary>
        /// <param name="name">Menu item name which should be found in the current menu.</param>
        /// <param name="keys"></param>
        public virtual void UpdateShortcut(string name, Keys keys)
        {
            // The lookup matches on Text, not Name, so the name passed here must be the displayed,
            // localized caption.
            var menuItem = FindMenuItem(name);

            if (menuItem != null)
                menuItem.ShortcutKeys = keys;
        }

        /// <summary>
        /// Gets the menu item from the items of this menu using the specified menu item name.
        /// Returns <c>null</c> if there is no menu item with the specified name.
        /// </summary>
        /// <param name="name">The name of the menu item to be found.</param>
        /// <returns></returns>
        public virtual MenuItem? FindMenuItem(string name)
        {
            foreach (var item in Items)
            {
                // Ordinal, case-sensitive comparison of the displayed text; only direct children
                // are searched, nested submenus are not.
                if (string.Compare(item.Text, name) == 0)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Updates menu items visibility.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/>
        /// instance containing the event data.</param>
        public virtual void OnUpdateItemsVisible(object? sender, EventArgs e)
        {
            // Each item is shown only when its flag is set in AllowedDebuggerCommands; the
            // property is re-read per item, each time going through the weak reference.
            this.StartDebugMenuItem.Visible = this.AllowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.Start);
            this.StartWithoutDebugMenuItem.Visible =
                this.AllowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.StartWithoutDebug);
            this.StopDebugMenuItem.Visible = this.AllowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.Stop);
            this.CompileMenuItem.Visible = this.AllowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.Compile);
            this.DebugBreakMenuItem.Visible = this.AllowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.Break);
            this.StepIntoMenuItem.Visible = this.AllowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.StepInto);
            this.StepOverMenuIem.Visible = this.AllowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.StepOver);
            this.StepOutMenuIem.Visible = this.AllowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.StepOut);
            this.EvaluateMenuItem.Visible = this.AllowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.EvaluateExpression);
            this.RunToCursorMenuItem.Visible = this.AllowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.RunToCursor);
        }

        /// <summary>
        /// Updates menu items enabled state.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/>
        /// instance containing the event data.</param>
        public virtual void OnUpdateItemsEnabled(object? sender, EventArgs e)
        {
            // A null controller or null Can* value counts as false, so every item is disabled
            // without a controller.
            bool GetEnabled(bool? enabled) => IsDebugEnabled && enabled.GetValueOrDefault();

            // With no controller the Start item shows an empty caption, not the localized default.
            this.StartDebugMenuItem.Text = Controller?.StartDebugMenuText ?? string.Empty;
            this.StartDebugMenuItem.IsEnabled = GetEnabled(Controller?.CanStartDebug);
            this.CompileMenuItem.IsEnabled = GetEnabled(Controller?.CanCompile);
            this.StartWithoutDebugMenuItem.IsEnabled = GetEnabled(Controller?.CanStartWithoutDebug);
            this.StopDebugMenuItem.IsEnabled = GetEnabled(Controller?.CanStop);
            this.DebugBreakMenuItem.IsEnabled = GetEnabled(Controller?.CanBreak);
            this.StepOutMenuIem.IsEnabled = GetEnabled(Controller?.CanStepOut);
            this.EvaluateMenuItem.IsEnabled = GetEnabled(Controller?.CanEvaluate);
            this.RunToCursorMenuItem.IsEnabled = GetEnabled(Controller?.CanRunToCursor);
            this.StepOverMenuIem.IsEnabled = GetEnabled(Controller?.CanStepOver);
            this.StepIntoMenuItem.IsEnabled = GetEnabled(Controller?.CanStepInto);
        }

        private ImageSet GetImg(SvgImage svg, Color? color = null)
        {
            // Colors are only overridden when UseColorImages is true; a null color is passed
            // through unchanged for items without an assigned button color.
            if (UseColorImages)
                svg.SetColorOverride(KnownSvgColor.Default, IsDarkBackground, color);
            // Images are produced at 16 pixels for the current background, light or dark.
            return svg.AsNormal(16, IsDarkBackground);
        }

        /// <summary>
        /// Run to Cursor gets no image here.
        /// </summary>
        private void InitImages()
        {
            CompileMenuItem.Image = GetImg(KnownDebugSvgImages.ImgCompile, StartButtonColor);
            StartDebugMenuItem.Image = GetImg(KnownDebugSvgImages.ImgStartDebug, StartButtonColor);
            StartWithoutDebugMenuItem.Image = GetImg(KnownDebugSvgImages.ImgStartNoDebug, StartButtonColor);
            StepIntoMenuItem.Image = GetImg(KnownDebugSvgImages.ImgStepIn, StepIntoButtonColor);
            StepOverMenuIem.Image = GetImg(KnownDebugSvgImages.ImgStepOver, StepOverButtonColor);
            StepOutMenuIem.Image = GetImg(KnownDebugSvgImages.ImgStepOut, StepOutButtonColor);
            DebugBreakMenuItem.Image = GetImg(KnownDebugSvgImages.ImgBreakAll);
            StopDebugMenuItem.Image = GetImg(KnownDebugSvgImages.ImgStop, StopButtonColor);
            EvaluateMenuItem.Image = GetImg(KnownDebugSvgImages.ImgEvaluate);
        }

        /// <summary>
        /// Break is given its text last; it has no shortcut.
        /// </summary>
        private void LoadFromResource()
        {
            CompileMenuItem.Text = StringConsts.DebuggerCompile;
            StartDebugMenuItem.Text = StringConsts.DebuggerStart;
            StartWithoutDebugMenuItem.Text = StringConsts.StartWithoutDebugging;
            StopDebugMenuItem.Text = StringConsts.DebuggerStop;
            StepIntoMenuItem.Text = StringConsts.DebuggerStepInto;
            StepOverMenuIem.Text = StringConsts.DebuggerStepOver;
            StepOutMenuIem.Text = StringConsts.DebuggerStepOut;
            EvaluateMenuItem.Text = StringConsts.DebuggerEvaluate;
            RunToCursorMenuItem.Text = StringConsts.RunToCursor;
            DebugBreakMenuItem.Text = StringConsts.DebuggerBreak;
        }
    }
}
