using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.Globalization;
using Veldevik.Common;
using Veldevik.Common.License;
using Veldevik.FormDesigner.WinForms.License;
using Veldevik.FormDesigner.WinForms.Messaging;
using Veldevik.FormDesigner.WinForms.Properties;
using Veldevik.FormDesigner.WinForms.Utils;

namespace Veldevik.FormDesigner.WinForms
{
	/// <summary>Winforms designer control implementing <see cref="IFormDesignerControl"/>.</summary>
	[DesignerCategory("Code")]
	[ToolboxBitmap(typeof(FormDesignerControl), "Images.FormDesignerControl.Icon.bmp")]
	[LicenseProvider(typeof(FormDesignerWinFormsLicenseProvider))]
	public class FormDesignerControl : Control, IFormDesignerControl, ITypeDiscoveryService
	{
		private const bool AutoSaveToSourceDefaultValue = true;
		private const bool AutoAddComponentAssemblyReferencesDefaultValue = true;
		private const string DesignerFileNameSuffix = ".Designer";
		private const string ResourceFileNameExtension = ".resx";

		private bool commandStateChangedDelayed;
		private IFormDesignerHostContext context;
		private IFormDesignerCommands designerCommands;
		private DesignerImportedNamespaces importedNamespaces = DesignerImportedNamespaces.DefaultForVisualBasic;
		private DesignerReferencedAssemblies referencedAssemblies = DesignerReferencedAssemblies.DefaultForCSharp;
		private Panel designSurfacePanel;
		private IFormDesignerDataSource source;
		private IDictionary<string, object> userData = new Dictionary<string, object>();
		private IToolboxControl toolboxControl;

		/// <summary>Occurs when the designer wants to discover types.</summary>
		public event EventHandler<TypeDiscoveryEventArgs> TypeDiscoveryRequested;

		/// <summary>Occurs on state changed raised by <see cref="IFormDesignerCommands"/>.</summary>
		public event EventHandler CommandStateChanged;

		/// <summary>
		/// Occurs when the user requests properties for an element
		/// and thus express interest in displaying the property window.
		/// </summary>
		public event EventHandler ShowPropertiesRequested;

		/// <summary>Occurs when the user requests to view the code for an element and thus express interest in displaying the source.</summary>
		public event EventHandler ViewCodeRequested;

		/// <summary>Occurs when a compiler error "hyperlink" gets clicked.</summary>
		public event EventHandler<DesignerCompilerErrorClickEventArgs> CompilerErrorClick;

		/// <summary>Occurs when content changed.</summary>
		public event EventHandler DesignedContentChanged;

		/// <summary>Occurs when designer host changed.</summary>
		public event EventHandler DesignerHostChanged;

		/// <summary>Occurs when designer component changed. This event is duplicated from <see cref="IDesignerHost"/> via the host context.</summary>
		public event EventHandler<ComponentChangedEventArgs> ComponentChanged;

		/// <summary>Occurs when designer component is being added.</summary>
		public event EventHandler<ComponentEventArgs> ComponentAdding;

		/// <summary>Occurs when designer component gets added. This event is duplicated from <see cref="IDesignerHost"/> via the host context.</summary>
		public event EventHandler<ComponentEventArgs> ComponentAdded;

		/// <summary>Occurs when designer component gets removed. This event is duplicated from <see cref="IDesignerHost"/> via the host context.</summary>
		public event EventHandler<ComponentEventArgs> ComponentRemoved;

		/// <summary>Occurs when designer surface receives a key down event.</summary>
		public event KeyEventHandler DesignSurfaceKeyDown;

		/// <summary>
		/// Occurs when a form or control cannot be loaded by the designer. The <see cref="DesignerLoadingErrorEventArgs.Action"/> represents the action
		/// that the designer will perform as a result of receiving this event. It can be set to <see cref="IgnoreOnceAction.ReloadDesigner"/> to cause
		/// the designer to try again (e.g. to wait until the cause of the designer error has been handled) or to <see cref="IgnoreOnceAction.StopDesignerLoading"/>
		/// to give up trying to show the designer.
		/// </summary>
		public event EventHandler<DesignerLoadingErrorEventArgs> LoadingErrorOccured;

		/// <summary>Occurs when navigation to a user-written method is requested (e.g. from the Properties Window).</summary>
		public event EventHandler<NavigateToUserMethodRequestedEventArgs> NavigateToUserMethodRequested;

		/// <summary>Occurs when the component selection has changed.</summary>
		public event EventHandler SelectionChanged;

		/// <summary>Occurs when referenced assemblies changed.</summary>
		public event EventHandler ReferencedAssembliesChanged;

		/// <summary>Gets designer options like snap settings, grid size etc.</summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Gets designer options like snap settings, grid size etc.")]
		[Category("Behavior")]
		public FormDesignerOptions Options { get; private set; }

		/// <summary>Gets the form designer's commands.</summary>
		[Browsable(false)]
		public IFormDesignerCommands DesignerCommands
		{
			get { return designerCommands; }
		}

		/// <summary>Gets the designer's <see cref="DesignerHost"/>. If the first <see cref="Reload()"/>
		/// has not been done or it has failed the <see cref="DesignerHost"/> will be <see langword="null"/>.</summary>
		[Browsable(false)]
		public IDesignerHost DesignerHost
		{
			get { return context == null ? null : context.DesignerHost; }
		}

		/// <summary>Gets or sets imported namespaces.</summary>
		[Browsable(false)]
		public DesignerImportedNamespaces ImportedNamespaces
		{
			get { return importedNamespaces; }
			set { importedNamespaces = value; }
		}

		/// <summary>A generic dictionary for user data.</summary>
		[Browsable(false)]
		public IDictionary<string, object> UserData => userData;

		/// <summary>Gets a value indicating whether this designer has been modified since its creation or last load.</summary>
		[Browsable(false)]
		public bool IsModified
		{
			// Reports false when there is no context or no loader, rather than failing.
			get { return context == null || (context.DesignerLoader == null) ? false : context.DesignerLoader.IsModified; }
		}

		/// <summary>Indicates whether designer is being loaded or not.</summary>
		[Browsable(false)]
		public bool IsBeingLoaded
		{
			// Also true when no context exists at all, not only while a load is in progress.
			get { return DesignerHost == null; }
		}

		/// <summary>
		/// Indicates whether smart diff of code serialization is required when save designer's content.
		/// Callback receives current designer and returns a boolean value.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Func<IFormDesignerControl, bool> IsSmartDiffCodeSerializationRequired { get; set; }

		/// <summary>Gets the primary selected component of the designer. This can be <see langword="null"/>.</summary>
		[Browsable(false)]
		public IComponent PrimarySelection
		{
			get { return context == null ? null : context.PrimarySelection; }
		}

		/// <summary>Gets or sets the referenced assemblies names of the designer.</summary>
		[Browsable(false)]
		public DesignerReferencedAssemblies ReferencedAssemblies
		{
			get { return referencedAssemblies; }
			set
			{
				referencedAssemblies = value;
				// Raised on every assignment, including when the same instance is assigned again.
				if (ReferencedAssembliesChanged != null)
					ReferencedAssembliesChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>Gets or sets the list of currently selected component set. This list can be empty, but never <see langword="null"/>.</summary>
		[Browsable(false)]
		public IEnumerable<IComponent> SelectedComponents
		{
			// Returns a new empty array when there is no context. The setter silently does nothing
			// in that state.
			get { return context == null ? new IComponent[0] : context.SelectedComponents; }
			set
			{
				if (context == null)
					return;
				context.SelectedComponents = value;
			}
		}

		/// <summary>Gets the <see cref="IServiceContainer"/> of the designer.</summary>
		[Browsable(false)]
		public IServiceContainer ServiceContainer
		{
			get { return context == null ? null : context.ServiceContainer; }
		}

		/// <summary>Gets or sets the data source of the designer. Setting a different source reloads the designer.</summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public IFormDesignerDataSource Source
		{
			get { return source; }
			set
			{
				// Only a different instance triggers a reload. To reload from the same source,
				// call Reload directly. Assigning null reloads with a null source.
				if (object.ReferenceEquals(source, value))
					return;
				source = value;
				Reload();
			}
		}

		/// <summary>Gets or sets the <see cref="IToolboxControl"/>. Default: <see langword="null"/>.</summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public IToolboxControl ToolboxControl
		{
			get { return toolboxControl; }
			set
			{
				if (object.ReferenceEquals(toolboxControl, value))
					return;
				// Pushes the new toolbox into the current context. Contexts created later receive
				// it in SetContext.
				toolboxControl = value;
				SetToolboxControlToContext();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether saving to the source should be automatic or on demand.
		/// By default it is set to true.
		/// </summary>
		[DefaultValue(AutoSaveToSourceDefaultValue)]
		[Category("Behavior")]
		public bool AutoSaveToSource { get; set; } = AutoSaveToSourceDefaultValue;

		/// <summary>Gets or sets a value indicating whether referenced assemblies should be automatically added after the user adds new components to the designed form or component.</summary>
		[DefaultValue(AutoAddComponentAssemblyReferencesDefaultValue)]
		[Category("Behavior")]
		public bool AutoAddComponentAssemblyReferences { get; set; } = AutoAddComponentAssemblyReferencesDefaultValue;

		#region Shortcuts

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public List<CommandKeyBinding> CommandKeyBindings { get; private set; }

		#endregion

		/// <summary>
		/// Based on the license manager's usage mode, which is independent of the control's
		/// DesignMode property.
		/// </summary>
		internal bool DesignTime => LicenseManager.UsageMode == LicenseUsageMode.Designtime;

		public FormDesignerControl()
		{
			ComponentLicenseManager.ValidateLicense(typeof(FormDesignerControl), this);

			this.Initialize();

			// Source is still null here, so the first context is created from a null source.
			// Assigning Source later triggers another reload.
			this.Reload();
		}

		public void RaiseComponentChanged(object changedComponent)
		{
			context?.RaiseComponentChanged(changedComponent);
		}

		public System.Globalization.CultureInfo GetLocalizationLanguage()
		{
			var languageExtenderProvider = this.GetLanguageExtenderProvider();
			// GetMethod returns null when the provider type has no public method with this name,
			// and Invoke then fails. The root component is always passed as the target.
			var method = languageExtenderProvider.GetType().GetMethod("GetLanguage");

			return (System.Globalization.CultureInfo)method.Invoke(languageExtenderProvider, 
				new object[] { DesignerHost.RootComponent });
		}

		public void SetLocalizationLanguage(System.Globalization.CultureInfo language)
		{
			var languageExtenderProvider = this.GetLanguageExtenderProvider();
			var method = languageExtenderProvider.GetType().GetMethod("SetLanguage");

			method.Invoke(languageExtenderProvider, new object[] { DesignerHost.RootComponent, language });
		}

		public void ShowPropertiesWindow(object sender, EventArgs e)
		{
			this.OnPropertyWindowOpening();
		}

		public void ViewCode(object sender, EventArgs e)
		{
			this.OnViewCode();
		}

		/// <summary>Reloads the designer. Resets the <see cref="IFormDesignerControl"/> and reloads it from <see cref="Source"/> source.</summary>
		public void Reload()
		{
			// The factory runs only after the old context has been disposed. This keeps two
			// contexts from existing at the same time.
			SetContext(() => CreateContext(Source));
		}

		/// <summary>Saves the current designer to the underlying <see cref="Source"/>.</summary>
		public void Save()
		{
			if (context != null)
				context.Save();
		}

		#region Override Methods

		/// <summary>
		/// Provides a list of known types for the WinForms designer, when needed.
		/// The default discovery provides a list of the supported Column types, so custom columns won't explicitly have to handled.
		/// </summary>
		/// <param name="baseType">The base type of type discovery.</param>
		public IList<Type> DiscoverKnownTypes(Type baseType)
		{
			// Only an exact match on DataGridViewColumn returns the column types. Querying a base
			// such as Component or a column subclass yields the empty list.
			if (baseType == typeof(DataGridViewColumn))
			{
				IList<Type> knownColumns = new List<Type>
				                           	{
				                           		typeof(DataGridViewButtonColumn),
				                           		typeof(DataGridViewCheckBoxColumn),
				                           		typeof(DataGridViewComboBoxColumn),
				                           		typeof(DataGridViewImageColumn),
				                           		typeof(DataGridViewLinkColumn),
				                           		typeof(DataGridViewTextBoxColumn),
				                           	};
				// Returns a fixed-size array, while the other branch returns a growable list.
				// Callers should not add to the result.
				return knownColumns.ToArray();
			}

			return new List<Type>();
		}

		#endregion

		#region Implementation of ITypeDiscoveryService

		ICollection ITypeDiscoveryService.GetTypes(Type baseType, bool excludeGlobalTypes)
		{
			var discoveredTypes = new List<Type>();
			if (TypeDiscoveryRequested != null)
			{
				// Each handler gets its own event args, so one handler's types never replace
				// another's. Results are concatenated without removing duplicates, and a null
				// DiscoveredTypes is skipped.
				foreach (EventHandler<TypeDiscoveryEventArgs> handler in TypeDiscoveryRequested.GetInvocationList())
				{
					var eventArgs = new TypeDiscoveryEventArgs(baseType, excludeGlobalTypes);
					handler(this, eventArgs);
					if (eventArgs.DiscoveredTypes != null)
						discoveredTypes.AddRange(eventArgs.DiscoveredTypes);
				}
			}
			// Built-in known types are appended after the handler results, so a DataGridViewColumn
			// query always includes the six stock column types.
			discoveredTypes.AddRange(DiscoverKnownTypes(baseType));
			return discoveredTypes;
		}

		#endregion

		# region Raising Events

		internal void OnCommandStateChanged()
		{
			if (CommandStateChanged != null)
				CommandStateChanged(this, EventArgs.Empty);
		}

		internal void OnPropertyWindowOpening()
		{
			if (ShowPropertiesRequested != null)
				ShowPropertiesRequested(this, EventArgs.Empty);
		}

		internal void OnViewCode()
		{
			if (ViewCodeRequested != null)
				ViewCodeRequested(this, EventArgs.Empty);
		}

		/// <summary>Called just before idle time when state changed event should be raised.</summary>
		internal void OnCommandStateChangedDelayed()
		{
			// Coalesces repeated requests into one CommandStateChanged. Ten calls before the next
			// idle produce a single event.
			if (commandStateChangedDelayed) return; // we're already waiting
			commandStateChangedDelayed = true;
			Application.Idle += Application_IdleInvokeCommandStateChanged;
		}

		internal void OnCompilerErrorClick(DesignerCompilerError error)
		{
			if (CompilerErrorClick != null)
				CompilerErrorClick(this, new DesignerCompilerErrorClickEventArgs(error));
		}

		internal void OnDesignedContentChanged()
		{
			if (DesignedContentChanged != null)
				DesignedContentChanged(this, EventArgs.Empty);
		}

		internal void OnLoadingErrorOccured(DesignerLoadingErrorEventArgs e)
		{
			if (LoadingErrorOccured != null)
				LoadingErrorOccured(this, e);
		}

		internal bool OnNavigateToUserMethodRequested(NavigateToUserMethodRequestedEventArgs e)
		{
			// The false result tells the caller that no one handled the navigation request.
			if (NavigateToUserMethodRequested == null)
				return false;
			NavigateToUserMethodRequested(this, e);
			return true;
		}

		/// <summary>Called when the selection has changed.</summary>
		internal void OnSelectionChanged()
		{
			if (SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}

		internal void OnComponentChanged(object component, MemberDescriptor member, object oldValue, object newValue)
		{
			if (ComponentChanged != null)
				ComponentChanged(this, new ComponentChangedEventArgs(component, member, oldValue, newValue));
		}

		internal void OnComponentAdded(IComponent component)
		{
			if (ComponentAdding != null)
				ComponentAdding(this, new ComponentEventArgs(component));

			// IsBeingLoaded is true while DesignerHost is null, so components added during
			// deserialization do not add references. Only components added after load do.
			if (AutoAddComponentAssemblyReferences && !IsBeingLoaded)
				TryAddComponentAssemblyReferences(component);

			// Raised after the references are added, so ComponentAdded handlers see the updated
			// ReferencedAssemblies, while ComponentAdding handlers see the old value.
			if (ComponentAdded != null)
				ComponentAdded(this, new ComponentEventArgs(component));
		}

		internal void OnComponentRemoved(IComponent component)
		{
			if (ComponentRemoved != null)
				ComponentRemoved(this, new ComponentEventArgs(component));
		}
		#endregion Raising Events

		/// <summary>Tries to add assembly references to <see cref="ReferencedAssemblies"/> found in the specified component's type and attributes where it is appropriate.</summary>
		/// <param name="component">The component.</param>
		protected virtual void TryAddComponentAssemblyReferences(IComponent component)
		{
			// Always assigns through the setter, so ReferencedAssembliesChanged fires on every
			// added component, even when no new reference was found.
			ReferencedAssemblies = ComponentAssemblyReferenceAdder.TryAddComponentAssemblyReferences(component, ReferencedAssemblies);
		}

		/// <summary>Create a context for the designer.</summary>
		protected virtual IFormDesignerHostContext CreateContext(IFormDesignerDataSource source)
		{
			return new FormDesignerHostContext(this, source);
		}

		/// <summary>Creates designer commands instance.</summary>
		/// <returns>New instance of the designer commands.</returns>
		protected virtual IFormDesignerCommands CreateDesignerCommands() => new FormDesignerCommands(this);

		/// <summary>Releases the unmanaged resources used by the control and its child controls and optionally releases the managed resources.</summary>
		/// <param name="disposing">
		/// <see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources. 
		/// </param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The context is released only on explicit disposal. Clearing the field makes the
				// properties afterwards return their no-context values (null, false, empty)
				// instead of touching a disposed context.
				if (context != null)
				{
					context.Dispose();
					context = null;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>Creates default key bindings for supported keyboard shortcuts.</summary>
		/// <returns></returns>
		protected virtual List<CommandKeyBinding> CreateDefaultKeyBindings()
		{
			// Each key and modifier pair appears once. The same arrow key means move with no
			// modifier, nudge with Control, resize with Shift, and nudge-resize with
			// Shift+Control. The CanX delegates are evaluated at key-press time, not when the list
			// is built.
			return new List<CommandKeyBinding>
			       	{
			       		new CommandKeyBinding(Keys.Z, Keys.Control, DesignerCommands.Undo, delegate { return DesignerCommands.CanUndo; }),
			       		new CommandKeyBinding(Keys.Y, Keys.Control, DesignerCommands.Redo, delegate { return DesignerCommands.CanRedo; }),
			       		new CommandKeyBinding(Keys.Delete, Keys.None, DesignerCommands.Delete, delegate { return DesignerCommands.CanDelete; }),
			       		new CommandKeyBinding(Keys.X, Keys.Control, DesignerCommands.Cut, delegate { return DesignerCommands.CanCut; }),
			       		new CommandKeyBinding(Keys.C, Keys.Control, DesignerCommands.Copy, delegate { return DesignerCommands.CanCopy; }),
			       		new CommandKeyBinding(Keys.V, Keys.Control, DesignerCommands.Paste, delegate { return DesignerCommands.CanPaste; }),
			       		new CommandKeyBinding(Keys.Down, Keys.None, DesignerCommands.KeyMoveDown,
			       		                      delegate { return DesignerCommands.CanKeyMoveDown; }),
			       		new CommandKeyBinding(Keys.Up, Keys.None, DesignerCommands.KeyMoveUp, delegate { return DesignerCommands.CanKeyMoveUp; }),
			       		new CommandKeyBinding(Keys.Left, Keys.None, DesignerCommands.KeyMoveLeft,
			       		                      delegate { return DesignerCommands.CanKeyMoveLeft; }),
			       		new CommandKeyBinding(Keys.Right, Keys.None, DesignerCommands.KeyMoveRight,
			       		                      delegate { return DesignerCommands.CanKeyMoveRight; }),
			       		new CommandKeyBinding(Keys.Down, Keys.Control, DesignerCommands.KeyNudgeDown,
			       		                      delegate { return DesignerCommands.CanKeyNudgeDown; }),
			       		new CommandKeyBinding(Keys.Up, Keys.Control, DesignerCommands.KeyNudgeUp,
			       		                      delegate { return DesignerCommands.CanKeyNudgeUp; }),
			       		new CommandKeyBinding(Keys.Left, Keys.Control, DesignerCommands.KeyNudgeLeft,
			       		                      delegate { return DesignerCommands.CanKeyNudgeLeft; }),
			       		new CommandKeyBinding(Keys.Right, Keys.Control, DesignerCommands.KeyNudgeRight,
			       		                      delegate { return DesignerCommands.CanKeyNudgeRight; }),
			       		new CommandKeyBinding(Keys.Down, Keys.Shift, DesignerCommands.KeySizeHeightIncrease,
			       		                      delegate { return DesignerCommands.CanKeySizeHeightIncrease; }),
			       		new CommandKeyBinding(Keys.Up, Keys.Shift, DesignerCommands.KeySizeHeightDecrease,
			       		                      delegate { return DesignerCommands.CanKeySizeHeightDecrease; }),
			       		new CommandKeyBinding(Keys.Left, Keys.Shift, DesignerCommands.KeySizeWidthDecrease,
			       		                      delegate { return DesignerCommands.CanKeySizeWidthDecrease; }),
			       		new CommandKeyBinding(Keys.Right, Keys.Shift, DesignerCommands.KeySizeWidthIncrease,
			       		                      delegate { return DesignerCommands.CanKeySizeWidthIncrease; }),
			       		new CommandKeyBinding(Keys.Down, Keys.Shift | Keys.Control, DesignerCommands.KeyNudgeHeightIncrease,
			       		                      delegate { return DesignerCommands.CanKeyNudgeHeightIncrease; }),
			       		new CommandKeyBinding(Keys.Up, Keys.Shift | Keys.Control, DesignerCommands.KeyNudgeHeightDecrease,
			       		                      delegate { return DesignerCommands.CanKeyNudgeHeightDecrease; }),
			       		new CommandKeyBinding(Keys.Left, Keys.Shift | Keys.Control, DesignerCommands.KeyNudgeWidthDecrease,
			       		                      delegate { return DesignerCommands.CanKeyNudgeWidthDecrease; }),
			       		new CommandKeyBinding(Keys.Right, Keys.Shift | Keys.Control, DesignerCommands.KeyNudgeWidthIncrease,
			       		                      delegate { return DesignerCommands.CanKeyNudgeWidthIncrease; }),
			       		new CommandKeyBinding(Keys.Return, Keys.None, DesignerCommands.KeyDefaultAction,
			       		                      delegate { return DesignerCommands.CanKeyDefaultAction; }),
			       		new CommandKeyBinding(Keys.Escape, Keys.None, DesignerCommands.KeyCancel,
			       		                      delegate { return DesignerCommands.CanKeyCancel; }),
			       		new CommandKeyBinding(Keys.Tab, Keys.None, DesignerCommands.KeySelectNext,
			       		                      delegate { return DesignerCommands.CanKeySelectNext; }),
			       		new CommandKeyBinding(Keys.Tab, Keys.Shift, DesignerCommands.KeySelectPrevious,
			       		                      delegate { return DesignerCommands.CanKeySelectPrevious; }),
			       		new CommandKeyBinding(Keys.A, Keys.Control, DesignerCommands.SelectAll,
			       		                      delegate { return DesignerCommands.CanSelectAll; }),
			       	};
		}

		/// <summary>Handles supported keyboard shortcuts.</summary>
		/// <param name="keyCode"><see cref="Keys" /> value representing pressed key code.</param>
		/// <param name="modifiers"><see cref="Keys" /> value representing keyboard modifiers.</param>
		/// <returns>True if shortcut is supported and properly handled, otherwise false.</returns>
		protected virtual bool HandleKeyboardShortcuts(Keys keyCode, Keys modifiers)
		{
			var commandKeyBinding = TryFindCommandKeyBinding(keyCode, modifiers);
			if (commandKeyBinding != null)
			{
				commandKeyBinding.Do();
				return true;
			}
			return false;
		}

		/// <summary>Attempts to find command key binding for specified key code and modifiers.</summary>
		/// <param name="keyCode"><see cref="Keys" /> value representing pressed key code.</param>
		/// <param name="modifiers"><see cref="Keys" /> value representing keyboard modifiers.</param>
		/// <returns>Refererence to instance of <see cref="CommandKeyBinding" /> if found, otherwise null.</returns>
		protected virtual CommandKeyBinding TryFindCommandKeyBinding(Keys keyCode, Keys modifiers)
		{
			foreach (var keyBinding in CommandKeyBindings)
			{
				// Modifiers must match exactly, so Ctrl+Shift+Down does not match the Ctrl+Down
				// binding. The first binding in list order whose CanDo returns true wins. A
				// binding whose CanDo is false lets a later binding for the same keys match, and
				// if none matches the key is not handled.
				if (modifiers == keyBinding.Modifiers && keyCode == keyBinding.KeyCode && keyBinding.CanDo())
					return keyBinding;
			}
			return null;
		}

		private static bool IsArrowKey(Keys key)
		{
			switch (key)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					return true;
			}
			return false;
		}

		private object GetLanguageExtenderProvider()
		{
			// DesignerHost is null before the first successful load, so this and both localization
			// methods fail in that state.
			IComponent root = DesignerHost.RootComponent;

			IExtenderListService extenderListService = 
				(IExtenderListService) DesignerHost.GetService(typeof(IExtenderListService));

			IExtenderProvider[] extenderProviders = extenderListService.GetExtenderProviders();

			foreach (IExtenderProvider extenderProvider in extenderProviders)
			{
				Type t = extenderProvider.GetType();
				// Matched by type name, not by type. The first provider in service order whose
				// name contains the text and that can extend the root component is used.
				if (t.Name.Contains("LanguageExtenders") && extenderProvider.CanExtend(root))
					return extenderProvider;
			}

			// Also reached when the root component has no language extender provider, such as a
			// design with localization not set up.
			throw new Exception("Language ExtenderProvider not found.");
		}

		private void AddDesignerControlToDesignSurfacePanel()
		{
			var designerControl = context != null ? context.DesignerControl : null;
			if (designerControl != null)
			{
				// These handlers are removed again in ClearDesignSurfacePanel. Both places must
				// list the same events.
				designerControl.KeyDown += DesignerControl_KeyDown;
				designerControl.PreviewKeyDown += DesignerControl_PreviewKeyDown;

				designerControl.Dock = DockStyle.Fill;
				designSurfacePanel.Controls.Add(designerControl);
			}
		}

		private void Application_IdleInvokeCommandStateChanged(object sender, EventArgs e)
		{
			// Unsubscribes first so the handler runs once per request. The flag is cleared before
			// raising, so a handler that requests another delayed change schedules a new idle
			// callback instead of being ignored.
			Application.Idle -= Application_IdleInvokeCommandStateChanged;
			commandStateChangedDelayed = false;
			this.OnCommandStateChanged();
		}

		private void ClearDesignSurfacePanel()
		{
			if (designSurfacePanel.Controls.Count == 0)
				return;

			// The panel only ever holds the single designer control added in
			// AddDesignerControlToDesignSurfacePanel.
			Check.Verify(designSurfacePanel.Controls.Count == 1);
			var uiDesignerControl = this.designSurfacePanel.Controls[0];
			// Detaches the handlers before the old context is disposed, so the old designer
			// control no longer routes keys into this instance.
			uiDesignerControl.KeyDown -= DesignerControl_KeyDown;
			uiDesignerControl.PreviewKeyDown -= DesignerControl_PreviewKeyDown;

			designSurfacePanel.Controls.Clear();
		}

		private void DesignerControl_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			// Setting IsInputKey makes the designer control receive KeyDown for bound keys such as
			// Tab, Return, Escape and the arrows, which WinForms would otherwise use for dialog
			// navigation. A key counts here only if its binding's CanDo is true at this moment.
			e.IsInputKey = TryFindCommandKeyBinding(e.KeyCode, e.Modifiers) != null;
			if (IsArrowKey(e.KeyCode))
			{
				// Arrow keys are passed to the shortcut handler directly from the preview stage,
				// using the full KeyData so the modifiers are kept.
				this.HandleKeyDown(new KeyEventArgs(e.KeyData));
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
			this.HandleKeyDown(e);
		}

		private void HandleKeyDown(KeyEventArgs e)
		{
			// Handled reflects whether a shortcut ran. DesignSurfaceKeyDown is raised for every
			// key afterwards, so subscribers can check e.Handled.
			e.Handled = HandleKeyboardShortcuts(e.KeyCode, e.Modifiers);
			if (DesignSurfaceKeyDown != null)
				DesignSurfaceKeyDown(this, e);
		}

		private string EnsureFilePathIsUserCodePath(string path)
		{
			var ret = path;

			var dir = Path.GetDirectoryName(path);
			var fileName = Path.GetFileNameWithoutExtension(path);

			// Compared case-insensitively on the name without the extension. For example,
			// "C:\App\Form1.Designer.cs" becomes "C:\App\Form1.cs", and "Form1.designer.vb"
			// becomes "Form1.vb".
			var oldFileNameEndsWithDesignerSuffix = fileName.EndsWith(DesignerFileNameSuffix, StringComparison.OrdinalIgnoreCase);

			// A path without the suffix is returned unchanged. For "Form1.Designer" with no
			// extension, GetFileNameWithoutExtension yields "Form1", so it is also unchanged.
			if (oldFileNameEndsWithDesignerSuffix)
			{
				var extension = Path.GetExtension(path);
				var newFileName = fileName.Substring(0, fileName.Length - DesignerFileNameSuffix.Length);

				ret = Path.Combine(dir, newFileName) + extension;
			}

			return ret;
		}

		private void ExecuteMenuCommand(CommandID commandId)
		{
			// ServiceContainer is null when no context exists.
			IMenuCommandService menuCommandService = ServiceContainer.Resolve<IMenuCommandService>();
			menuCommandService.GlobalInvoke(commandId);
		}

		private void Initialize()
		{
			// Options is created before the design-mode check so it is never null, even when the
			// rest of the initialization is skipped.
			this.Options = new FormDesignerOptions(this);

			// Skip initialization for design mode:
			if (this.DesignMode)
				return;

			// The commands must exist before the key bindings are built, because
			// CreateDefaultKeyBindings reads DesignerCommands while building the list.
			this.designerCommands = CreateDesignerCommands();
			this.CommandKeyBindings = CreateDefaultKeyBindings();
			// Goes through the property setter, so ReferencedAssembliesChanged is raised here. No
			// handlers can be attached yet during construction.
			this.ReferencedAssemblies = DesignerReferencedAssemblies.DefaultForCSharp;
			this.InitializeControls();
		}

		private void InitializeControls()
		{
			this.designSurfacePanel = new Panel();
			Controls.Add(this.designSurfacePanel);
			this.designSurfacePanel.Dock = DockStyle.Fill;
		}
		private void SetContext(Func<IFormDesignerHostContext> makeNewContextFunc)
		{
			// clear panel contents first:
			ClearDesignSurfacePanel();

			// then clear our context (will cascade to other child objects)
			if (context != null)
			{
				context.Dispose();
				context = null;
			}

			// and then create a new one
			context = makeNewContextFunc();
			// CreateContext may be overridden to return null. In that case the panel stays empty
			// and DesignerHost, ServiceContainer and PrimarySelection stay null.
			if (context != null)
			{
				AddDesignerControlToDesignSurfacePanel();
				SetToolboxControlToContext();
			}

            // Raised on every reload, including when the new context is null, so subscribers must
            // handle a null DesignerHost.
            if (DesignerHostChanged != null)
            {
                DesignerHostChanged(this, EventArgs.Empty);
            }
		}

		private void SetToolboxControlToContext()
		{
			// Pass toolbox control to context:
			if (this.context != null)
				this.context.ToolboxService.ToolboxControl = toolboxControl;
		}
	}
}
