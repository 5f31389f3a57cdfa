// Makes walls and desks on two levels of a document (on the Revit API stand-in), converts them with ConverterRevit,
// groups them by shape with Chonk and diffs the two levels as the add-in's Compare Floors does.
using Autodesk.Revit.DB;
using Chonk.Diff;
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using ConverterRevit;

var doc = new Document();
var ground = new Level(doc, 0) { Name = "Ground" };
var first = new Level(doc, 10) { Name = "First" };
var desk = new FamilySymbol(doc, "Desk", "Small");

void AddWall(Level level, double x0, double y0, double x1, double y1) =>
    _ = new Wall(doc) { Name = $"Wall {x0},{y0} {x1},{y1}", LevelId = level.Id, Location = new LocationCurve(Line.CreateBound(new XYZ(x0, y0, level.Elevation), new XYZ(x1, y1, level.Elevation))) };

void AddDesk(Level level, double x, double y) =>
    _ = new FamilyInstance(doc, desk) { Name = $"Desk {x},{y}", LevelId = level.Id, Location = new LocationPoint(new XYZ(x, y, level.Elevation)) };

// Both levels get the same two walls along y = 0 and y = 6 and a desk at (2, 3); the lines after
// this loop add what differs between them.
foreach (var level in new[] { ground, first })
{
    AddWall(level, 0, 0, 10, 0);
    AddWall(level, 0, 6, 10, 6);
    AddDesk(level, 2, 3);
}
// Only the ground level gets the wall along x = 0 and the desk at (5, 3). Only the first level
// gets the desk at (7, 3) and the wall along x = 10 from y = 0 to 4.
AddWall(ground, 0, 0, 0, 6);
AddDesk(ground, 5, 3);
AddDesk(first, 7, 3);
AddWall(first, 10, 0, 10, 4);

// Elements that are neither walls nor family instances map to null, and OfType drops those nulls.
IDocumentGeometry[] Convert(Level level, double zOffset) =>
    new FilteredElementCollector(doc).WherePasses(new ElementLevelFilter(level.Id)).Select(element => element switch
    {
        Wall wall => ConversionWall.DocumentGeometry(wall, zOffset),
        FamilyInstance instance => ConversionFamilyInstance.DocumentGeometry(instance, zOffset),
        _ => null
    }).OfType<IDocumentGeometry>().ToArray();

// Maps a geometry's Guid back to its element through ConversionElementId, which lets the output
// show element names.
string Name(Guid id) => doc.GetElement(ConversionElementId.ToElementId(id)).Name;

var current = Convert(ground, 0);
// The first level's elements are converted with the difference of the two elevations as their z
// offset, while the ground level's elements get 0.
var external = Convert(first, ground.Elevation - first.Elevation);
Console.WriteLine($"Converted {current.Length} elements on {ground.Name} and {external.Length} on {first.Name}.");

var clusters = new ClusterByDescriptorCreator(current).ClustersByDescriptor;
Console.WriteLine($"{ground.Name} has {clusters.Count} shapes:");
// GeometryIndexes are positions in current, so each index is resolved through current to get an id
// and then a name.
foreach (var cluster in clusters)
    Console.WriteLine("  " + string.Join(", ", cluster.GeometryIndexes().Select(i => Name(current[i].Id))));

foreach (var geometry in external) geometry.External = true;
// The external geometries come first and the current ones second, each followed by the set of its
// ids.
var diff = new Classifier().Run(external, current, external.Select(g => g.Id).ToHashSet(), current.Select(g => g.Id).ToHashSet());
Console.WriteLine($"Comparison of {ground.Name} with {first.Name}:");
// Only the unchanged ids that belong to ground-level geometries are printed.
Console.WriteLine($"  unchanged: {string.Join(", ", diff.UnChanged.Where(id => current.Any(g => g.Id == id)).Select(Name))}");
Console.WriteLine($"  added: {string.Join(", ", diff.Added.Select(Name))}");
Console.WriteLine($"  removed: {string.Join(", ", diff.Removed.Select(Name))}");
foreach (var moved in diff.InferredIsometricallyTransformed)
    Console.WriteLine($"  moved: {Name(moved.SourceId)} to {Name(moved.TargetId)}, by ({moved.Transform.M03}, {moved.Transform.M13}, {moved.Transform.M23})");
