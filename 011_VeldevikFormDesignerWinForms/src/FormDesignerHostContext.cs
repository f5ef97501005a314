/*
 * Builds one WinForms design surface for an owning FormDesignerControl, fills its service
 * container, loads the designed form and forwards designer events to the owner. The constructor
 * stores Source and owner and then calls Initialize. Initialize creates the surface, registers
 * services through the overridable Create methods, and lastly loads synchronously through a
 * designer loader built from Source. Every closed designer transaction leads to OnContentChanged,
 * which can save back to Source when the owner auto-saves. RaiseComponentChanged makes a
 * transaction on purpose by changing a Control's width and then restoring it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms
{
	/// <summary>
	/// Form designer services and sites.
	/// </summary>
	public class FormDesignerHostContext : IFormDesignerHostContext, IDisposable
	{
		/// <summary>
		/// Set to the surface view once loading finishes, or to an error display control when
		/// loading fails.
		/// </summary>
		Control designerControl;
		IDesignerHost designerHost;
		IComponentChangeService componentChangeService;
		IFormDesignerLoader designerLoader;
		DesignSurface designSurface;
		DesignSurfaceManager designSurfaceManager;
		bool disposed;
		FormDesignerControl owner;
		ISelectionService selectionService;
		ServiceContainer serviceContainer;
		FormDesignerErrorDisplay errorDisplay;
		/// <summary>
		/// Reentrancy guard, true only while SimulateComponentChangeTransaction is changing and
		/// restoring Width.
		/// </summary>
		bool simulatingComponentChangeTransaction;

		public IResourceServiceExtended ResourceService { get; private set; }

		/// <summary>
		/// Source and owner must be assigned before Initialize, because the Create methods that
		/// Initialize calls read both.
		/// </summary>
		public FormDesignerHostContext(FormDesignerControl owner, IFormDesignerDataSource source)
		{
			Source = source;
			this.owner = owner;
			errorDisplay = new FormDesignerErrorDisplay(owner);
			Initialize();
		}

		public Control DesignerControl
		{
			get { return designerControl; }
		}

		public IDesignerHost DesignerHost
		{
			get { return designerHost; }
		}

		public IFormDesignerLoader DesignerLoader
		{
			get { return designerLoader; }
		}

		public IEventBindingServiceExtended EventBindingService
		{
			get { return (IEventBindingServiceExtended)serviceContainer.Resolve<IEventBindingService>(); }
		}

		public IComponent PrimarySelection
		{
			get
			{
				if (selectionService == null)
					return null;

				return selectionService.PrimarySelection as IComponent;
			}
		}

		public IEnumerable<IComponent> SelectedComponents
		{
			get
			{
				// The selection service is null after Dispose, so callers get an empty list
				// instead of an exception.
				if (selectionService == null)
					return new IComponent[] { };

				return selectionService.GetSelectedComponents().Cast<IComponent>();
			}
			set
			{
				if (selectionService != null)
					selectionService.SetSelectedComponents(value == null ? null : value.ToList());
			}
		}

		public IServiceContainer ServiceContainer
		{
			get { return serviceContainer; }
		}

		public IFormDesignerDataSource Source { get; private set; }

		public IToolboxServiceExtended ToolboxService
		{
			get { return (IToolboxServiceExtended)serviceContainer.Resolve<System.Drawing.Design.IToolboxService>(); }
		}

		public IFormDesignerControl Owner => owner;

		public void Dispose()
		{
			Dispose(true);
		}

		public void Save()
		{
			designerLoader.Save();
		}

		public void RaiseComponentChanged(object changedComponent)
		{
			// The simulated transaction goes first, and its commit closes a transaction that
			// reaches OnContentChanged. The change notification after it carries no member or
			// values.
			SimulateComponentChangeTransaction(changedComponent);

			if (componentChangeService != null)
				componentChangeService.OnComponentChanged(changedComponent, null, null, null);
		}

		protected virtual ComponentSerializationService CreateComponentSerializationService()
		{
			return new CodeDomComponentSerializationService(serviceContainer);
		}

		protected virtual ITypeDiscoveryService GetTypeDiscoveryService()
		{
			return Owner as ITypeDiscoveryService;
		}

		protected virtual IFormDesignerLoader CreateDesignerLoader(IFormDesignerDataSource source)
		{
			// The loader gets delegates rather than streams. The culture argument is ignored for
			// the designer stream, and the reload callback goes back to the owner.
			return new FormDesignerLoader(serviceContainer, owner.ReferencedAssemblies, owner.ImportedNamespaces,
				source.AssemblyResources, source.OpenUserCodeStreamForReading, (mode, cultureInfo) => source.OpenDesignerStream(mode), () => owner.Reload(),
				source.UserCodeLanguage, source.UserCodeFileName, source.DesignerFileName, source.DesignedComponentAssembly);
		}

		protected virtual IDesignerSerializationService CreateDesignerSerializationService()
		{
			return new DesignerSerializationService(serviceContainer);
		}

		protected virtual IEventBindingServiceExtended CreateEventBindingService(IFormDesignerDataSource source)
		{
			// The language comes from DetectUserCodeLanguage, and navigation to user methods is
			// handed to the owner.
			return LanguageServices.CreateEventBindingService(DetectUserCodeLanguage(), serviceContainer, source, owner.OnNavigateToUserMethodRequested);
		}

		protected virtual IMenuCommandService CreateMenuCommandService()
		{
			var result = new ExtendedMenuCommandService(designerHost, serviceContainer);

			// Need to replace the Properties window command.
			if (owner != null)
			{
				// Properties and View Code are handled by the owner rather than by the default
				// handlers. Without an owner, neither command is added.
				MenuCommand properties = new MenuCommand(owner.ShowPropertiesWindow, StandardCommands.Properties);
				result.AddCommand(properties);

				MenuCommand code = new MenuCommand(owner.ViewCode, StandardCommands.ViewCode);
				result.AddCommand(code);
			}

			return result;
		}

		protected virtual INameCreationService CreateNameCreationService()
		{
			return new NameCreationService();
		}

		protected virtual IResourceServiceExtended CreateResourceService()
		{
			// Without a Source, the resource service gets a null open delegate.
			return new ResourceService(serviceContainer, Source == null ? null : new OpenStreamDelegate(Source.OpenResourceStream));
		}

		protected virtual IToolboxServiceExtended CreateToolboxService()
		{
			return new ToolboxService(designerHost);
		}

		protected virtual ITypeResolutionService CreateTypeResolutionService()
		{
			return new TypeResolutionService(Source?.DesignedComponentAssembly);
		}

		protected virtual IUndoEngine CreateUndoEngine()
		{
			return new UndoEngineService(designerHost, () => owner.OnCommandStateChanged());
		}

		protected virtual void Dispose(bool disposing)
		{
			// A second call returns at once, and the flag is set even when disposing is false.
			if (disposed)
				return;

			if (disposing)
			{
				// Unhooking first stops any later transaction close from reaching OnContentChanged
				// and saving during teardown.
				designerHost.TransactionClosed -= DesignerHost_TransactionClosed;
				selectionService = null;

				// The menu command service owns the hidden context menu host; it is disposed after
				// the surface, whose designers may still remove their commands from it.
				IDisposable menuCommandService = null;
				if (serviceContainer != null)
				{
					menuCommandService = serviceContainer.GetService(typeof(IMenuCommandService)) as IDisposable;
					serviceContainer.RemoveService(typeof(IFormDesignerControl));
					serviceContainer = null;
				}

				if (designSurfaceManager != null)
				{
					designSurfaceManager.Dispose();
					designSurfaceManager = null;
				}

				if (designSurface != null)
				{
					// Drawing of the owner is suspended while the surface is torn down. An
					// InvalidOperationException from disposal is swallowed, and drawing is resumed
					// in finally in every case.
					ControlUtilities.SuspendDrawing(owner);

					try
					{
						designSurface.Dispose();
					}
					catch (System.InvalidOperationException)
					{
						// Do nothing.
					}
					finally
					{
						ControlUtilities.ResumeDrawing(owner);
					}

					designSurface = null;
				}

				if (menuCommandService != null)
					menuCommandService.Dispose();

				if (ResourceService != null)
				{
					ResourceService.Dispose();
					ResourceService = null;
				}
			}

			disposed = true;
		}

		void SaveChangesToSource()
		{
			if (Source == null)
				return;

			// When the owner's delegate asks for a smart diff, only the differences are written
			// through LanguageServices and the full loader save is skipped.
			if (owner.IsSmartDiffCodeSerializationRequired != null && owner.IsSmartDiffCodeSerializationRequired(owner))
			{
				LanguageServices.SaveDifferencesInCode(DetectUserCodeLanguage(), Source, designerLoader, owner);

				return;
			}

			Save();
		}

		Language DetectUserCodeLanguage()
		{
			Language language = Source.UserCodeLanguage;

			if (language == null)
				language = FormFilesUtility.DetectLanguageFromFileName(Source.DesignerFileName);

			return language;
		}

		void Initialize()
		{
			// The container is handed to the DesignSurfaceManager, so services added to it below
			// can be resolved from the designers on this surface.
			serviceContainer = new ServiceContainer();
			designSurfaceManager = new DesignSurfaceManager(serviceContainer);
			designSurface = designSurfaceManager.CreateDesignSurface();

			designerHost = designSurface.Resolve<IDesignerHost>();
			designerHost.TransactionClosed += DesignerHost_TransactionClosed;

			componentChangeService = designSurface.Resolve<IComponentChangeService>();
			componentChangeService.ComponentAdded += ComponentChangeService_ComponentAdded;
			componentChangeService.ComponentRemoved += ComponentChangeService_ComponentRemoved;
			componentChangeService.ComponentChanged += ComponentChangeService_ComponentChanged;

			// Selection is hooked before any service is registered, so the owner hears about every
			// selection change.
			InitializeSelectionService();

			serviceContainer.AddService(typeof(IDesignerHost), designerHost);
			serviceContainer.AddService(typeof(IFormDesignerControl), owner);
			serviceContainer.AddService(typeof(INameCreationService), CreateNameCreationService());
			serviceContainer.AddService(typeof(IDesignerSerializationService), CreateDesignerSerializationService());

			// ServiceContainer.AddService rejects a type that is already registered, so any
			// existing option service is removed before the extended one is added.
			serviceContainer.RemoveService(typeof(DesignerOptionService));
			serviceContainer.AddService(typeof(DesignerOptionService), new ExtendedDesignerOptionService());

			serviceContainer.AddService(typeof(ComponentSerializationService), CreateComponentSerializationService());

			ITypeDiscoveryService typeDiscoveryService = GetTypeDiscoveryService();
			if (typeDiscoveryService != null)
				serviceContainer.AddService(typeof(ITypeDiscoveryService), typeDiscoveryService);

			serviceContainer.AddService(typeof(System.Drawing.Design.IToolboxService), CreateToolboxService());

			serviceContainer.AddService(typeof(IMenuCommandService), CreateMenuCommandService());
			serviceContainer.AddService(typeof(ITypeResolutionService), CreateTypeResolutionService());
			// The assignment inside the call keeps the resource service so that Dispose can
			// release it.
			serviceContainer.AddService(typeof(IResourceService), ResourceService = CreateResourceService());

			var undoEngine = CreateUndoEngine();
			// The same undo engine instance is registered under both service types.
			serviceContainer.AddService(typeof(UndoEngine), undoEngine);
			serviceContainer.AddService(typeof(IUndoEngine), undoEngine);

			if (Source != null)
			{
				var eventBindingService = CreateEventBindingService(Source);
				if (eventBindingService != null)
				{
					serviceContainer.AddService(typeof(IEventBindingService), eventBindingService);
					// The event binding service is also swapped on the designer host itself, so
					// lookups made through the host return this one instead of the default.
					designerHost.RemoveService(typeof(IEventBindingService));
					designerHost.AddService(typeof(IEventBindingService), eventBindingService);
				}
			}

			// ToolboxService resolves from the container, so this line only works after the
			// toolbox service was added above.
			ToolboxService.ToolboxControl = owner.ToolboxControl;

			// Apply options.
			owner.Options.Apply(designerHost);

			// Loading comes last, so every service is already in place when the loader runs.
			InitializeDesignerLoader();
		}

		void ComponentChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			owner.OnComponentChanged(e.Component, e.Member, e.OldValue, e.NewValue);
		}

		void SimulateComponentChangeTransactionForEditorServiceContext(object changedComponent)
		{
			// Sometimes in Control Editor (may be in other editors also) for some reason designer component change event is not raised.
			// But we can test EditorServiceContext.EditValue methods in stack to find out such behavior.

			if (!(changedComponent is Control))
				return;

			Func<bool> isInEditorServiceContext = () =>
			{
				StackTrace st = new StackTrace(false);
				for (int i = 0; i < st.FrameCount; i++)
				{
					MethodBase method = st.GetFrame(i).GetMethod();
					if (method != null && method.DeclaringType != null &&
						method.Name == "EditValue" && method.DeclaringType.FullName == "System.Windows.Forms.Design.EditorServiceContext")
						return true;
				}

				return false;
			};

			if (!isInEditorServiceContext())
				return;

			SimulateComponentChangeTransaction(changedComponent);
		}

		void SimulateComponentChangeTransaction(object changedComponent)
		{
			if (designerHost == null)
				return;

			// A non-Control change is redirected to the root component when that root is a
			// Control. Otherwise nothing happens.
			if (!(changedComponent is Control))
			{
				if (designerHost.RootComponent is Control)
					SimulateComponentChangeTransaction(designerHost.RootComponent);
				return;
			}

			if (simulatingComponentChangeTransaction)
				return;

			simulatingComponentChangeTransaction = true;

			try
			{
				DesignerTransaction transaction = designerHost.CreateTransaction();

				// The width is moved by one and set back, for example 200 to 201 to 200. This
				// leaves the size unchanged but sends change events inside a transaction, and the
				// commit closes that transaction.
				int oldWidth = ((Control)changedComponent).Width;
				PropertyDescriptor wProperty = TypeDescriptor.GetProperties(changedComponent)["Width"];
				wProperty.SetValue(changedComponent, oldWidth + 1);
				wProperty.SetValue(changedComponent, oldWidth);

				transaction.Commit();
			}
			finally
			{
				// The flag is reset in finally, so an exception while setting Width does not block
				// later simulations.
				simulatingComponentChangeTransaction = false;
			}
		}

		void DesignerHost_TransactionClosed(object sender, DesignerTransactionCloseEventArgs e)
		{
			// The handler does not check TransactionCommitted, so cancelled transactions also
			// count as content changes.
			OnContentChanged();
		}

		void OnContentChanged()
		{
			if (owner.AutoSaveToSource)
				SaveChangesToSource();

			owner.OnDesignedContentChanged();
		}

		void ComponentChangeService_ComponentAdded(object sender, ComponentEventArgs e)
		{
			owner.OnComponentAdded(e.Component);
		}

		void ComponentChangeService_ComponentRemoved(object sender, ComponentEventArgs e)
		{
			owner.OnComponentRemoved(e.Component);
		}

		void InitializeDesignerLoader()
		{
			// At design time of the owner control itself, no loader is created and nothing is
			// loaded.
			if (owner.DesignTime)
				return;

			if (Source != null)
			{
				designerLoader = CreateDesignerLoader(Source);
			}
			else
				designerLoader = null;

			// BeginLoad is followed by a wait on this handle, which the Loaded handler sets, so
			// loading completes before this method returns.
			using (EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset))
			{
				Exception exception = null;

				LoadedEventHandler loadedHandler = (o, e) =>
				{
					designSurfaceManager.ActiveDesignSurface = designSurface;

					try
					{
						// Reading View may throw an InvalidOperationException. Its inner
						// exception, when present, is kept as the actual load error.
						designerControl = designSurface.View as Control;
					}
					catch (InvalidOperationException ex)
					{
						if (ex.InnerException != null)
							exception = ex.InnerException;
						else
							exception = ex;
					}
					catch (Exception ex)
					{
						exception = ex;
					}
					finally
					{
						// The handle is set in finally, so the waiting thread is released whether
						// or not reading the view failed.
						waitHandle.Set();
					}
				};

				designSurface.Loaded += loadedHandler;

				if (designerLoader != null)
					designSurface.BeginLoad(designerLoader.Loader);
				else
					designSurface.BeginLoad(typeof(Form));

				waitHandle.WaitOne();
				designSurface.Loaded -= loadedHandler;

				if (exception != null)
					HandleLoadingException(exception);
				else
					OnLoaded();
			}
		}

		void OnLoaded()
		{
			var selection = selectionService.GetSelectedComponents();
			// The current selection is cleared here and restored later through BeginInvoke, and
			// only when the owner's handle exists.
			selectionService.SetSelectedComponents(null); // Workaround to allow change Selected property to true inside Loaded event handler.

			if (owner.IsHandleCreated)
			{
				owner.BeginInvoke(new Action(() =>
				{
					// The field is read when the callback runs, so if Dispose has cleared it in
					// the meantime, no selection is restored.
					ISelectionService GetSelectionService()
					{
						return selectionService;
					}

					var service = GetSelectionService();
					if (service != null)
						service.SetSelectedComponents(selection);
				}));
			}
		}

		void HandleLoadingException(Exception exception)
		{
			// The error control takes the place of the designer view. A compiler-errors exception
			// passes its error list to the event arguments, and any other exception passes only
			// its message.
			designerControl = errorDisplay.CreateErrorDisplayControl(exception);
			DesignerLoadingErrorEventArgs e;
			if (exception is DesignerLoadingCompilerErrorsException)
				e = new DesignerLoadingErrorEventArgs(((DesignerLoadingCompilerErrorsException)exception).CompilerErrors);
			else
				e = new DesignerLoadingErrorEventArgs(exception.Message);

			owner.OnLoadingErrorOccured(e);
		}

		void InitializeSelectionService()
		{
			selectionService = designSurface.Resolve<ISelectionService>();

			// Each selection change tells the owner and then asks for a delayed update of command
			// state.
			selectionService.SelectionChanged += (o, e) =>
			{
				owner.OnSelectionChanged();
				owner.OnCommandStateChangedDelayed();
			};
		}
	}
}
