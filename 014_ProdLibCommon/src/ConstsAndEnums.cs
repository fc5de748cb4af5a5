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
			AutoCAD = 1 << 0,
			AutoCADDDEPlatform = 1 << 1,
			Revit = 1 << 2,
			Standalone = 1 << 3,
			ArchiCAD = 1 << 4,
			CADS = 1 << 5,
			SketchUp = 1 << 6,
            BricsCAD = 1 << 7,
			Tekla = 1 << 8,
			/// <summary>
			/// All sets every bit except the sign bit, so it also covers flags added later.
			/// </summary>
			All = 0x7fffffff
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
			Gravel          // gravel, as opposed to Aggregates and Gravel and Chippings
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
			Ceiling
		}

		/// <summary>
		/// Egy beszállító tervezői értelemben vett csoportjai
		/// </summary>
		[Flags] 
        public enum SupplierTags
        {
            Structural = 1 << 0,
            Architectural = 1 << 1,
            MEP = 1 << 2,
            BuildUp = 1 << 3,
            All = 0x7fffffff
        }

        public enum VerticalAlignment
		{
			Top = 0,
			Center,
			Bottom
		}
	}
}
