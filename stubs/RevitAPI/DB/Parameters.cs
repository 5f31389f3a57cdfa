// Stand-in for Revit's API (RevitAPI.dll): parameters and units, with only the members that Chonk's code calls.
using System;
using System.Collections.ObjectModel;

namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter : long
    {
        INVALID = -1,
        ROOM_NAME = -1000100,
    }

    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId,
    }

    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId)
        {
            TypeId = typeId;
        }

        public string TypeId { get; }
    }

    public static class SpecTypeId
    {
        public static readonly ForgeTypeId Length = new ForgeTypeId("spec:length");
        public static readonly ForgeTypeId Area = new ForgeTypeId("spec:area");
        public static readonly ForgeTypeId Volume = new ForgeTypeId("spec:volume");
        public static readonly ForgeTypeId Angle = new ForgeTypeId("spec:angle");
    }

    public static class UnitTypeId
    {
        public static readonly ForgeTypeId Feet = new ForgeTypeId("unit:feet");
        public static readonly ForgeTypeId Millimeters = new ForgeTypeId("unit:millimeters");
        public static readonly ForgeTypeId SquareMeters = new ForgeTypeId("unit:squareMeters");
        public static readonly ForgeTypeId CubicMeters = new ForgeTypeId("unit:cubicMeters");
        public static readonly ForgeTypeId Degrees = new ForgeTypeId("unit:degrees");
    }

    public static class UnitUtils
    {
        /// <summary>Converts from Revit's internal units (feet, square feet, cubic feet, radians).</summary>
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unit)
        {
            const double metersPerFoot = 0.3048;
            if (unit == UnitTypeId.Millimeters) return value * metersPerFoot * 1000;
            if (unit == UnitTypeId.SquareMeters) return value * metersPerFoot * metersPerFoot;
            if (unit == UnitTypeId.CubicMeters) return value * metersPerFoot * metersPerFoot * metersPerFoot;
            if (unit == UnitTypeId.Degrees) return value * 180 / Math.PI;
            // Any unit other than the four above comes back unchanged. Revit converts any
            // measurable unit, such as meters, and throws for a unit that is not measurable.
            return value;
        }
    }

    public class Definition
    {
        private readonly ForgeTypeId dataType;

        public Definition(string name, ForgeTypeId dataType = null)
        {
            Name = name;
            this.dataType = dataType;
        }

        public string Name { get; }

        public ForgeTypeId GetDataType() => dataType;
    }

    /// <summary>A parameter holding a string, int, double or ElementId value; a built-in one has the built-in parameter as its id.</summary>
    public class Parameter
    {
        private readonly object value;

        public Parameter(Definition definition, object value, BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
        {
            Definition = definition;
            this.value = value;
            Id = new ElementId((long)builtInParameter);
        }

        public Definition Definition { get; }
        public ElementId Id { get; }
        public Element Element { get; internal set; }
        public bool HasValue => value != null;

        public StorageType StorageType => value switch
        {
            string => StorageType.String,
            int => StorageType.Integer,
            double => StorageType.Double,
            ElementId => StorageType.ElementId,
            _ => StorageType.None,
        };

        public string AsString() => value as string;
        public int AsInteger() => value is int i ? i : 0;
        public double AsDouble() => value is double d ? d : 0;
        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;
        /// <summary>
        /// This stub returns the raw value's ToString, with no units; Revit formats the value for
        /// display in the document's units.
        /// </summary>
        public string AsValueString() => value?.ToString();
    }

    /// <summary>The parameters of one element: adding one makes the element its owner.</summary>
    public class ParameterSet : Collection<Parameter>
    {
        private readonly Element owner;

        internal ParameterSet(Element owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Parameter item)
        {
            item.Element = owner;
            base.InsertItem(index, item);
        }
    }
}
