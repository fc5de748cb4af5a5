using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using ElreRia;

namespace RevitUtils
{
    /// <summary>
    /// Element lookup, reflection helpers, and the writing of catalogue property values into Revit
    /// parameters. Lengths and areas are converted from the property's unit to Revit's internal feet.
    /// </summary>
    public class CommonUtils
    {
        static readonly ConstructorInfo _intPtrFromPointer = typeof(IntPtr).GetConstructor(new Type[] { Type.GetType("System.Void*") });

        /// <summary>
        /// The first element of the given class with exactly this name, or null.
        /// </summary>
        public static Element FindElementByName(Document doc, string name, Type type)
        {
            return new FilteredElementCollector(doc).OfClass(type).FirstOrDefault(e => e.Name == name);
        }

        /// <summary>
        /// Reads a field or property, public or not, by name. Returns null when the object or the member
        /// is missing.
        /// </summary>
        public static object GetObjectFieldOrPropertyValue(object obj, string name, bool isStatic)
        {
            if (obj == null)
                return null;
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            for (Type type = obj as Type ?? obj.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, flags);
                if (field != null)
                    return field.GetValue(isStatic ? null : obj);
                PropertyInfo property = type.GetProperty(name, flags);
                if (property != null)
                    return property.GetValue(isStatic ? null : obj);
            }
            return null;
        }

        public static IntPtr PointerToIntPtr(Pointer ptr)
        {
            return (IntPtr)_intPtrFromPointer.Invoke(new object[] { ptr });
        }

        /// <summary>
        /// Writes the property's final value into the parameter. Returns false when the parameter is
        /// read-only or the value does not fit its storage type.
        /// </summary>
        public static bool SetParameterValue(Parameter parameter, PropertyValueInfo pvi, Document doc, SolriTiaDataset solritiadataset)
        {
            if (parameter == null || parameter.IsReadOnly)
                return false;
            if (!TryConvertValue(parameter.Definition, parameter.StorageType, pvi, doc, solritiadataset, out object value))
                return false;
            switch (value)
            {
                case string s:
                    return parameter.Set(s);
                case double d:
                    return parameter.Set(d);
                case int i:
                    return parameter.Set(i);
                case ElementId id:
                    return parameter.Set(id);
            }
            return false;
        }

        /// <summary>
        /// Sets the instance parameters of a placed family instance from the insert request. Names in
        /// setAtTypeLevel were written on the type already and are left to it.
        /// </summary>
        public static void SetParametersValues(Document doc, SolriTiaDataset solritiadataset, FamilyInstance familyinstance, InsertRequestEventArgs e, HashSet<string> setAtTypeLevel)
        {
            foreach (Parameter parameter in familyinstance.Parameters)
            {
                string name = parameter.Definition.Name;
                if (setAtTypeLevel != null && setAtTypeLevel.Contains(name))
                    continue;
                PropertyValueInfo pvi = e.PropertyValueInfos.Values.FirstOrDefault(p => p.RevitPropertyName != "" && p.RevitPropertyName == name);
                if (pvi != null)
                    SetParameterValue(parameter, pvi, doc, solritiadataset);
            }
        }

        /// <summary>
        /// The value to store for a property: text as it is, integers and Yes/No as int, lengths and
        /// areas in feet, materials by name as their id. The unit factor is taken from the property,
        /// else from the dataset's unit.
        /// </summary>
        internal static bool TryConvertValue(Definition definition, StorageType storageType, PropertyValueInfo pvi, Document doc, SolriTiaDataset solritiadataset, out object value)
        {
            value = null;
            string text = pvi.FinalValue ?? "";
            switch (storageType)
            {
                case StorageType.String:
                    value = text;
                    return true;
                case StorageType.Integer:
                    if (definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                    {
                        string t = text.Trim().ToLowerInvariant();
                        value = (t == "1" || t == "true" || t == "yes") ? 1 : 0;
                        return true;
                    }
                    if (!TryParseNumber(text, out double number))
                        return false;
                    value = (int)Math.Round(number);
                    return true;
                case StorageType.Double:
                    if (!TryParseNumber(text, out double d))
                        return false;
                    double factor = pvi.UnitFactor;
                    if (factor <= 0 && !string.IsNullOrEmpty(pvi.UnitGUID) && solritiadataset != null)
                    {
                        var unit = solritiadataset.Units.FindByGUID(pvi.UnitGUID);
                        if (unit != null)
                            TryParseNumber(unit.Factor, out factor);
                    }
                    if (factor <= 0)
                        factor = 1;
                    ForgeTypeId spec = definition.GetDataType();
                    if (spec == SpecTypeId.Length)
                        value = Units.ToInternalUnits(d / factor, Units.UnitType.UT_METERS);
                    else if (spec == SpecTypeId.Area)
                        value = Units.ToInternalUnits(d / factor, Units.UnitType.UT_SQUARE_METERS);
                    else
                        value = d;
                    return true;
                case StorageType.ElementId:
                    Element material = FindElementByName(doc, text, typeof(Material));
                    if (material == null)
                        return false;
                    value = material.Id;
                    return true;
            }
            return false;
        }

        static bool TryParseNumber(string text, out double value)
        {
            return double.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }
    }
}
