// Stand-in for Revit's UI API (RevitAPIUI.dll), with only the members that the add-in calls.
// Revit is not rebuilt: members hold what they are given, and nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest
    {
        Accepted,
        Pending,
        Denied,
        TimedOut,
    }

    /// <summary>An event that Revit raises on its own thread; the stand-in has no such thread and only marks it pending.</summary>
    public class ExternalEvent
    {
        private ExternalEvent(IExternalEventHandler handler)
        {
            Handler = handler;
        }

        public IExternalEventHandler Handler { get; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        /// <summary>
        /// The handler's Execute is never called here. In Revit, Raise normally returns Accepted
        /// and runs the handler later.
        /// </summary>
        public ExternalEventRequest Raise() => ExternalEventRequest.Pending;
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }
    }

    public class DockablePaneProviderData
    {
        public FrameworkElement FrameworkElement { get; set; }
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePane
    {
        private bool shown;

        public bool IsShown() => shown;
        public void Show() => shown = true;
        public void Hide() => shown = false;
    }

    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> ribbonTabs = new Dictionary<string, List<RibbonPanel>>();

        public UIControlledApplication(ControlledApplication controlledApplication)
        {
            ControlledApplication = controlledApplication;
        }

        public ControlledApplication ControlledApplication { get; }

        public void CreateRibbonTab(string tabName)
        {
            if (ribbonTabs.ContainsKey(tabName)) throw new ArgumentException($"The tab {tabName} exists already.");
            ribbonTabs.Add(tabName, new List<RibbonPanel>());
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            // A missing tab throws KeyNotFoundException here, and a panel name may repeat; Revit
            // throws ArgumentException in both cases.
            var panel = new RibbonPanel(panelName);
            ribbonTabs[tabName].Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => ribbonTabs[tabName].ToList();

        /// <summary>Registers the pane; Revit asks the provider for its control at once.</summary>
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) =>
            provider.SetupDockablePane(new DockablePaneProviderData());
    }

    public class RibbonItemData
    {
        public RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public ImageSource Image { get; set; }
    }

    public class RibbonItem
    {
        /// <summary>
        /// Enabled starts false here because a bool field defaults to false, whereas a button added
        /// in Revit starts enabled.
        /// </summary>
        public bool Enabled { get; set; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data)
        {
            Data = data;
        }

        public PushButtonData Data { get; }
        public ImageSource LargeImage { get; set; }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Any item data other than PushButtonData throws InvalidCastException here; Revit also
            // accepts the other kinds of ribbon item data.
            var item = new PushButton((PushButtonData)itemData);
            items.Add(item);
            return item;
        }
    }

    public class UIApplication
    {
        private readonly Dictionary<Guid, DockablePane> panes = new Dictionary<Guid, DockablePane>();

        public UIApplication(Application application)
        {
            Application = application;
        }

        public Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }

        public DockablePane GetDockablePane(DockablePaneId id)
        {
            // An id that was never registered gets a new pane here; Revit throws for a pane that
            // has not been registered.
            if (!panes.TryGetValue(id.Guid, out var pane)) panes.Add(id.Guid, pane = new DockablePane());
            return pane;
        }
    }

    public class UIDocument
    {
        public UIDocument(UIApplication application, Document document)
        {
            Application = application;
            Document = document;
            Selection = new Selection.Selection(document);
        }

        public UIApplication Application { get; }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Nothing,
        Element,
    }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Reference
    {
        public Reference(ElementId elementId)
        {
            ElementId = elementId;
        }

        public ElementId ElementId { get; }
    }

    /// <summary>The selected elements; picking takes the selected ones that the filter allows, as no one clicks here.</summary>
    public class Selection
    {
        private readonly Document document;
        private List<ElementId> selected = new List<ElementId>();

        internal Selection(Document document)
        {
            this.document = document;
        }

        public ICollection<ElementId> GetElementIds() => selected.ToList();

        public void SetElementIds(ICollection<ElementId> ids) => selected = ids.ToList();

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter filter, string statusPrompt) =>
            selected.Where(id => filter.AllowElement(document.GetElement(id))).Select(id => new Reference(id)).ToList();
    }
}

namespace Autodesk.Revit.UI.Events
{
    /// <summary>Revit's namespace of UI events, which App.cs imports; the add-in handles none of them.</summary>
    public class DockableFrameVisibilityChangedEventArgs : EventArgs { }
}
