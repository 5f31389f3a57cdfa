// Stand-in for Revit's API (RevitAPI.dll): the application services, with only the members that the add-in calls.
using System;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application { }

    public class ControlledApplication
    {
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
    }
}
