using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Chonk.DocumentGeometries;
using Chonk.Diff;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ConverterRevit;
using ChonkRevit2026.Settings;
using System.Collections.ObjectModel;
using System.Reflection;
using System.IO;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Diagnostics;
using PluginUtils;

namespace ChonkRevit2026.DockablePane
{
    public partial class DockablePane : UserControl
    {
        /// <summary>
        /// Pane buttons run outside the Revit API context. External events queue the work that
        /// needs a transaction so it runs inside that context.
        /// </summary>
        private ExternalEvent compareFloorsEvent;
        private CompareFloorsEventHandler compareFloorsHandler;
        private ExternalEvent clearHighlightsEvent;
        private ClearHighlightsEventHandler clearHighlightsHandler;
        /// <summary>
        /// currentLevel is the level of the active view and selectedComparisonLevel the one picked
        /// in the combo box. CreateDiff needs both.
        /// </summary>
        private Level currentLevel;
        private Level selectedComparisonLevel;
        /// <summary>
        /// Every id given an override by the last comparison. It is emptied once the overrides are
        /// reset, and an id can appear in it more than once.
        /// </summary>
        private List<ElementId> comparisonHighlightedIds = new List<ElementId>();
        /// <summary>
        /// The view the highlights were set in. Overrides belong to one view, so clearing must
        /// target this view, not whichever view is active later.
        /// </summary>
        private View lastActiveView;
        /// <summary>
        /// The default is all parameters with a threshold of 0.001, which is slider position 1.
        /// </summary>
        private Settings.Settings currentSettings = new Settings.Settings(
            ParameterMatching.All,
            0.001);

        // Parameter Diff Properties
        private Element parameterComparisonElement1;
        private Element parameterComparisonElement2;
        private ObservableCollection<ParameterDifference> allParameterDifferences;
        private ObservableCollection<ParameterDifference> filteredInstanceParameters;
        private ObservableCollection<ParameterDifference> filteredTypeParameters;

        // License properties
        private bool isLicenseValid = false;

        public DockablePane()
        {
            InitializeComponent();

            // Each handler keeps this pane so it can call back into it from the external event.
            compareFloorsHandler = new CompareFloorsEventHandler(this);
            compareFloorsEvent = ExternalEvent.Create(compareFloorsHandler);

            clearHighlightsHandler = new ClearHighlightsEventHandler(this);
            clearHighlightsEvent = ExternalEvent.Create(clearHighlightsHandler);

            this.IsVisibleChanged += DockablePane_IsVisibleChanged;
            this.Unloaded += DockablePane_Unloaded;
            this.Loaded += DockablePane_Loaded;

            // Initialize parameter diff collections
            allParameterDifferences = new ObservableCollection<ParameterDifference>();
            filteredInstanceParameters = new ObservableCollection<ParameterDifference>();
            filteredTypeParameters = new ObservableCollection<ParameterDifference>();

            // Bind the collections to the ListViews
            InstanceParametersListView.ItemsSource = filteredInstanceParameters;
            TypeParametersListView.ItemsSource = filteredTypeParameters;
        }

        /// <summary>
        /// Settings and license UI are set up on Loaded, once the named controls exist.
        /// </summary>
        private void DockablePane_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize settings UI when the pane is loaded
            InitializeSettingsUI();

            // Check license status when the pane is loaded
            InitializeLicenseUI();
        }

        private void DockablePane_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the pane becomes visible and a UIApplication has been stored. Before
            // the first document opens there is none.
            if ((bool)e.NewValue && GetUIApplication() != null)
            {
                LoadFloorsIntoComboBox();
                // Check if view changed when pane becomes visible
                CheckForViewChange();
            }
        }

        /// <summary>
        /// No transaction can be started here, so the reset goes through the external event.
        /// Nothing is raised when no id is tracked.
        /// </summary>
        private void DockablePane_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clear highlights when pane is unloaded/closed, through the external event as this runs outside the API context
            if (comparisonHighlightedIds.Count > 0)
                clearHighlightsEvent.Raise();
        }

        private UIApplication GetUIApplication()
        {
            return App.CurrentUIApplication;
        }

        /// <summary>
        /// Check if the active view has changed and clear highlights if needed
        /// </summary>
        private void CheckForViewChange()
        {
            // The first call only records the view. Later calls compare against it.
            UIApplication uiApp = GetUIApplication();
            if (uiApp?.ActiveUIDocument?.Document == null)
                return;

            View currentView = uiApp.ActiveUIDocument.Document.ActiveView;

            // If this is the first time or the view has changed, clear old highlights
            if (lastActiveView != null && lastActiveView.Id != currentView.Id)
            {
                // This runs on the main thread, but we'll use ExternalEvent for actual element operations
                this.Dispatcher.Invoke(() =>
                {
                    ClearHighlightsButton.IsEnabled = false;
                });

                // Clear the highlights from the old view, where their overrides are; lastActiveView stays that view till then
                if (comparisonHighlightedIds.Count > 0)
                {
                    clearHighlightsEvent.Raise();
                    // Returning here keeps lastActiveView on the old view, where the overrides
                    // are. ExecuteClearHighlights moves it on after clearing.
                    return;
                }
            }

            // Reached when the view is unchanged or nothing was highlighted, so the view can be
            // taken over at once.
            lastActiveView = currentView;
        }

        /// <summary>
        /// Clear all highlights from all views when pane closes
        /// </summary>
        private void ClearAllHighlights()
        {
            // Clears the current view and the last highlighted view in one transaction. Any
            // failure is dropped.
            UIApplication uiApp = GetUIApplication();
            if (uiApp?.ActiveUIDocument?.Document == null)
                return;

            try
            {
                Document doc = uiApp.ActiveUIDocument.Document;
                using (Transaction trans = new Transaction(doc, "Clear All Highlights"))
                {
                    trans.Start();

                    // Clear from current view
                    View currentView = doc.ActiveView;
                    ClearComparisonHighlights(currentView);

                    // Also try to clear from any views that might have been used for highlighting
                    if (lastActiveView != null && lastActiveView.Id != currentView.Id)
                    {
                        try
                        {
                            ClearComparisonHighlights(lastActiveView);
                        }
                        catch
                        {
                            // Ignore errors for views that might no longer exist
                        }
                    }

                    trans.Commit();
                }
            }
            catch
            {
                // Silent failure on close
            }
        }

        /// <summary>
        /// Update the UI text block
        /// </summary>
        private void UpdateUI(string resultText)
        {
            // Update the results display on the UI thread
            this.Dispatcher.Invoke(() =>
            {
                // Dispatcher.Invoke runs synchronously, directly when already on the UI thread, so
                // callers on the API thread wait for the text.
                if (ResultsTextBlock != null)
                {
                    ResultsTextBlock.Text = resultText;
                }
            });
        }

        /// <summary>
        /// Determines the current level based on the active view
        /// </summary>
        /// <param name="doc">The Revit document</param>
        /// <param name="activeView">The active view</param>
        /// <returns>The current level or the lowest level if none found</returns>
        private Level GetCurrentLevel(Document doc, View activeView)
        {
            // Use the level associated with the view (common for floor plans)
            if (activeView is ViewPlan viewPlan && viewPlan.GenLevel != null)
            {
                // Plan views give their own level. Other views fall back to the lowest level by
                // elevation, and to null when the document has no level.
                return viewPlan.GenLevel;
            }

            // As fallback, return the first level
            return new FilteredElementCollector(doc)
                .OfClass(typeof(Level))
                .Cast<Level>()
                .OrderBy(l => l.Elevation)
                .FirstOrDefault();
        }

        /// <summary>
        /// Populate the ComboBox with available floor levels
        /// </summary>
        private void LoadFloorsIntoComboBox()
        {
            try
            {
                UIApplication uiApp = GetUIApplication();
                // Before any document is open only a waiting message is shown, and the combo box
                // keeps its items.
                if (uiApp?.ActiveUIDocument?.Document == null)
                {
                    UpdateUI("Waiting for Revit document...");
                    return;
                }

                Document doc = uiApp.ActiveUIDocument.Document;
                View activeView = doc.ActiveView;

                // Find the current level based on view
                currentLevel = GetCurrentLevel(doc, activeView);

                // Get all floor levels
                var allLevels = new FilteredElementCollector(doc)
                    .OfClass(typeof(Level))
                    .Cast<Level>()
                    .OrderBy(l => l.Elevation)
                    .ToList();

                // Debug: Show how many levels we found
                UpdateUI($"Debug: Found {allLevels.Count} total levels in document");

                // Clear existing items in the ComboBox
                FloorComparisonComboBox.Items.Clear();

                // Add ALL levels to the comparison dropdown (except current level)
                int addedCount = 0;
                string debugInfo = $"Current level: {currentLevel?.Name ?? "NULL"} (ID: {currentLevel?.Id?.Value ?? -1})\n";
                debugInfo += "All levels:\n";

                foreach (var level in allLevels)
                {
                    debugInfo += $"- {level.Name} (ID: {level.Id.Value})\n";

                    // With no current level every level is listed. Otherwise only the current one
                    // is left out.
                    if (currentLevel == null || level.Id != currentLevel.Id)
                    {
                        var item = new ComboBoxItem();
                        item.Content = level.Name;
                        // The Level is kept in Tag so the selection handler can read it back.
                        item.Tag = level;
                        FloorComparisonComboBox.Items.Add(item);
                        addedCount++;
                        debugInfo += "  -> ADDED to dropdown\n";
                    }
                    else
                    {
                        debugInfo += "  -> SKIPPED (current level)\n";
                    }
                }

                // Reset selection and button state
                selectedComparisonLevel = null;
                // Clearing the items drops any earlier pick, so the compare button waits for a new
                // one.
                CompareFloorsButton.IsEnabled = false;

                // Update status
                string currentName = currentLevel?.Name ?? "Unknown";
                // The debug lines are built up during the loop and shown here in full. This
                // overwrites the earlier count message.
                UpdateUI($"Current floor: {currentName}. Available floors: {addedCount}\n\n{debugInfo}");
            }
            catch (Exception ex)
            {
                UpdateUI("Error loading floors: " + ex.Message);
            }
        }

        public void RefreshFloors()
        {
            LoadFloorsIntoComboBox();
        }

        /// <summary>
        /// Handle refresh button click
        /// </summary>
        private void RefreshFloorsButton_Click(object sender, RoutedEventArgs e)
        {
            // Check for view change before refreshing
            CheckForViewChange();

            LoadFloorsIntoComboBox();
        }

        /// <summary>
        /// Handle floor selection change
        /// </summary>
        private void FloorComparisonComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Get the selected level
            var selectedItem = FloorComparisonComboBox.SelectedItem as ComboBoxItem;
            // Only an item whose Tag holds a Level enables the compare button. Anything else
            // clears the choice.
            if (selectedItem != null)
            {
                var level = selectedItem.Tag as Level;
                if (level != null)
                {
                    selectedComparisonLevel = level;
                    CompareFloorsButton.IsEnabled = true;
                    return;
                }
            }

            selectedComparisonLevel = null;
            CompareFloorsButton.IsEnabled = false;
        }

        /// <summary>
        /// Handle compare floors button click
        /// </summary>
        private void CompareFloorsButton_Click(object sender, RoutedEventArgs e)
        {
            // Raise the external event to perform the comparison
            compareFloorsEvent.Raise();
        }

        /// <summary>
        /// Handle clear highlights button click
        /// </summary>
        private void ClearHighlightsButton_Click(object sender, RoutedEventArgs e)
        {
            // Raise the external event to clear highlights
            clearHighlightsEvent.Raise();
        }

        /// <summary>
        /// Execute clear highlights (called from external event)
        /// </summary>
        public void ExecuteClearHighlights(UIApplication uiApp)
        {
            try
            {
                Document doc = uiApp.ActiveUIDocument.Document;
                // A view deleted since highlighting is no longer valid, so the active view is used
                // instead.
                View activeView = lastActiveView?.IsValidObject == true ? lastActiveView : doc.ActiveView; // The view the highlights were set in; store reference before transaction

                using (Transaction trans = new Transaction(doc, "Clear Highlights"))
                {
                    trans.Start();

                    // Use stored reference instead of accessing during transaction
                    ClearComparisonHighlights(activeView);

                    trans.Commit();
                } // Transaction disposes here
                // Set after the commit, so the next highlights are tracked against the view that
                // is active now.
                lastActiveView = doc.ActiveView;

                // After transaction completes, update UI
                UpdateUI("Highlights cleared.");
            }
            catch (Exception ex)
            {
                UpdateUI("Error clearing highlights: " + ex.Message);
            }
        }

        /// <summary>
        /// Execute comparison (called from external event)
        /// </summary>
        public void ExecuteCompareFloors(UIApplication uiApp)
        {
            // Both levels must be set. currentLevel is null when the document has no level at all.
            if (selectedComparisonLevel == null || currentLevel == null)
            {
                UpdateUI("No comparison floor selected or current floor not found.");
                return;
            }

            try
            {
                Document doc = uiApp.ActiveUIDocument.Document;
                View activeView = doc.ActiveView;

                // Create filter for transferable element categories
                FilterByCategory filter = new FilterByCategory(Utils.supportedCategories);

                using (Transaction trans = new Transaction(doc, "Compare Floors"))
                {
                    trans.Start();

                    try
                    {
                        // Clear any previous comparison highlights, in the view they were set in
                        ClearComparisonHighlights(lastActiveView?.IsValidObject == true ? lastActiveView : activeView);

                        // Store the current view
                        this.lastActiveView = activeView;

                        // Create the diff between the two levels
                        Diff diffResult = CreateDiff(doc, filter);

                        // Convert diff GUIDs to element IDs for UI display
                        List<ElementId> addedElementIds = diffResult.Added
                            .Select(guid => ConversionElementId.ToElementId(guid))
                            .ToList();

                        List<ElementId> removedElementIds = diffResult.Removed
                            .Select(guid => ConversionElementId.ToElementId(guid))
                            .ToList();

                        // Both ends of each inferred transform are highlighted, so this count is
                        // twice the number of transforms: 3 transforms give 6 ids, and the result
                        // text shows 6. Scaled transforms add only the target.
                        List<ElementId> inferredIsometricElementIds = diffResult.InferredIsometricallyTransformed
                            .Select(dt => ConversionElementId.ToElementId(dt.TargetId)).ToList();

                        // Add elements from A too
                        inferredIsometricElementIds.AddRange(
                            diffResult.InferredIsometricallyTransformed
                            .Select(dt => ConversionElementId.ToElementId(dt.SourceId)));

                        List<ElementId> inferredScaledElementIds = diffResult.InferredUniformlyScaledTransformed
                            .Select(dt => ConversionElementId.ToElementId(dt.TargetId)).ToList();

                        // Highlight the elements
                        HighlightDiffElements(activeView, addedElementIds, removedElementIds,
                            inferredIsometricElementIds, inferredScaledElementIds);

                        // Show results
                        string resultText = $"Comparison between {currentLevel.Name} and {selectedComparisonLevel.Name}:\n" +
                                           $"• Added elements: {addedElementIds.Count}\n" +
                                           $"• Removed elements: {removedElementIds.Count}\n" +
                                           $"• Inferred isometric transforms: {inferredIsometricElementIds.Count}\n" +
                                           $"• Inferred scaled transforms: {inferredScaledElementIds.Count}";

                        UpdateUI(resultText);

                        // Update UI state on main thread
                        this.Dispatcher.Invoke(() =>
                        {
                            // Enabled only if at least one override took, since ids outside the
                            // view are never tracked.
                            ClearHighlightsButton.IsEnabled = comparisonHighlightedIds.Count > 0;
                        });

                        // Commit comes only after the UI update. Any exception above rolls back
                        // the clearing and the new overrides together.
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        UpdateUI($"Error comparing floors: {ex.Message}");
                        trans.RollBack();
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateUI("Error during floor comparison: " + ex.Message);
            }
        }

        /// <summary>
        /// Create a Chonk Diff between two levels
        /// </summary>
        private Diff CreateDiff(Document doc, FilterByCategory filter)
        {
            IList<ElementId> allElementIds1 = filter.GetAllInstancesFromDocument(doc, currentLevel);
            IList<ElementId> allElementIds2 = filter.GetAllInstancesFromDocument(doc, selectedComparisonLevel);

            // The offset from the comparison level to the current one, given only to the second
            // set. Current at 12.0 and comparison at 2.0 give 10.0; the value is negative when the
            // comparison level is higher.
            double verticalOffset = currentLevel.Elevation - selectedComparisonLevel.Elevation;

            List<IDocumentGeometry> allGeometries1 = Utils.CreateDocumentGeometries(doc, allElementIds1.ToList(), 0);
            List<IDocumentGeometry> allGeometries2 = Utils.CreateDocumentGeometries(doc, allElementIds2.ToList(), verticalOffset);

            // Mark second set as external for addition/removal classification
            for (int j = 0; j < allGeometries2.Count; ++j)
                allGeometries2[j].External = true;

            Classifier classifier = new Classifier();
            var allIds1 = allElementIds1.Select(id => ConversionElementId.ToGuid(id)).ToHashSet();
            var allIds2 = allElementIds2.Select(id => ConversionElementId.ToGuid(id)).ToHashSet();

            // The comparison level's geometries and ids go first, the current level's second. The
            // ids are GUIDs so they match the geometries.
            return classifier.Run(allGeometries2.ToArray(), allGeometries1.ToArray(), allIds2, allIds1);
        }

        /// <summary>
        /// Highlight the diff elements in the active view
        /// </summary>
        private void HighlightDiffElements(View activeView,
            List<ElementId> addedElementIds,
            List<ElementId> removedElementIds,
            List<ElementId> inferredIsometricElementIds,
            List<ElementId> inferredScaledElementIds)
        {
            // Create graphic overrides for different types of differences
            OverrideGraphicSettings addedOverride = new OverrideGraphicSettings();
            // All four kinds share weight 4 and 50 percent surface transparency, so only the
            // colour tells them apart.
            addedOverride.SetProjectionLineColor(new Autodesk.Revit.DB.Color(0, 255, 0)); // Green
            addedOverride.SetProjectionLineWeight(4);
            addedOverride.SetSurfaceTransparency(50);

            OverrideGraphicSettings removedOverride = new OverrideGraphicSettings();
            removedOverride.SetProjectionLineColor(new Autodesk.Revit.DB.Color(255, 0, 0)); // Red
            removedOverride.SetProjectionLineWeight(4);
            removedOverride.SetSurfaceTransparency(50);

            OverrideGraphicSettings inferredIsometricOverride = new OverrideGraphicSettings();
            inferredIsometricOverride.SetProjectionLineColor(new Autodesk.Revit.DB.Color(0, 0, 255)); // Blue
            inferredIsometricOverride.SetProjectionLineWeight(4);
            inferredIsometricOverride.SetSurfaceTransparency(50);

            OverrideGraphicSettings inferredScaledOverride = new OverrideGraphicSettings();
            inferredScaledOverride.SetProjectionLineColor(new Autodesk.Revit.DB.Color(255, 165, 0)); // Orange
            inferredScaledOverride.SetProjectionLineWeight(4);
            inferredScaledOverride.SetSurfaceTransparency(50);

            // Highlight added elements
            foreach (ElementId elementId in addedElementIds)
            {
                // The lists are applied in the order added, removed, isometric, scaled. An id in
                // two lists ends with the later override and is tracked twice.
                try
                {
                    activeView.SetElementOverrides(elementId, addedOverride);
                    // Tracked only after the override succeeded, so ids that failed need no reset
                    // later.
                    comparisonHighlightedIds.Add(elementId);
                }
                catch
                {
                    // Element might not be in current view
                }
            }

            // Highlight removed elements
            foreach (ElementId elementId in removedElementIds)
            {
                try
                {
                    activeView.SetElementOverrides(elementId, removedOverride);
                    comparisonHighlightedIds.Add(elementId);
                }
                catch
                {
                    // Element might not be in current view
                }
            }

            // Highlight inferred isometric elements
            foreach (ElementId elementId in inferredIsometricElementIds)
            {
                try
                {
                    activeView.SetElementOverrides(elementId, inferredIsometricOverride);
                    comparisonHighlightedIds.Add(elementId);
                }
                catch
                {
                    // Element might not be in current view
                }
            }

            // Highlight inferred scaled elements
            foreach (ElementId elementId in inferredScaledElementIds)
            {
                try
                {
                    activeView.SetElementOverrides(elementId, inferredScaledOverride);
                    comparisonHighlightedIds.Add(elementId);
                }
                catch
                {
                    // Element might not be in current view
                }
            }
        }

        /// <summary>
        /// Clear comparison highlights from the active view
        /// </summary>
        private void ClearComparisonHighlights(View targetView)
        {
            // Create a list to store invalid IDs
            List<ElementId> invalidIds = new List<ElementId>();
            // Must run inside an open transaction, as every caller does. The list is emptied
            // whatever happens to single ids.
            Document doc = targetView.Document;

            // Check which elements still exist
            foreach (ElementId elementId in comparisonHighlightedIds)
            {
                try
                {
                    // Check if element still exists in document
                    if (doc.GetElement(elementId) != null)
                    {
                        // A default OverrideGraphicSettings removes the override.
                        targetView.SetElementOverrides(elementId, new OverrideGraphicSettings());
                    }
                    else
                    {
                        // Element no longer exists, add to list for removal
                        invalidIds.Add(elementId);
                    }
                }
                catch
                {
                    // If there's any exception, treat as invalid element
                    invalidIds.Add(elementId);
                }
            }

            // Remove invalid element IDs
            foreach (ElementId id in invalidIds)
            {
                comparisonHighlightedIds.Remove(id);
            }

            // Clear the entire list
            comparisonHighlightedIds.Clear();

            // Update UI state on main thread
            this.Dispatcher.Invoke(() =>
            {
                ClearHighlightsButton.IsEnabled = false;
            });
        }

        /// <summary>
        /// Force clear all highlights - more aggressive approach
        /// </summary>
        public void ForceClearAllHighlights()
        {
            // Resets every tracked id in every printable non-template view, with one attempt per
            // pair, so the cost grows with views times ids.
            UIApplication uiApp = GetUIApplication();
            if (uiApp?.ActiveUIDocument?.Document == null)
                return;

            try
            {
                Document doc = uiApp.ActiveUIDocument.Document;

                // Get all views in the document
                var allViews = new FilteredElementCollector(doc)
                    .OfClass(typeof(View))
                    .Cast<View>()
                    .Where(v => !v.IsTemplate && v.CanBePrinted)
                    .ToList();

                using (Transaction trans = new Transaction(doc, "Force Clear All Highlights"))
                {
                    trans.Start();

                    // Clear overrides from all views
                    foreach (View view in allViews)
                    {
                        try
                        {
                            foreach (ElementId elementId in comparisonHighlightedIds.ToList())
                            {
                                try
                                {
                                    view.SetElementOverrides(elementId, new OverrideGraphicSettings());
                                }
                                catch
                                {
                                    // Element might not be in this view
                                }
                            }
                        }
                        catch
                        {
                            // View might not be accessible
                        }
                    }

                    trans.Commit();
                }

                // Clear the tracking list
                comparisonHighlightedIds.Clear();

                // Update UI on the main thread
                this.Dispatcher.Invoke(() =>
                {
                    ClearHighlightsButton.IsEnabled = false;
                });

                UpdateUI("All highlights forcefully cleared from all views.");
            }
            catch (Exception ex)
            {
                UpdateUI("Error during force clear: " + ex.Message);
            }
        }

        #region Settings Management

        /// <summary>
        /// Initialize the settings UI with current values
        /// </summary>
        private void InitializeSettingsUI()
        {
            // Check if controls are initialized before proceeding
            if (ParameterMatchingAll == null ||
                ParameterMatchingNone == null ||
                ParameterMatchingSubSet == null ||
                SimilarityThresholdSlider == null)
            {
                // Controls not yet initialized, will be called again when they are
                return;
            }

            // Update UI to reflect current settings
            UpdateSettingsUI();

            // Set up event handlers after initial values are set
            ParameterMatchingAll.Checked += ParameterMatching_Changed;
            // Handlers are attached after UpdateSettingsUI, so setting the initial values raises
            // no settings message.
            ParameterMatchingNone.Checked += ParameterMatching_Changed;
            ParameterMatchingSubSet.Checked += ParameterMatching_Changed;
            SimilarityThresholdSlider.ValueChanged += SimilarityThresholdSlider_ValueChanged;
        }

        /// <summary>
        /// Update settings UI to reflect current settings
        /// </summary>
        private void UpdateSettingsUI()
        {
            // Check if controls are initialized before proceeding
            if (ParameterMatchingAll == null ||
                ParameterMatchingDescText == null ||
                SimilarityThresholdSlider == null)
            {
                // Controls not yet initialized, will be called again when they are
                return;
            }

            // Update parameter matching radio buttons
            switch (currentSettings.ParameterMatching)
            {
                case ParameterMatching.All:
                    ParameterMatchingAll.IsChecked = true;
                    ParameterMatchingDescText.Text = "Compare all element parameters for exact matches";
                    break;
                case ParameterMatching.None:
                    ParameterMatchingNone.IsChecked = true;
                    ParameterMatchingDescText.Text = "Ignore all element parameters during comparison";
                    break;
                case ParameterMatching.SubSet:
                    ParameterMatchingSubSet.IsChecked = true;
                    ParameterMatchingDescText.Text = "Compare only a subset of key element parameters";
                    break;
            }

            // Update similarity threshold slider directly to position index
            SimilarityThresholdSlider.Value = ThresholdToSliderPosition(currentSettings.SimilarityThreshold);
            UpdateSimilarityThresholdDisplay(currentSettings.SimilarityThreshold);
        }

        /// <summary>
        /// Handle parameter matching radio button changes
        /// </summary>
        private void ParameterMatching_Changed(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            // Checked fires only for the button being checked, and the IsChecked test drops
            // anything else.
            if (radioButton != null && radioButton.IsChecked == true)
            {
                // Store previous setting
                ParameterMatching previous = currentSettings.ParameterMatching;

                // Update based on which radio button was clicked
                if (radioButton == ParameterMatchingAll)
                {
                    currentSettings.ParameterMatching = ParameterMatching.All;
                    ParameterMatchingDescText.Text = "Compare all element parameters for exact matches";
                }
                else if (radioButton == ParameterMatchingNone)
                {
                    currentSettings.ParameterMatching = ParameterMatching.None;
                    ParameterMatchingDescText.Text = "Ignore all element parameters during comparison";
                }
                else if (radioButton == ParameterMatchingSubSet)
                {
                    currentSettings.ParameterMatching = ParameterMatching.SubSet;
                    ParameterMatchingDescText.Text = "Compare only a subset of key element parameters";
                }

                // Only trigger settings change if value actually changed
                if (previous != currentSettings.ParameterMatching)
                {
                    OnSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Handle similarity threshold slider value changes
        /// </summary>
        private void SimilarityThresholdSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double previous = currentSettings.SimilarityThreshold;
            // The cast truncates, so a fractional slider value such as 1.7 maps to position 1.
            double newValue = SliderPositionToThreshold((int)e.NewValue);

            // Update settings
            currentSettings.SimilarityThreshold = newValue;

            // Update display
            UpdateSimilarityThresholdDisplay(newValue);

            // Only trigger settings change if value actually changed
            if (Math.Abs(previous - currentSettings.SimilarityThreshold) > 0.0001)
            {
                OnSettingsChanged();
            }

            // Apply setting to Chonk global tolerance
            Chonk.Globals.absoluteTolerance = newValue;
        }

        /// <summary>
        /// Convert slider position index (0-3) to threshold value
        /// </summary>
        private double SliderPositionToThreshold(int position)
        {
            // Positions outside 0 to 3 fall back to 0.001, the Normal step.
            switch (position)
            {
                case 0: return 0.0001;   // Precise
                case 1: return 0.001;    // Normal
                case 2: return 0.01;     // Loose
                case 3: return 0.1;      // Very Loose
                default: return 0.001;   // Default to Normal
            }
        }

        /// <summary>
        /// Convert threshold value to slider position index (0-3)
        /// </summary>
        private int ThresholdToSliderPosition(double threshold)
        {
            // Exact equality holds because thresholds only come from SliderPositionToThreshold or
            // the 0.001 default, which use these same literals. Any other value shows as position
            // 1.
            if (threshold == 0.0001) return 0;   // Precise
            if (threshold == 0.001) return 1;    // Normal
            if (threshold == 0.01) return 2;     // Loose
            if (threshold == 0.1) return 3;      // Very Loose
            return 1;                           // Default to Normal
        }

        /// <summary>
        /// Update the display of similarity threshold
        /// </summary>
        private void UpdateSimilarityThresholdDisplay(double value)
        {
            // Known steps print as written. Any other value prints with four decimals, so 0.05
            // shows as 0.0500.
            if (SimilarityThresholdValue == null || SimilarityThresholdSlider == null)
            {
                return;
            }

            // Update text display
            SimilarityThresholdValue.Text = value switch
            {
                0.0001 => "0.0001",
                0.001 => "0.001",
                0.01 => "0.01",
                0.1 => "0.1",
                _ => value.ToString("F4")
            };

            // Set the selected position we've chosen
            int selectedPosition = ThresholdToSliderPosition(value);

            // Update tick marks to show the selected state
            SimilarityThresholdSlider.SelectionEnd = selectedPosition;
        }

        // Convenience methods for precise control buttons
        private void SetPreciseThreshold(object sender, RoutedEventArgs e)
        {
            // These buttons only move the slider, and its ValueChanged handler does the rest.
            if (SimilarityThresholdSlider != null)
                SimilarityThresholdSlider.Value = 0; // Precise
        }

        private void SetNormalThreshold(object sender, RoutedEventArgs e)
        {
            if (SimilarityThresholdSlider != null)
                SimilarityThresholdSlider.Value = 1; // Normal
        }

        private void SetLooseThreshold(object sender, RoutedEventArgs e)
        {
            if (SimilarityThresholdSlider != null)
                SimilarityThresholdSlider.Value = 2; // Loose
        }

        private void SetVeryLooseThreshold(object sender, RoutedEventArgs e)
        {
            if (SimilarityThresholdSlider != null)
                SimilarityThresholdSlider.Value = 3; // Very Loose
        }

        /// <summary>
        /// Reset settings to default values
        /// </summary>
        private void ResetSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Reset to default values
            currentSettings = new Settings.Settings(
                ParameterMatching.All,
                0.001);

            // Update UI
            UpdateSettingsUI();

            // Apply changes
            OnSettingsChanged();
        }

        /// <summary>
        /// Called when settings are changed
        /// </summary>
        private void OnSettingsChanged()
        {
            // Display feedback that settings have been changed
            UpdateUI($"Settings updated - Parameter Matching: {currentSettings.ParameterMatching}, " +
                    $"Threshold: {currentSettings.SimilarityThreshold:F4}");
        }

        /// <summary>
        /// Gets the current settings object
        /// </summary>
        public Settings.Settings CurrentSettings => currentSettings;

        #endregion

        #region Parameter Diff Functionality

        /// <summary>
        /// Public method to set up parameter comparison between two elements
        /// </summary>
        public void ShowParameterDiff(Element element1, Element element2)
        {
            try
            {
                // Stored first because CompareElementParameters reads these two fields.
                parameterComparisonElement1 = element1;
                parameterComparisonElement2 = element2;

                // Update UI to show selected elements
                this.Dispatcher.Invoke(() =>
                {
                    // The heading names only the first element's class, even when the second
                    // differs.
                    SelectionInfoText.Text = $"Comparing two {element1.GetType().Name} elements";

                    Element1InfoText.Text = $"{element1.Name ?? "Unnamed"} (ID: {element1.Id.Value})";
                    Element2InfoText.Text = $"{element2.Name ?? "Unnamed"} (ID: {element2.Id.Value})";

                    ElementInfoGrid.Visibility = Visibility.Visible;
                    ClearComparisonButton.Visibility = Visibility.Visible;

                    // Switch to parameter diff tab
                    if (this.FindName("TabControl") is TabControl tabControl)
                    {
                        foreach (TabItem item in tabControl.Items)
                        {
                            // Matched by header text, so renaming the tab in the XAML silently
                            // stops this switch.
                            if (item.Header.ToString() == "Parameter Diff")
                            {
                                tabControl.SelectedItem = item;
                                break;
                            }
                        }
                    }
                });

                // Compare parameters
                CompareElementParameters();
            }
            catch (Exception ex)
            {
                UpdateUI("Error setting up parameter comparison: " + ex.Message);
            }
        }

        /// <summary>
        /// Compare parameters between two elements
        /// </summary>
        private void CompareElementParameters()
        {
            if (parameterComparisonElement1 == null || parameterComparisonElement2 == null)
                return;

            // Clear previous differences
            allParameterDifferences.Clear();

            // Use a hash set to track parameters we've processed to avoid duplicates
            HashSet<string> processedParameters = new HashSet<string>();

            // One processed set serves both passes. The [Instance] and [Type] prefixes keep
            // same-named parameters of the two kinds apart.
            try
            {
                // Compare instance parameters
                var instanceParams1 = GetElementParameters(parameterComparisonElement1, false);
                var instanceParams2 = GetElementParameters(parameterComparisonElement2, false);

                // Process all parameters from both elements using the instance parameters
                CompareParameterSets(instanceParams1, instanceParams2, processedParameters, false);

                // Compare type parameters
                var typeParams1 = GetElementParameters(parameterComparisonElement1, true);
                var typeParams2 = GetElementParameters(parameterComparisonElement2, true);

                CompareParameterSets(typeParams1, typeParams2, processedParameters, true);

                // Sort and update UI
                this.Dispatcher.Invoke(() =>
                {
                    // Same and different are counted over all rows, before the filter is applied.
                    int differentCount = allParameterDifferences.Count(p => p.IsDifferent);
                    int sameCount = allParameterDifferences.Count - differentCount;

                    DifferencesCountText.Text = $"Found {allParameterDifferences.Count} parameters: {differentCount} different, {sameCount} same";

                    // Show the differences section
                    ParameterDifferencesSection.Visibility = Visibility.Visible;

                    // Apply the current filter
                    ApplyParameterFilter();
                });
            }
            catch (Exception ex)
            {
                UpdateUI($"Error comparing parameters: {ex.Message}");
            }
        }

        /// <summary>
        /// Get all parameters for an element
        /// </summary>
        private Dictionary<string, string> GetElementParameters(Element element, bool typeParameters)
        {
            var result = new Dictionary<string, string>();

            try
            {
                // For type parameters, get the element's type
                Element targetElement = (typeParameters && element.GetTypeId() != ElementId.InvalidElementId)
                    ? element.Document.GetElement(element.GetTypeId())
                    : element;

                // An element without a type is read itself, so its instance parameters also appear
                // as type parameters. A type id that resolves to nothing gives an empty result.
                if (targetElement == null)
                    return result;

                // Get all parameters
                foreach (Parameter param in targetElement.Parameters)
                {
                    // Parameters without a value are left out, so they read as not present on that
                    // side.
                    if (param != null && param.HasValue)
                    {
                        string paramName = param.Definition?.Name;
                        if (!string.IsNullOrEmpty(paramName))
                        {
                            // Create a unique key that helps us differentiate between type and instance parameters
                            string paramKey = typeParameters ? "[Type] " + paramName : "[Instance] " + paramName;
                            string paramValue = GetParameterValueAsString(param);

                            // Two parameters with the same name keep the last value read.
                            result[paramKey] = paramValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A read error becomes a single row with the message as its value, so it shows in
                // the list instead of stopping the comparison.
                result["Error reading " + (typeParameters ? "type" : "instance") + " parameters"] = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Get parameter value as string
        /// </summary>
        private string GetParameterValueAsString(Parameter param)
        {
            try
            {
                switch (param.StorageType)
                {
                    case StorageType.String:
                        // An unset string shows as (empty), which differs from (not present) for a
                        // missing parameter.
                        return param.AsString() ?? "(empty)";

                    case StorageType.Integer:
                        return param.AsInteger().ToString();

                    case StorageType.Double:
                        double val = param.AsDouble();
                        // Internal lengths are in feet, so the number is only rounded: 3.28084
                        // shows as 3.281 ft. Differences are judged on these strings, so lengths
                        // that round alike compare equal.
                        if (param.Definition.GetDataType() == SpecTypeId.Length)
                        {
                            double feetValue = UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.Feet);
                            return $"{feetValue:F3} ft";
                        }
                        // Other doubles stay in internal units with six decimals, so 1.0000001 and
                        // 1.0000004 both show as 1.000000 and count as the same.
                        return val.ToString("F6");

                    case StorageType.ElementId:
                        ElementId id = param.AsElementId();
                        if (id == ElementId.InvalidElementId)
                            return "(none)";
                        // Compared by name, so two distinct elements with the same name count as
                        // the same value.
                        Element e = param.Element.Document.GetElement(id);
                        return e?.Name ?? $"Element ID: {id.Value}";

                    default:
                        // Any other storage type uses Revit's own formatted text.
                        return param.AsValueString() ?? "(null)";
                }
            }
            catch
            {
                return "(error reading value)";
            }
        }

        /// <summary>
        /// Compare two sets of parameters and add the differences to the collection
        /// </summary>
        private void CompareParameterSets(
            Dictionary<string, string> params1,
            Dictionary<string, string> params2,
            HashSet<string> processedParameters,
            bool isTypeParameter)
        {
            // We'll process all parameters from both sets to catch any that don't exist in one of them
            var allKeys = params1.Keys.Union(params2.Keys).ToList();

            // Union keeps each key once: first the keys of params1, then those only params2 has.
            foreach (var key in allKeys)
            {
                if (processedParameters.Contains(key))
                    continue; // Skip if we've already processed this parameter

                // A key missing on one side gets the (not present) text, so it differs from any
                // real value on the other side.
                string value1, value2;

                // Get value from first params set or use placeholder
                value1 = params1.TryGetValue(key, out value1) ? value1 : "(not present)";

                // Get value from second params set or use placeholder
                value2 = params2.TryGetValue(key, out value2) ? value2 : "(not present)";

                // Extract parameter name without the prefix
                string paramName = key.Replace("[Type] ", "").Replace("[Instance] ", "");

                // Create a descriptive category
                string category = isTypeParameter ? "Type Parameter" : "Instance Parameter";

                // Add to the differences list
                allParameterDifferences.Add(new ParameterDifference(paramName, category, value1, value2, isTypeParameter));

                // Mark as processed
                processedParameters.Add(key);
            }
        }

        /// <summary>
        /// Apply filter to parameter differences
        /// </summary>
        private void ApplyParameterFilter()
        {
            // Clear filtered collections
            filteredInstanceParameters.Clear();
            filteredTypeParameters.Clear();

            // Apply appropriate filter
            IEnumerable<ParameterDifference> filteredParams = allParameterDifferences;

            // With no filter button checked, or before the buttons exist, every parameter is
            // shown.
            if (ShowAllParameters?.IsChecked == true)
            {
                // Show all parameters - no additional filtering needed
                filteredParams = allParameterDifferences;
            }
            else if (ShowDifferentOnly?.IsChecked == true)
            {
                // Show only different parameters
                filteredParams = allParameterDifferences.Where(p => p.IsDifferent);
            }
            else if (ShowSameOnly?.IsChecked == true)
            {
                // Show only same parameters
                filteredParams = allParameterDifferences.Where(p => !p.IsDifferent);
            }

            // Separate into instance and type parameters
            var instanceParams = filteredParams.Where(p => !p.IsTypeParameter).ToList();
            // The lists are materialised once, so the counts below match the collections.
            var typeParams = filteredParams.Where(p => p.IsTypeParameter).ToList();

            // Add to their respective collections
            foreach (var param in instanceParams)
            {
                filteredInstanceParameters.Add(param);
            }

            foreach (var param in typeParams)
            {
                filteredTypeParameters.Add(param);
            }

            // Update UI with counts
            this.Dispatcher.Invoke(() => {
                if (InstanceParametersCount != null && TypeParametersCount != null)
                {
                    InstanceParametersCount.Text = $"({instanceParams.Count})";
                    TypeParametersCount.Text = $"({typeParams.Count})";
                }

                // Hide/show sections based on whether they have parameters
                if (InstanceParametersSection != null)
                {
                    InstanceParametersSection.Visibility = instanceParams.Any() ? Visibility.Visible : Visibility.Collapsed;
                }

                if (TypeParametersSection != null)
                {
                    TypeParametersSection.Visibility = typeParams.Any() ? Visibility.Visible : Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// Handle parameter filter changes
        /// </summary>
        private void ParameterFilter_Changed(object sender, RoutedEventArgs e)
        {
            // Skipped until the count text blocks exist.
            if (InstanceParametersCount != null && TypeParametersCount != null)
            {
                ApplyParameterFilter();
            }
        }

        /// <summary>
        /// Clear the current parameter comparison
        /// </summary>
        private void ClearComparisonButton_Click(object sender, RoutedEventArgs e)
        {
            parameterComparisonElement1 = null;
            parameterComparisonElement2 = null;

            // The count texts are left as they were; they change on the next comparison.
            allParameterDifferences.Clear();
            filteredInstanceParameters.Clear();
            filteredTypeParameters.Clear();

            SelectionInfoText.Text = "No elements selected for comparison";
            ElementInfoGrid.Visibility = Visibility.Collapsed;
            ClearComparisonButton.Visibility = Visibility.Collapsed;
            ParameterDifferencesSection.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Handle ExpandButton click for toggling value visibility
        /// </summary>
        private void ExpandButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // Find the parent border that contains this button
                Border parentBorder = FindParent<Border>(button);
                if (parentBorder != null)
                {
                    // Find the values section and expand icon within this border
                    StackPanel valuesSection = FindChild<StackPanel>(parentBorder, "ValuesSection");
                    TextBlock expandIcon = FindChild<TextBlock>(button, "ExpandIcon");
                    // RotateTransform is not a visual, so FindChild finds it through the name
                    // scope fallback.
                    RotateTransform iconRotateTransform = FindChild<RotateTransform>(button, "IconRotateTransform");

                    // The rotation is optional, and the section still toggles without it.
                    if (valuesSection != null && expandIcon != null)
                    {
                        // Toggle visibility
                        if (valuesSection.Visibility == Visibility.Collapsed)
                        {
                            valuesSection.Visibility = Visibility.Visible;

                            // Rotate the icon
                            if (iconRotateTransform != null)
                            {
                                iconRotateTransform.Angle = 180;
                            }
                        }
                        else
                        {
                            valuesSection.Visibility = Visibility.Collapsed;

                            // Reset icon
                            if (iconRotateTransform != null)
                            {
                                iconRotateTransform.Angle = 0;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Feedback Management

        /// <summary>
        /// Display feedback from a command execution
        /// </summary>
        public void ShowFeedback(string commandName, string results)
        {
            // Commands call this from the API thread. Invoke runs it synchronously there.
            this.Dispatcher.Invoke(() =>
            {
                FeedbackHeaderText.Text = $"{commandName} Results";
                FeedbackResultsText.Text = results;
                FeedbackResultsSection.Visibility = Visibility.Visible;
                FeedbackClearSection.Visibility = Visibility.Visible;

                // Switch to feedback tab
                if (this.FindName("TabControl") is TabControl tabControl)
                {
                    foreach (TabItem item in tabControl.Items)
                    {
                        // Matched by header text, like the Parameter Diff switch.
                        if (item.Header.ToString() == "Feedback")
                        {
                            tabControl.SelectedItem = item;
                            break;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Handle clear feedback button click
        /// </summary>
        private void ClearFeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            FeedbackHeaderText.Text = "Command Feedback";
            FeedbackResultsText.Text = "";
            FeedbackResultsSection.Visibility = Visibility.Collapsed;
            FeedbackClearSection.Visibility = Visibility.Collapsed;
        }

        #endregion
        #region License Management

        private void SetLicenseProperties(int daysToNotCheck)
        {
            int lType;
            isLicenseValid = Licensing.CheckLicense(daysToNotCheck, out lType);
            // Any type other than 1 shows as Trial. UpdateLicenseUI decides its upgrade offer from
            // this text.
            LicenseTypeText.Text = lType == 1 ? "Pro" : "Trial";
        }
        /// <summary>
        /// Initialize license UI based on current license status
        /// </summary>
        private void InitializeLicenseUI()
        {
            // Check license status and update UI accordingly
            CheckLicenseStatus(5);
        }

        /// <summary>
        /// Check license status and update UI
        /// </summary>
        private void CheckLicenseStatus(int daysToNotCheck)
        {
            try
            {
                // Ensure we're on the UI thread
                this.Dispatcher.Invoke(() =>
                {
                    // Runs on the UI thread because this method is also called from a background
                    // task.
                    SetLicenseProperties(daysToNotCheck);
                    // Update UI based on license status
                    UpdateLicenseUI();
                });
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() =>
                {
                    LicenseStatusText.Text = $"Error checking license: {ex.Message}";
                    ShowSignUpSection();
                });
            }
        }

        /// <summary>
        /// Update UI elements based on license status
        /// </summary>
        private void UpdateLicenseUI()
        {
            if (!isLicenseValid)
            {
                // An existing but invalid license counts as expired, and the sign-up section keeps
                // its current state.
                if (Licensing.LicenseExists())
                {
                    LicenseStatusText.Text = "License Expired. Upgrade to continue.";
                    ShowUpgradeSection();
                    return;
                }

                // No valid license, show sign up section
                LicenseStatusText.Text = "No license found. Sign up for a free trial to get started.";
                ShowSignUpSection();
                HideUpgradeSection();
                return;
            }

            // License is valid
            LicenseStatusText.Text = "License is valid and active";
            LicenseInfoGrid.Visibility = Visibility.Visible;
            LicenseValidText.Text = "Valid";
            LicenseValidText.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Green);

            // Hide sign up section
            HideSignUpSection();

            // Show upgrade option if it's a trial license
            if (LicenseTypeText.Text == "Trial")
            {
                // Trial users see both the valid status and the upgrade offer.
                ShowUpgradeSection();
            }
        }

        /// <summary>
        /// Show the sign-up section for users without a license
        /// </summary>
        private void ShowSignUpSection()
        {
            SignUpSection.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hide the sign-up section when user has a license
        /// </summary>
        private void HideSignUpSection()
        {
            SignUpSection.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Show the upgrade section for trial users
        /// </summary>
        private void ShowUpgradeSection()
        {
            UpgradeSection.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hide the upgrade section when not needed
        /// </summary>
        private void HideUpgradeSection()
        {
            UpgradeSection.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Handle refresh license button click
        /// </summary>
        private void RefreshLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            // Old status and sections are reset first, so nothing stale shows while the check
            // runs.
            LicenseStatusText.Text = "Checking license...";
            LicenseInfoGrid.Visibility = Visibility.Collapsed;
            HideSignUpSection();
            // CheckLicenseStatus moves onto the UI thread itself, so it can run on a pool thread.
            HideUpgradeSection();

            // Check license status in background
            System.Threading.Tasks.Task.Run(() => CheckLicenseStatus(0));
        }

        /// <summary>
        /// Handle sign-up button click
        /// </summary>
        private void SignUpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validate input
                var registrationData = new SharedLicensing.DataEntry
                {
                    FullName = NameTextBox.Text?.Trim() == "Full Name" ? "" : NameTextBox.Text?.Trim() ?? "",
                    Company = CompanyTextBox.Text?.Trim() == "Company (Optional)" ? "" : CompanyTextBox.Text?.Trim() ?? "",
                    Email = EmailTextBox.Text?.Trim() == "Email Address" ? "" : EmailTextBox.Text?.Trim() ?? ""
                };

                // Placeholder texts count as empty. The email is checked before the name, so only
                // one message shows at a time.
                if (!registrationData.Successful())
                {
                    MessageBox.Show("Please enter a valid email address",
                                  "Invalid Email", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (string.IsNullOrWhiteSpace(registrationData.FullName))
                {
                    MessageBox.Show("Please enter your full name",
                                  "Missing Information", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Save license using centralized PluginUtils system
                var fingerprint = PluginUtils.Licensing.FingerPrintCreator.Create(registrationData.Email);
                // Both dates are the moment of sign-up.
                var licenseInput = new SharedLicensing.Input(
                    registrationData.Email,
                    fingerprint,
                    DateTime.Now,
                    DateTime.Now,
                    registrationData.FullName,
                    false,
                    false,
                    "Chonk",
                    0
                );

                PluginUtils.Check.SaveLicense(PluginUtils.Utilities.GetLicensePath("Chonk"), licenseInput);

                // Show success message
                MessageBox.Show("Successfully registered for your free trial!",
                              "Registration Successful", MessageBoxButton.OK, MessageBoxImage.Information);

                // Reset the input fields
                NameTextBox.Text = "Full Name";
                NameTextBox.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#8E8E93"));

                CompanyTextBox.Text = "Company (Optional)";
                CompanyTextBox.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#8E8E93"));

                EmailTextBox.Text = "Email Address";
                EmailTextBox.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#8E8E93"));

                // Update license status
                isLicenseValid = true;
                // isLicenseValid is set ahead of the check. CheckLicenseStatus(0) then recomputes
                // it from the saved license.
                CheckLicenseStatus(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"An error occurred during registration: {ex.Message}",
                              "Registration Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handle upgrade button click
        /// </summary>
        private void UpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute is required for Process.Start to open an address in the default
            // browser on .NET Core and later.
            try
            {
                // Open upgrade page in browser
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://www.vendor.example/chonk#plan",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Could not open upgrade page: {ex.Message}",
                              "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Check if license is valid before allowing command execution
        /// </summary>
        public bool CheckLicenseForCommand()
        {
            // Uses the result of the last license check and does not check again.
            if (!isLicenseValid)
            {
                ShowLicenseTab();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Show the License tab
        /// </summary>
        public void ShowLicenseTab()
        {
            this.Dispatcher.Invoke(() =>
            {
                if (this.FindName("TabControl") is TabControl tabControl)
                {
                    foreach (TabItem item in tabControl.Items)
                    {
                        if (item.Header.ToString() == "License")
                        {
                            tabControl.SelectedItem = item;
                            break;
                        }
                    }
                }
            });
        }

        #endregion

        #region Text Box Focus Management

        /// <summary>
        /// Handle getting focus for placeholder text boxes
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Placeholders are real text, and the foreground colour is the only other sign of
            // them.
            var textBox = sender as System.Windows.Controls.TextBox;
            if (textBox == null) return;

            // Clear placeholder text when user clicks in
            if (textBox == NameTextBox && textBox.Text == "Full Name")
            {
                textBox.Text = "";
                textBox.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
            }
            else if (textBox == CompanyTextBox && textBox.Text == "Company (Optional)")
            {
                textBox.Text = "";
                textBox.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
            }
            else if (textBox == EmailTextBox && textBox.Text == "Email Address")
            {
                textBox.Text = "";
                textBox.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
            }
        }

        /// <summary>
        /// Handle losing focus for placeholder text boxes
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as System.Windows.Controls.TextBox;
            if (textBox == null) return;

            // Restore placeholder text when field is empty
            if (textBox == NameTextBox && string.IsNullOrWhiteSpace(textBox.Text))
            {
                textBox.Text = "Full Name";
                textBox.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#8E8E93"));
            }
            else if (textBox == CompanyTextBox && string.IsNullOrWhiteSpace(textBox.Text))
            {
                textBox.Text = "Company (Optional)";
                textBox.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#8E8E93"));
            }
            else if (textBox == EmailTextBox && string.IsNullOrWhiteSpace(textBox.Text))
            {
                textBox.Text = "Email Address";
                textBox.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#8E8E93"));
            }
        }

        #endregion
    }

    /// <summary>
    /// One row of the parameter diff. IsDifferent is fixed at construction from the display texts,
    /// and later changes to Value1 or Value2 leave it as is.
    /// </summary>
    public class ParameterDifference : INotifyPropertyChanged
    {
        private string _parameterName;
        private string _category;
        private object _value1;
        private object _value2;
        private string _displayValue1;
        private string _displayValue2;
        private bool _isDifferent;
        private bool _isValueVisible;
        private bool _hasValue1;
        private bool _hasValue2;
        private bool _isTypeParameter;

        // Sets the display values based on whether they're null or empty strings
        private void UpdateDisplayValues()
        {
            // Check if value is truly empty (either actual null or empty string)
            _hasValue1 = _value1 != null && (
                !(_value1 is string s) || !string.IsNullOrEmpty(s)
            );

            // Null and the empty string both count as no value. With value1 null and value2 an
            // empty string, both display (not present) and compare equal.
            _hasValue2 = _value2 != null && (
                !(_value2 is string s2) || !string.IsNullOrEmpty(s2)
            );

            // Update display text
            _displayValue1 = _hasValue1 ? _value1.ToString() : "(not present)";
            _displayValue2 = _hasValue2 ? _value2.ToString() : "(not present)";
        }

        public string ParameterName
        {
            get => _parameterName;
            set
            {
                _parameterName = value;
                OnPropertyChanged(nameof(ParameterName));
            }
        }

        public string Category
        {
            get => _category;
            set
            {
                _category = value;
                OnPropertyChanged(nameof(Category));
            }
        }

        public object Value1
        {
            get => _value1;
            set
            {
                _value1 = value;
                // Both sides are recomputed, but only this side's properties are announced.
                UpdateDisplayValues();
                OnPropertyChanged(nameof(Value1));
                OnPropertyChanged(nameof(DisplayValue1));
                OnPropertyChanged(nameof(HasValue1));
                OnPropertyChanged(nameof(NotPresentValue1));
            }
        }

        public object Value2
        {
            get => _value2;
            set
            {
                _value2 = value;
                UpdateDisplayValues();
                OnPropertyChanged(nameof(Value2));
                OnPropertyChanged(nameof(DisplayValue2));
                OnPropertyChanged(nameof(HasValue2));
                OnPropertyChanged(nameof(NotPresentValue2));
            }
        }

        public string DisplayValue1
        {
            get => _displayValue1;
            set
            {
                // Setting a display text directly changes neither HasValue nor IsDifferent.
                _displayValue1 = value;
                OnPropertyChanged(nameof(DisplayValue1));
            }
        }

        public string DisplayValue2
        {
            get => _displayValue2;
            set
            {
                _displayValue2 = value;
                OnPropertyChanged(nameof(DisplayValue2));
            }
        }

        public bool HasValue1
        {
            get => _hasValue1;
            set
            {
                _hasValue1 = value;
                OnPropertyChanged(nameof(HasValue1));
                OnPropertyChanged(nameof(NotPresentValue1));
            }
        }

        public bool HasValue2
        {
            get => _hasValue2;
            set
            {
                _hasValue2 = value;
                OnPropertyChanged(nameof(HasValue2));
                OnPropertyChanged(nameof(NotPresentValue2));
            }
        }

        // This is just a helper property for XAML binding
        public bool NotPresentValue1 => !_hasValue1;
        public bool NotPresentValue2 => !_hasValue2;

        public bool IsDifferent
        {
            get => _isDifferent;
            set
            {
                _isDifferent = value;
                OnPropertyChanged(nameof(IsDifferent));
            }
        }

        // Indicates whether the value section is expanded or collapsed
        public bool IsValueVisible
        {
            get => _isValueVisible;
            set
            {
                _isValueVisible = value;
                OnPropertyChanged(nameof(IsValueVisible));
            }
        }

        // Indicates whether this is a type parameter (vs. instance parameter)
        public bool IsTypeParameter
        {
            // Raises no change notification. The flag decides which list the row goes to when the
            // filter is applied.
            get => _isTypeParameter;
            set
            {
                _isTypeParameter = value;
            }
        }

        public ParameterDifference(string parameterName, string category, object value1, object value2, bool isTypeParameter = false)
        {
            _parameterName = parameterName;
            _category = category;

            // Initialize the values and display text
            _value1 = value1;
            // The values are stored before UpdateDisplayValues, which reads both.
            _value2 = value2;

            // Set initial display values
            UpdateDisplayValues();

            // Set if different after display values are updated
            _isDifferent = DisplayValue1 != DisplayValue2;

            // Store whether this is a type parameter
            _isTypeParameter = isTypeParameter;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
