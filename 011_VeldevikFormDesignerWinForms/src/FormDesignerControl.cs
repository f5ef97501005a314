using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Common.License;
using Veldevik.FormDesigner.WinForms.License;

namespace Veldevik.FormDesigner.WinForms
{
    /// <exclude/>
    [DesignerCategory("Code")]
    [ToolboxBitmap(typeof(FormDesignerControl), "Images.FormDesignerControl.Icon.bmp")]
    [LicenseProvider(typeof(FormDesignerWinFormsLicenseProvider))]
    public class FormDesignerControl : Control,
        IFormDesignerControl, ITypeDiscoveryService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormDesignerControl"/> class.
        /// </summary>
        public FormDesignerControl()
        {
            // License validation runs before Initialize, so if it throws, no panel, commands, key
            // bindings or designer context are created.
            MessageBoxHandler.Init();
            ComponentLicenseManager.ValidateLicense(typeof(FormDesignerControl), this);

            // Initialize must come first: Reload goes through SetContext, which uses
            // designSurfacePanel, and only InitializeControls creates that panel.
            Initialize();
            // Source is still null here, so the first context is built from a null source.
            // Assigning Source later reloads again.
            Reload();
        }

        /// <summary>
        /// Occurs when type discovery is requested.
        /// </summary>
        public event EventHandler<TypeDiscoveryEventArgs> TypeDiscoveryRequested;

        /// <summary>
        /// Occurs when designer raises an event that indicates that command state has changed.
        /// </summary>
        public event EventHandler CommandStateChanged;

        /// <summary>
        /// Occurs when designer requests to show component properties.
        /// </summary>
        public event EventHandler ShowPropertiesRequested;

        /// <summary>
        /// Occurs when designer requests to view code.
        /// </summary>
        public event EventHandler ViewCodeRequested;

        /// <summary>
        /// Occurs when the user clicks on a line reported in <see cref="IFormDesignerControl.DesignerCompilerErrors"/>
        /// </summary>
        public event EventHandler<DesignerCompilerErrorClickEventArgs> CompilerErrorClick;

        /// <summary>
        /// Occurs when the content being edited by the designer has been changed.
        /// The content is either the designer file when <see cref="AutoSaveToSource"/> is true or 
        /// <see cref="Source"/> otherwise.
        /// </summary>
        public event EventHandler DesignedContentChanged;

        /// <summary>
        /// Occurs when designer host has been changed.
        /// </summary>
        public event EventHandler DesignerHostChanged;

        /// <summary>
        /// Occurs when a component is changed.
        /// </summary>
        public event EventHandler<ComponentChangedEventArgs> ComponentChanged;

        /// <summary>
        /// Occurs when a component is about to be added to the tray of the form designer.
        /// </summary>
        public event EventHandler<ComponentEventArgs> ComponentAdding;

        /// <summary>
        /// Occurs when a component has been added to the tray of the form designer.
        /// </summary>
        public event EventHandler<ComponentEventArgs> ComponentAdded;

        /// <summary>
        /// Occurs when a component has been removed from the tray of the form designer.
        /// </summary>
        public event EventHandler<ComponentEventArgs> ComponentRemoved;

        /// <summary>
        /// Occurs when a key is being pressed while the designer has focus. 
        /// </summary>
        public event KeyEventHandler DesignSurfaceKeyDown;

        /// <summary>
        /// Occurs when designer faces an issue during loading.
        /// </summary>
        public event EventHandler<DesignerLoadingErrorEventArgs> LoadingErrorOccured;

        /// <summary>
        /// Occurs when designer requests showing code for component event.
        /// </summary>
        public event EventHandler<NavigateToUserMethodRequestedEventArgs> NavigateToUserMethodRequested;

        /// <summary>
        /// Occurs when designer component selection has been changed.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Occurs when designer component referenced assemblies has been changed.
        /// </summary>
        public event EventHandler ReferencedAssembliesChanged;

        private const bool AutoSaveToSourceDefaultValue = true;

        private const bool AutoAddComponentAssemblyReferencesDefaultValue = true;

        /// <summary>
        /// EnsureFilePathIsUserCodePath strips this suffix. The comparison ignores case, so
        /// "Main.designer.cs" matches as well.
        /// </summary>
        private const string DesignerFileNameSuffix = ".Designer";

        /// <summary>
        /// True while an Application.Idle handler is pending, so repeated requests in one busy
        /// period raise CommandStateChanged only once.
        /// </summary>
        private bool commandStateChangedDelayed;

        /// <summary>
        /// SetContext replaces this on every Reload. It is null before the first context, after
        /// Dispose, and when CreateContext returns null, so every reader checks it.
        /// </summary>
        private IFormDesignerHostContext context;
        private IFormDesignerCommands designerCommands;

        private Panel designSurfacePanel;

        private IFormDesignerDataSource source;
        private IToolboxControl toolboxControl;
        private DesignerImportedNamespaces importedNamespaces = DesignerImportedNamespaces.DefaultForVisualBasic;
        private DesignerReferencedAssemblies referencedAssemblies = DesignerReferencedAssemblies.DefaultForCSharp;

        /// <summary>
        /// Caller-owned storage. The code in this class never reads or writes its entries.
        /// </summary>
        private IDictionary<string, object> userData = new Dictionary<string, object>();

        /// <summary>
        /// Gets designer options like snap settings, grid size etc.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("Gets designer options like snap settings, grid size etc.")]
        [Category("Behavior")]
        public FormDesignerOptions Options
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets whether designer will automatically save the code on each change,
        /// including the serialization of the form layout.
        /// </summary>
        [DefaultValue(AutoSaveToSourceDefaultValue)]
        [Category("Behavior")]
        public bool AutoSaveToSource
        {
            get;
            set;
        } = AutoSaveToSourceDefaultValue;

        /// <summary>
        /// Gets or sets whether Form Designer should automatically add assemblies needed
        /// for components that are added to a component tray (non-visual) or to a designer
        /// panel (visual).
        /// </summary>
        [DefaultValue(AutoAddComponentAssemblyReferencesDefaultValue)]
        [Category("Behavior")]
        public bool AutoAddComponentAssemblyReferences
        {
            get;
            set;
        } = AutoAddComponentAssemblyReferencesDefaultValue;

        /// <summary>
        /// Gets designer commands.
        /// </summary>
        [Browsable(false)]
        public IFormDesignerCommands DesignerCommands
        {
            get
            {
                return designerCommands;
            }
        }

        /// <summary>
        /// Gets designer host.
        /// </summary>
        [Browsable(false)]
        public IDesignerHost DesignerHost
        {
            get
            {
                if (context != null)
                {
                    return context.DesignerHost;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets imports that are used by the designer; these imports are used
        /// both in table files as "imports" statements (VB) and in user code.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DesignerImportedNamespaces ImportedNamespaces
        {
            get
            {
                return importedNamespaces;
            }

            set
            {
                importedNamespaces = value;
            }
        }

        /// <summary>
        /// Gets user data.
        /// </summary>
        [Browsable(false)]
        public IDictionary<string, object> UserData
        {
            get
            {
                return userData;
            }
        }

        /// <summary>
        /// Gets a value indicating whether designer has unsaved modifications.
        /// </summary>
        [Browsable(false)]
        public bool IsModified
        {
            get
            {
                // Without a context or loader this reports no modifications rather than throwing.
                if (context == null || context.DesignerLoader == null)
                {
                    return false;
                }

                return context.DesignerLoader.IsModified;
            }
        }

        /// <summary>
        /// Gets a value indicating whether designer host is being created.
        /// </summary>
        [Browsable(false)]
        public bool IsBeingLoaded
        {
            // True whenever no designer host exists, including when CreateContext returned null.
            // OnComponentAdded uses it to skip assembly reference discovery.
            get { return DesignerHost == null; }
        }

        /// <summary>
        /// Gets or sets callback that returns a value indicating that form does not allows to 
        /// directly serialize current form design to code, but requires to do smart diff with existing code that has
        /// unsaved changes.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<IFormDesignerControl, bool> IsSmartDiffCodeSerializationRequired { get; set; }

        /// <summary>
        /// Gets primary selection component or null.
        /// </summary>
        [Browsable(false)]
        public IComponent PrimarySelection
        {
            get
            {
                if (context == null)
                {
                    return null;
                }

                return context.PrimarySelection;
            }
        }

        /// <summary>
        /// Gets or sets assemblies that should be referenced when generating
        /// user code or when embedding assemblies into a .resources file (typically
        /// with the help of <see cref="FormDesignerInfo.AssemblyReferences"/>).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DesignerReferencedAssemblies ReferencedAssemblies
        {
            get
            {
                return referencedAssemblies;
            }

            set
            {
                referencedAssemblies = value;
                // Raised on every assignment, even when the same instance is assigned again.
                // TryAddComponentAssemblyReferences assigns through here, so each added component
                // raises it.
                ReferencedAssembliesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets selected components.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<IComponent> SelectedComponents
        {
            get
            {
                if (context == null)
                {
                    // Returns an empty array rather than null so callers can enumerate without a
                    // check.
                    return new IComponent[0];
                }

                return context.SelectedComponents;
            }

            set
            {
                if (context == null)
                {
                    // A selection assigned before a context exists is dropped, not kept for the
                    // next context.
                    return;
                }

                context.SelectedComponents = value;
            }
        }

        /// <summary>
        /// Gets designer service container.
        /// </summary>
        [Browsable(false)]
        public IServiceContainer ServiceContainer
        {
            get
            {
                if (context == null)
                {
                    return null;
                }

                return context.ServiceContainer;
            }
        }

        /// <summary>
        /// Gets or sets source code.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IFormDesignerDataSource Source
        {
            get
            {
                return source;
            }

            set
            {
                // Interface operands compare by reference. Assigning the same data source object
                // again does not reload; call Reload to force one.
                if (source == value)
                {
                    return;
                }

                source = value;
                // Every new source disposes the current context and builds a fresh one.
                Reload();
            }
        }

        /// <summary>
        /// Gets or sets toolbox control.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        public IToolboxControl ToolboxControl
        {
            get
            {
                return toolboxControl;
            }

            set
            {
                if (toolboxControl == value)
                {
                    return;
                }

                toolboxControl = value;
                // The toolbox goes to the current context now, and SetContext passes it again to
                // each new context, so the two can be set in either order.
                SetToolboxControlToContext();
            }
        }

        /// <summary>
        /// Gets key bindings that specify which commands to execute on which key press.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<CommandKeyBinding> CommandKeyBindings { get; private set; }

        internal bool DesignTime
        {
            get
            {
                // This reads LicenseManager.UsageMode instead of DesignMode, which depends on the
                // component having a site.
                return LicenseManager.UsageMode == LicenseUsageMode.Designtime;
            }
        }

        /// <summary>
        /// Tells the designer that a component has been updated - typically used to
        /// sync UI settings with the component when it is modified smart-tag UI.
        /// </summary>
        /// <param name="changedComponent">Changed component.</param>
        public void RaiseComponentChanged(object changedComponent)
        {
            // Does nothing when no context exists.
            context?.RaiseComponentChanged(changedComponent);
        }

        /// <summary>
        /// Gets localization language of root component.
        /// </summary>
        /// <returns>Language.</returns>
        public CultureInfo GetLocalizationLanguage()
        {
            // Throws when the root component has no language extender.
            object extender = GetLanguageExtenderProvider();

            // GetLanguage is looked up by name through reflection because the extender type is not
            // referenced here. A missing method or a null DesignerHost ends in an exception.
            return (CultureInfo)extender.GetType().GetMethod("GetLanguage").Invoke(extender, new object[] { DesignerHost.RootComponent });
        }

        /// <summary>
        /// Sets localization language of root component.
        /// </summary>
        /// <param name="language">Language.</param>
        public void SetLocalizationLanguage(CultureInfo language)
        {
            object extender = GetLanguageExtenderProvider();

            // Same reflection route as GetLocalizationLanguage, passing the root component and the
            // new culture as the two arguments.
            extender.GetType().GetMethod("SetLanguage").Invoke(extender, new object[] { DesignerHost.RootComponent, language });
        }

        /// <summary>
        /// Shows designer properties window.
        /// </summary>
        /// <param name="sender">Issuer.</param>
        /// <param name="e">Parameters.</param>
        public void ShowPropertiesWindow(object sender, EventArgs e)
        {
            OnPropertyWindowOpening();
        }

        /// <summary>
        /// Views the code associated with designed form.
        /// </summary>
        /// <param name="sender">Issuer.</param>
        /// <param name="e">Parameters.</param>
        public void ViewCode(object sender, EventArgs e)
        {
            OnViewCode();
        }

        /// <summary>
        /// Reloads the designer.
        /// </summary>
        public void Reload()
        {
            // Disposes the current context and builds a new one from Source. CreateContext is
            // virtual, so a subclass can supply its own context.
            SetContext(() => CreateContext(Source));
        }

        /// <summary>
        /// Saves the designed form.
        /// </summary>
        public void Save()
        {
            if (context != null)
            {
                // Without a context there is nothing to save, and the call does nothing.
                context.Save();
            }
        }

        /// <summary>
        /// Discovers known types of given <paramref name="baseType"/>.
        /// </summary>
        /// <param name="baseType">Base type.</param>
        /// <returns>Known types.</returns>
        public IList<Type> DiscoverKnownTypes(Type baseType)
        {
            // The types must match exactly. Passing a subclass of DataGridViewColumn as baseType
            // gets no built-in types.
            if (baseType == typeof(DataGridViewColumn))
            {
                // The six Windows Forms column types. ToArray makes the result fixed-size, so
                // callers must not add to it.
                return new List<Type>
                {
                    typeof(DataGridViewButtonColumn),
                    typeof(DataGridViewCheckBoxColumn),
                    typeof(DataGridViewComboBoxColumn),
                    typeof(DataGridViewImageColumn),
                    typeof(DataGridViewLinkColumn),
                    typeof(DataGridViewTextBoxColumn),
                }.ToArray();
            }

            return new List<Type>();
        }

        ICollection ITypeDiscoveryService.GetTypes(Type baseType, bool excludeGlobalTypes)
        {
            List<Type> result = new List<Type>();
            // Each handler gets its own TypeDiscoveryEventArgs, so one handler cannot overwrite
            // another's DiscoveredTypes. Results are joined in subscription order.
            if (TypeDiscoveryRequested != null)
            {
                foreach (Delegate d in TypeDiscoveryRequested.GetInvocationList())
                {
                    EventHandler<TypeDiscoveryEventArgs> h = (EventHandler<TypeDiscoveryEventArgs>)d;
                    TypeDiscoveryEventArgs discoveryArgs = new TypeDiscoveryEventArgs(baseType, excludeGlobalTypes);
                    h(this, discoveryArgs);
                    // A handler that leaves DiscoveredTypes null contributes nothing.
                    if (discoveryArgs.DiscoveredTypes != null)
                    {
                        result.AddRange(discoveryArgs.DiscoveredTypes);
                    }
                }
            }

            // Built-in types come last. Duplicates between handlers and built-ins are kept.
            result.AddRange(DiscoverKnownTypes(baseType));
            return result;
        }

        internal void OnCommandStateChanged()
        {
            if (CommandStateChanged != null)
            {
                CommandStateChanged(this, EventArgs.Empty);
            }
        }

        internal void OnPropertyWindowOpening()
        {
            if (ShowPropertiesRequested != null)
            {
                ShowPropertiesRequested(this, EventArgs.Empty);
            }
        }

        internal void OnViewCode()
        {
            if (ViewCodeRequested != null)
            {
                ViewCodeRequested(this, EventArgs.Empty);
            }
        }

        internal void OnCommandStateChangedDelayed()
        {
            // Merges calls: the first one subscribes to Application.Idle and later ones return at
            // once. Example: ten requests in one message burst give one CommandStateChanged.
            if (commandStateChangedDelayed)
            {
                return;
            }

            commandStateChangedDelayed = true;
            Application.Idle += Application_IdleInvokeCommandStateChanged;
        }

        internal void OnCompilerErrorClick(DesignerCompilerError error)
        {
            if (CompilerErrorClick != null)
            {
                CompilerErrorClick(this, new DesignerCompilerErrorClickEventArgs(error));
            }
        }

        internal void OnDesignedContentChanged()
        {
            if (DesignedContentChanged != null)
            {
                DesignedContentChanged(this, EventArgs.Empty);
            }
        }

        internal void OnLoadingErrorOccured(DesignerLoadingErrorEventArgs e)
        {
            if (LoadingErrorOccured != null)
            {
                LoadingErrorOccured(this, e);
            }
        }

        internal bool OnNavigateToUserMethodRequested(NavigateToUserMethodRequestedEventArgs e)
        {
            // Returns false when nobody listens, so the caller can tell that navigation was not
            // handled.
            if (NavigateToUserMethodRequested is null)
            {
                return false;
            }

            NavigateToUserMethodRequested(this, e);
            return true;
        }

        internal void OnSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        internal void OnComponentChanged(object component, MemberDescriptor member, object oldValue, object newValue)
        {
            if (ComponentChanged != null)
            {
                ComponentChanged(this, new ComponentChangedEventArgs(component, member, oldValue, newValue));
            }
        }

        internal void OnComponentAdded(IComponent component)
        {
            // ComponentAdding fires before references are added and ComponentAdded fires after, so
            // ComponentAdded handlers see the updated ReferencedAssemblies.
            if (ComponentAdding != null)
            {
                ComponentAdding(this, new ComponentEventArgs(component));
            }

            // Skipped while IsBeingLoaded is true, so components created without a host add no
            // references.
            if (AutoAddComponentAssemblyReferences && !IsBeingLoaded)
            {
                TryAddComponentAssemblyReferences(component);
            }

            if (ComponentAdded != null)
            {
                ComponentAdded(this, new ComponentEventArgs(component));
            }
        }

        internal void OnComponentRemoved(IComponent component)
        {
            if (ComponentRemoved != null)
            {
                ComponentRemoved(this, new ComponentEventArgs(component));
            }
        }

        /// <summary>
        /// If AutoAddComponentAssemblyReferences is true, this function examines the added
        /// component's type and its assembly. If the added component is non-visual, it also
        /// examines its properties and their editors and convertors. As the result of the examination,
        /// some newly discovered assemblies might be added as dependencies.
        /// </summary>
        /// <param name="component">Component.</param>
        protected virtual void TryAddComponentAssemblyReferences(IComponent component)
        {
            // The helper returns the collection to keep. Assigning through the property raises
            // ReferencedAssembliesChanged even when nothing was added.
            ReferencedAssemblies = ComponentAssemblyReferenceAdder.TryAddComponentAssemblyReferences(component, ReferencedAssemblies);
        }

        /// <summary>
        /// Creates context.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <returns>Context.</returns>
        protected virtual IFormDesignerHostContext CreateContext(IFormDesignerDataSource source)
        {
            return new FormDesignerHostContext(this, source);
        }

        /// <summary>
        /// Creates designer commands.
        /// </summary>
        /// <returns>Designer commands.</returns>
        protected virtual IFormDesignerCommands CreateDesignerCommands()
        {
            return new FormDesignerCommands(this);
        }

        /// <summary>
        /// Disposes native resources.
        /// </summary>
        /// <param name="disposing">Whether the object is being disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // The context is disposed only on the Dispose(true) path. Clearing the field makes
            // later IsModified, Save or SelectedComponents calls behave as if no context exists.
            if (disposing && context != null)
            {
                context.Dispose();
                context = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates default key bindings.
        /// </summary>
        /// <returns>Key bindings.</returns>
        protected virtual List<CommandKeyBinding> CreateDefaultKeyBindings()
        {
            // DesignerCommands is read while this list is built, so this must run after
            // designerCommands is set. TryFindCommandKeyBinding returns the first entry whose key,
            // modifiers and CanDo match.
            return new List<CommandKeyBinding>(new[]
            {
                new CommandKeyBinding(Keys.Z, Keys.Control, DesignerCommands.Undo, () => DesignerCommands.CanUndo),
                new CommandKeyBinding(Keys.Y, Keys.Control, DesignerCommands.Redo, () => DesignerCommands.CanRedo),
                new CommandKeyBinding(Keys.Delete, Keys.None, DesignerCommands.Delete, () => DesignerCommands.CanDelete),

                new CommandKeyBinding(Keys.X, Keys.Control, DesignerCommands.Cut, () => DesignerCommands.CanCut),
                new CommandKeyBinding(Keys.C, Keys.Control, DesignerCommands.Copy, () => DesignerCommands.CanCopy),
                new CommandKeyBinding(Keys.V, Keys.Control, DesignerCommands.Paste, () => DesignerCommands.CanPaste),

                new CommandKeyBinding(Keys.Down, Keys.None, DesignerCommands.KeyMoveDown, () => DesignerCommands.CanKeyMoveDown),
                new CommandKeyBinding(Keys.Up, Keys.None, DesignerCommands.KeyMoveUp, () => DesignerCommands.CanKeyMoveUp),
                new CommandKeyBinding(Keys.Left, Keys.None, DesignerCommands.KeyMoveLeft, () => DesignerCommands.CanKeyMoveLeft),
                new CommandKeyBinding(Keys.Right, Keys.None, DesignerCommands.KeyMoveRight, () => DesignerCommands.CanKeyMoveRight),

                new CommandKeyBinding(Keys.Down, Keys.Control, DesignerCommands.KeyNudgeDown, () => DesignerCommands.CanKeyNudgeDown),
                new CommandKeyBinding(Keys.Up, Keys.Control, DesignerCommands.KeyNudgeUp, () => DesignerCommands.CanKeyNudgeUp),
                new CommandKeyBinding(Keys.Left, Keys.Control, DesignerCommands.KeyNudgeLeft, () => DesignerCommands.CanKeyNudgeLeft),
                new CommandKeyBinding(Keys.Right, Keys.Control, DesignerCommands.KeyNudgeRight, () => DesignerCommands.CanKeyNudgeRight),

                new CommandKeyBinding(Keys.Down, Keys.Shift, DesignerCommands.KeySizeHeightIncrease, () => DesignerCommands.CanKeySizeHeightIncrease),
                new CommandKeyBinding(Keys.Up, Keys.Shift, DesignerCommands.KeySizeHeightDecrease, () => DesignerCommands.CanKeySizeHeightDecrease),
                new CommandKeyBinding(Keys.Left, Keys.Shift, DesignerCommands.KeySizeWidthDecrease, () => DesignerCommands.CanKeySizeWidthDecrease),
                new CommandKeyBinding(Keys.Right, Keys.Shift, DesignerCommands.KeySizeWidthIncrease, () => DesignerCommands.CanKeySizeWidthIncrease),

                new CommandKeyBinding(Keys.Down, Keys.Shift | Keys.Control, DesignerCommands.KeyNudgeHeightIncrease, () => DesignerCommands.CanKeyNudgeHeightIncrease),
                new CommandKeyBinding(Keys.Up, Keys.Shift | Keys.Control, DesignerCommands.KeyNudgeHeightDecrease, () => DesignerCommands.CanKeyNudgeHeightDecrease),
                new CommandKeyBinding(Keys.Left, Keys.Shift | Keys.Control, DesignerCommands.KeyNudgeWidthDecrease, () => DesignerCommands.CanKeyNudgeWidthDecrease),
                new CommandKeyBinding(Keys.Right, Keys.Shift | Keys.Control, DesignerCommands.KeyNudgeWidthIncrease, () => DesignerCommands.CanKeyNudgeWidthIncrease),

                new CommandKeyBinding(Keys.Return, Keys.None, DesignerCommands.KeyDefaultAction, () => DesignerCommands.CanKeyDefaultAction),
                new CommandKeyBinding(Keys.Escape, Keys.None, DesignerCommands.KeyCancel, () => DesignerCommands.CanKeyCancel),
                new CommandKeyBinding(Keys.Tab, Keys.None, DesignerCommands.KeySelectNext, () => DesignerCommands.CanKeySelectNext),
                new CommandKeyBinding(Keys.Tab, Keys.Shift, DesignerCommands.KeySelectPrevious, () => DesignerCommands.CanKeySelectPrevious),
                new CommandKeyBinding(Keys.A, Keys.Control, DesignerCommands.SelectAll, () => DesignerCommands.CanSelectAll),
            });
        }

        /// <summary>
        /// Handles the keyboard shortcuts.
        /// </summary>
        /// <param name="keyCode">Key code.</param>
        /// <param name="modifiers">Modifiers.</param>
        /// <returns>True if the shortcut has been handled, false otherwise.</returns>
        protected virtual bool HandleKeyboardShortcuts(Keys keyCode, Keys modifiers)
        {
            CommandKeyBinding commandKeyBinding = TryFindCommandKeyBinding(keyCode, modifiers);
            if (commandKeyBinding is null)
            {
                return false;
            }

            // Do runs only after CanDo returned true during the lookup.
            commandKeyBinding.Do();

            return true;
        }

        /// <summary>
        /// Tries to find command key binding.
        /// </summary>
        /// <param name="keyCode">Key code.</param>
        /// <param name="modifiers">Modifiers.</param>
        /// <returns>Command key binding if found, null otherwise.</returns>
        protected virtual CommandKeyBinding TryFindCommandKeyBinding(Keys keyCode, Keys modifiers)
        {
            foreach (CommandKeyBinding binding in CommandKeyBindings)
            {
                // Modifiers must match exactly, not as flags: Ctrl+Shift+Z finds nothing even
                // though Ctrl+Z is bound. A binding whose CanDo is false is skipped, so a later
                // one for the same keys can still match.
                if (modifiers == binding.Modifiers && keyCode == binding.KeyCode && binding.CanDo())
                {
                    return binding;
                }
            }

            return null;
        }

        private static bool IsArrowKey(Keys key)
        {
            return key == Keys.Up ||
                key == Keys.Down ||
                key == Keys.Left ||
                key == Keys.Right;
        }

        private object GetLanguageExtenderProvider()
        {
            // We cannot just get LanguageExtender control as we are
            // in assembly that does not have it as reference.

            IComponent actualProvider = DesignerHost.RootComponent;
            // Casting a missing service gives null, and the next line then fails, so the host must
            // provide IExtenderListService.
            IExtenderListService extenderListService = (IExtenderListService)DesignerHost.GetService(typeof(IExtenderListService));
            IExtenderProvider[] extenders = extenderListService.GetExtenderProviders();
            foreach (IExtenderProvider extender in extenders)
            {
                // The extender is matched by a type-name substring plus CanExtend on the root
                // component. The first match wins.
                if (extender.GetType().Name.Contains("LanguageExtenders") && extender.CanExtend(actualProvider))
                {
                    return extender;
                }
            }

            throw new Exception("Language ExtenderProvider not found.");
        }

        private void AddDesignerControlToDesignSurfacePanel()
        {
            Control designerControl = context != null ? context.DesignerControl : null;
            if (designerControl != null)
            {
                // These handlers are detached in ClearDesignSurfacePanel, which expects this to be
                // the panel's only control.
                designerControl.KeyDown += DesignerControl_KeyDown;
                designerControl.PreviewKeyDown += DesignerControl_PreviewKeyDown;

                designerControl.Dock = DockStyle.Fill;
                designSurfacePanel.Controls.Add(designerControl);
            }
        }

        private void Application_IdleInvokeCommandStateChanged(object sender, EventArgs e)
        {
            // Unsubscribe and clear the flag before raising, so a handler that asks again
            // schedules a new idle pass instead of being ignored.
            Application.Idle -= Application_IdleInvokeCommandStateChanged;
            commandStateChangedDelayed = false;

            OnCommandStateChanged();
        }

        private void ClearDesignSurfacePanel()
        {
            if (designSurfacePanel.Controls.Count == 0)
            {
                return;
            }

            // The panel is expected to hold exactly the one designer control added by
            // AddDesignerControlToDesignSurfacePanel.
            Check.Verify(designSurfacePanel.Controls.Count == 1);
            Control designerControl = designSurfacePanel.Controls[0];
            // Detach before removing so the old control no longer calls into this instance.
            designerControl.KeyDown -= DesignerControl_KeyDown;
            designerControl.PreviewKeyDown -= DesignerControl_PreviewKeyDown;
            designSurfacePanel.Controls.Clear();
        }

        private void DesignerControl_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // When keys are handled by the designer (such as arrow keys), greedy containers (such as TableLayoutPanel)
            // do not call OnKeyDown events.
            e.IsInputKey = TryFindCommandKeyBinding(e.KeyCode, e.Modifiers) != null;
            // The KeyEventArgs built here is new, so its Handled value is not passed back to the
            // preview event.
            if (IsArrowKey(e.KeyCode))
            {
                HandleKeyDown(new KeyEventArgs(e.KeyData));
            }
        }

        private void DesignerControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Arrow keys were already passed to the shortcut handler in PreviewKeyDown.
            if (IsArrowKey(e.KeyCode))
            {
                e.Handled = true;
                return;
            }

            HandleKeyDown(e);
        }

        private void HandleKeyDown(KeyEventArgs e)
        {
            // Handled only says whether a shortcut ran. DesignSurfaceKeyDown is raised either way
            // and its handlers can change Handled.
            e.Handled = HandleKeyboardShortcuts(e.KeyCode, e.Modifiers);

            DesignSurfaceKeyDown?.Invoke(this, e);
        }

        /// <summary>
        /// Example: "C:\Forms\Main.Designer.cs" becomes "C:\Forms\Main.cs", and "Main.cs" comes
        /// back unchanged. Only the suffix right before the last extension is removed.
        /// </summary>
        private string EnsureFilePathIsUserCodePath(string path)
        {
            string result = path;

            string directory = System.IO.Path.GetDirectoryName(path);
            string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(path);
            if (fileNameWithoutExtension.EndsWith(DesignerFileNameSuffix, StringComparison.OrdinalIgnoreCase))
            {
                string extension = System.IO.Path.GetExtension(path);
                string userCodeFileNameWithoutExtension = fileNameWithoutExtension.Substring(
                    0, fileNameWithoutExtension.Length - DesignerFileNameSuffix.Length);
                // For a bare file name the directory is empty, so Combine yields just the name.
                result = System.IO.Path.Combine(directory, userCodeFileNameWithoutExtension) + extension;
            }

            return result;
        }

        private void ExecuteMenuCommand(CommandID commandId)
        {
            IMenuCommandService menuCommandService = ServiceContainer.Resolve<IMenuCommandService>();
            menuCommandService.GlobalInvoke(commandId);
        }

        private void Initialize()
        {
            // Options is created before the design-mode check, so it is never null for the
            // Content-serialized property.
            Options = new FormDesignerOptions(this);

            // In design mode no commands, key bindings or panel are created.
            if (DesignMode)
            {
                return;
            }

            designerCommands = CreateDesignerCommands();
            // Must follow CreateDesignerCommands, because the bindings read DesignerCommands.
            CommandKeyBindings = CreateDefaultKeyBindings();
            // Goes through the property and raises ReferencedAssembliesChanged. Initialize runs
            // only from the constructor, so no subscriber exists yet.
            ReferencedAssemblies = DesignerReferencedAssemblies.DefaultForCSharp;
            InitializeControls();
        }

        private void InitializeControls()
        {
            designSurfacePanel = new Panel();
            Controls.Add(designSurfacePanel);
            designSurfacePanel.Dock = DockStyle.Fill;
        }

        private void SetContext(Func<IFormDesignerHostContext> makeNewContextFunc)
        {
            // ClearDesignSurfacePanel has to be before call of context.Dispose() because
            // context.Dispose() might cause recreation of AutoFormDesignerControl with call to Reload();
            // as a result duplicates of object will be in AutoFormDesignerControl.Designer.cs file
            ClearDesignSurfacePanel();

            if (context != null)
            {
                context.Dispose();
                context = null;
            }

            // The context field is null between disposal and this assignment. A null result leaves
            // the control without a designer.
            context = makeNewContextFunc();

            if (context != null)
            {
                AddDesignerControlToDesignSurfacePanel();
                SetToolboxControlToContext();
            }

            // Raised on every reload, including when the new context is null.
            DesignerHostChanged?.Invoke(this, EventArgs.Empty);
        }

        private void SetToolboxControlToContext()
        {
            if (context != null)
            {
                context.ToolboxService.ToolboxControl = toolboxControl;
            }
        }
    }
}
