/*
 * Reads and changes the read-only and user-visible flags of a family parameter's definition by
 * reading and writing single bytes at fixed offsets in the native object behind the managed
 * InternalDefinition. The constructor reads both bytes once and sets Modifable only when each byte
 * is exactly 0 or 1. Callers then set the _ToWrite properties and call Write with the same family
 * document. Write finds the definition again by id and places its byte writes between Pretouch and
 * Clean of a PretouchElement.
 */
using System;
using Autodesk.Revit.DB;
using System.Runtime.InteropServices;
using System.Reflection;

namespace RevitUtils
{
	public class FamilyParamCrowbar
    {
        // The offsets for the member variables of STANDARD_PARAM_GENERIC_DEFINITION
        private const int OFFSET_READ_ONLY = 45;
        private const int OFFSET_USER_VISIBLE = 46;

        /// <summary>
        /// Kept so Write can look the ParameterElement up again in the document it is given.
        /// </summary>
        private ElementId _id;
        private FamilyParameter _param;
		public bool Modifable { get; }
		public string Group { get; }
        public string Name { get; }
        public bool? ReadOnly { get; }
        public bool ReadOnly_ToWrite { get; set; }
        public bool? UserVisible { get;  }
        public bool UserVisible_ToWrite { get; set; }

        /// <summary>
        /// When id is not a ParameterElement or has no definition, every property keeps its
        /// default: Modifable is false and Name and Group are null.
        /// </summary>
        public FamilyParamCrowbar(Document familyDoc, ElementId id, FamilyParameter param = null)
        {
            _id = id;
            _param = param;
            ParameterElement pe = familyDoc.GetElement(id) as ParameterElement;
            InternalDefinition def = pe?.GetDefinition();
            if (def != null)
			{
				Name = def.Name;

				ForgeTypeId gId = def.GetGroupTypeId();
				Group = LabelUtils.GetLabelForGroup(gId);

				bool? ro = null;
				bool? uv = null;
				IntPtr ptr = GetRawPointerToParamDef(def);
				if (ptr != IntPtr.Zero)
				{
					byte v = Marshal.ReadByte(ptr + OFFSET_READ_ONLY);
					switch (v)
					{
						case 0:
							ro = false;
							break;
						case 1:
							ro = true;
							break;
						default:
							// Unknown value
							break;
					}

					v = Marshal.ReadByte(ptr + OFFSET_USER_VISIBLE);
					switch (v)
					{
						case 0:
							uv = false;
							break;
						case 1:
							uv = true;
							break;
						default:
							// Unknown value
							break;
					}
				}

				// A byte other than 0 or 1 leaves its value null; for example, a read-only byte of
				// 2 keeps ReadOnly null and the parameter stays unmodifiable.
				if (ro.HasValue && uv.HasValue)
				{
					Modifable = true;
					ReadOnly = ro;
					UserVisible = uv;

					// Align writing fields with the current state to facilitate tracking changes
					ReadOnly_ToWrite = ro.Value;
					UserVisible_ToWrite = uv.Value;
				}
			}
		}

		public bool? Write(Document familyDoc)
		{
			// Returns null when there is nothing to do, either for an unmodifiable parameter or
			// when both _ToWrite values still equal what the constructor read.
			if (!Modifable || (ReadOnly == ReadOnly_ToWrite && UserVisible == UserVisible_ToWrite))
			{
				return null;
			}

			ParameterElement pe = familyDoc.GetElement(_id) as ParameterElement;
			InternalDefinition def = pe?.GetDefinition();
			IntPtr ptr = GetRawPointerToParamDef(def);
			if (ptr != IntPtr.Zero)
			{
				using (PretouchElement pt = new PretouchElement(pe))
				{
					// We need to pretouch the param to make sure the below changes will be activated
					pt.Pretouch();
					if (ReadOnly != ReadOnly_ToWrite)
					{
						byte v = ReadOnly_ToWrite ? (byte)1 : (byte)0;
						Marshal.WriteByte(ptr + OFFSET_READ_ONLY, v);
					}

					if (UserVisible != UserVisible_ToWrite)
					{
						byte v = UserVisible_ToWrite ? (byte)1 : (byte)0;
						Marshal.WriteByte(ptr + OFFSET_USER_VISIBLE, v);
					}
					pt.Clean();
				}
				// True means the changed bytes were written; false means the native object could
				// not be reached.
				return true;
			}
			return false;
		}

		/// <summary>
		/// Follows m_proxy, m_wpRefObject and m_weakPtr in turn, then dereferences the resulting
		/// address twice; returns IntPtr.Zero for a null definition or a missing pointer.
		/// </summary>
		private IntPtr GetRawPointerToParamDef(InternalDefinition def)
		{
			if (def != null)
			{
				Pointer ptr = CommonUtils.GetObjectFieldOrPropertyValue(CommonUtils.GetObjectFieldOrPropertyValue(CommonUtils.GetObjectFieldOrPropertyValue(def, "m_proxy", false), "m_wpRefObject", false), "m_weakPtr", false) as Pointer;
				if (ptr != null)
				{
					// ATTENTION! Here I get the adress from 2 layers of pointers (gotta read deeper by the adress). This might depend on particular UI implementation.
					return Marshal.ReadIntPtr(Marshal.ReadIntPtr(CommonUtils.PointerToIntPtr(ptr)));
				}
			}
			return IntPtr.Zero;
		}
	}
}
