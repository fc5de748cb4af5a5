using System;
using System.Collections.Generic;

namespace ProdLib_Common
{
    public static class ConstsAndEnums
    {
        #region "Converts"
        public static List<StructuralTypes> StructuralTypesFromString(string s)
        {
            List<StructuralTypes> list = new List<StructuralTypes>();
            // Unknown or misspelled names are skipped silently. Numeric strings also parse, even
            // when they fall outside the defined values.
            if (string.IsNullOrEmpty(s)) return list;
            foreach (string substring in s.Split(new char[] { ',' }))
            {
                if (Enum.TryParse(substring.Trim(), out StructuralTypes val))
                {
                    list.Add(val);
                }
            }
            return list;
        }
        #endregion
        [Flags]
        public enum CADSoftware
		{
			None = 0,
			AutoCAD = 1 << 0,
			Autocad = AutoCAD,
			AUTOCAD = AutoCAD,
			AutoCADDDEPlatform = 1 << 1,
			Revit = 1 << 2,
			kRevit = Revit,
			RevitAPI = Revit,
			Standalone = 1 << 3,
			StandAlone = Standalone,
			SolriTiaStandalone = Standalone,
			ArchiCAD = 1 << 4,
			Archicad = ArchiCAD,
			ARCHICAD = ArchiCAD,
			CADS = 1 << 5,
			SketchUp = 1 << 6,
			Sketchup = SketchUp,
			SKETCHUP = SketchUp,
            BricsCAD = 1 << 7,
			Bricscad = BricsCAD,
			BRICSCAD = BricsCAD,
			BrickCAD = BricsCAD,
			Tekla = 1 << 8,
			Unknown = 1 << 9,
			unknown = Unknown,
			Default = 1 << 10,
			Archicad20 = 1 << 11,
			Archicad20and22 = 1 << 12,
			Archicad23 = 1 << 13,
			AutoCADLessThanV2024 = 1 << 14,
			BrickCADLessThanV25 = 1 << 15,
			Rhino = 1 << 16,
			RHINO = Rhino,
			Stub = 1 << 17,
			Microstation = 1 << 18,
			Orbix = 1 << 19,
			Jetcad = 1 << 20,
			AllianceEST = 1 << 21,
			GStarCAD = 1 << 22,
			Ignition = 1 << 23,
			SolidWorks2010 = 1 << 24,
			EXTENSIONONLY = 1 << 25,
			/// <summary>
			/// All sets every bit except the sign bit, so it also covers flags added later.
			/// </summary>
			All = 0x7fffffff,
			Allplatforms = All
		}

		/// <summary>
		/// The platform flags whose content serves the given host: Archicad20 also takes
		/// Archicad20and22 content; every other value stays as it is.
		/// </summary>
		public static CADSoftware GetRelatedCADSoftware(CADSoftware cadSoftware)
		{
			if (cadSoftware == CADSoftware.Archicad20)
				return cadSoftware | CADSoftware.Archicad20and22;
			return cadSoftware;
		}

		public enum HorizontalAlignment
		{
			Left = 0,
			Center,
			Right
		}

		public enum MaterialCrossSectionTypes
		{
			Generic = 0,    // generic, as opposed to Super
			None,
			Concrete,       // concrete, as opposed to Super, Precast and Reinforced
			LightConcrete,  // wood concrete, as opposed to Wood Concrete Super (concrete)
			LightGravel,    // coarse concrete, as opposed to Coarse Concrete Super
			LightGravelBlock,   // coarse concrete block, as opposed to Coarse Concrete Block Super (block)
			Brick,          // brick, as opposed to Brick Super, Brick Single Skin, Facing Brick and Hollow Blocks
			FireResistantBrick, // fire-resistant brick, as opposed to Masonry - Fire-Resistant - 300 mm
			NaturalRock,        // natural rock, as opposed to Natural Stone, Basalt and Marble
			Wood,           // wood, as opposed to Wood - Soft, Wood - Hard, Chipboard and Plywood
			GenericInsulation,  // generic insulation, as opposed to Insulation/Thatch, Fibrous/Cellular Glass, Mineral Wool, Expanded Polystyrene, Extruded Polyurethane, Expanded Polyurethane, Expanded Perlite/Cork
			SoftInsulation,     // soft insulation, as opposed to Fibrous/Cellular Glass, Mineral Wool, Expanded Polystyrene, Extruded Polyurethane, Expanded Polyurethane
			WaterInsulation,    // water insulation, as opposed to Protective Layer, Sound Proofing, Impact Sound Proofing and Point Wall Tie
			SoilFill,       // soil/fill, as opposed to Soil and Backfill
			Gravel,         // gravel, as opposed to Aggregates and Gravel and Chippings
			Ems_90,
			Ems_x_90,
			Tryk_19
		}

		[Flags]
		public enum ProdLibPlatforms
		{
			Desktop = 1 << 0,
			WebLib = 1 << 1,
			All = 0x7fffffff
		}

		public enum StructuralTypes
		{
			NonStructural = 0,
			None = NonStructural,
			Component,
			Beam,
			Column,
			Wall,
			Floor,
			Roof,
			Curtainwall,
			CurtainWallPanel,
			CurtainWallMullion,
			/// <summary>
			/// Enum.TryParse matches the name exactly as written, so a stored string must use this
			/// spelling.
			/// </summary>
			Shedule,
			Ceiling,
			Family,
			DOOR,
			WINDOW,
			INSULATION,
			PAINTING,
			ALTERNATIVE,
			StructuralFraming,
			PostBeam,
			GENERIC,
			Items,
			Attachment,
			Manufacturer,
			Student,
			Supplier,
			Beams = Beam,
			Columns = Column,
			WALL = Wall,
			Walls = Wall,
			FLOOR = Floor,
			Floors = Floor,
			ROOF = Roof,
			Roofs = Roof,
			CEILING = Ceiling,
			CurtainPanel = CurtainWallPanel,
			CurtainMullion = CurtainWallMullion,
			SCHEDULE = Shedule,
			// a schedule file is marked as a project feature
			ProjectFeature = Shedule,
			FAMILYINSTANCE = Family,
			// a family that is not derived from a structural category
			Noderived = Family,
			// "insert as component": placed as a family instance
			Standard = Family,
			// no structural type applies: a file such as a parameter file inserted as an alternative
			NA = ALTERNATIVE
		}

		/// <summary>
		/// Egy beszállító tervezői értelemben vett csoportjai
		/// </summary>
		[Flags] 
        public enum SupplierTags
        {
            Structural = 1 << 0,
            kStructural = Structural,
            Architectural = 1 << 1,
            kArchitecture = Architectural,
            MEP = 1 << 2,
            kMEP = MEP,
            BuildUp = 1 << 3,
            kBuildup = BuildUp,
            All = 0x7fffffff,
            kAll = All
        }

        public enum VerticalAlignment
		{
			Top = 0,
			Center,
			Bottom
		}
	}
}
