using System;
using Autodesk.Revit.DB;
using System.Runtime.InteropServices;
using System.Reflection;

namespace RevitUtils
{
	/// <summary>
	/// Switches a family between 2D and 3D by flipping one byte in host memory. _is2d must be set
	/// to the wanted kind before Write.
	/// </summary>
	public class FamilyFlavourCrawbar
    {
        private Family _family;
		private int _revitVersion;
		public bool? _is2d = null;

		public FamilyFlavourCrawbar(Family family, int revitVersion)
        {
            _family = family;
			_revitVersion = revitVersion;
		}

        public bool Write()
		{
            Pointer ptr = CommonUtils.GetObjectFieldOrPropertyValue(CommonUtils.GetObjectFieldOrPropertyValue(CommonUtils.GetObjectFieldOrPropertyValue(_family, "m_proxy", false), "m_wpRefObject", false), "m_weakPtr", false) as Pointer;
            if (ptr != null)
            {
                // ATTENTION! Here I get the adress from 2 layers of pointers (gotta read deeper by the adress). This might depend on particular UI implementation.
                IntPtr realPtr = Marshal.ReadIntPtr(Marshal.ReadIntPtr(CommonUtils.PointerToIntPtr(ptr)));

                // ATTENTION!
                // The offsets below might vary in different version of Revit, so we test the invariants to make sure we write the flag in the right field.
                int offset = 392; // 392 is a relevant offset in fields of class Family
                // The base offset of 392 is shifted by version. For example, 2024 gives
                // 392+147=539. Unlisted versions use the 2026 shift.
                switch (_revitVersion)
				{
                    case 2016:
                        offset += 91; // something between Revit 2015 and Revit 2016 alighns differently
                        break;
                    case 2017:
                        offset += 91; // something between Revit 2015 and Revit 2016 alighns differently
                        break;
                    case 2018:
                        offset += 91; // something between Revit 2015 and Revit 2016 alighns differently
                        break;
                    case 2019:
                    case 2020:
                    case 2021:
                    case 2022:
                    case 2023:
                        offset += 99; // something between Revit 2018 and Revit 2019 alighns differently
                        break;
                    case 2024:
						offset += 147; // something between Revit 2023 and Revit 2024 alighns differently
						break;
                    case 2025:
						offset += 163; // something between Revit 2024 and Revit 2025 alighns differently
						break;
                    case 2026:
						offset += 170; // something between Revit 2025 and Revit 2026 alighns differently
						break;
                    default:
						offset += 170;
						break;
				}
                int o2 = offset + 1;
                int o3 = offset + 2;
                int o4 = offset + 3;
                byte v1 = Marshal.ReadByte(realPtr + offset);
                byte v2 = Marshal.ReadByte(realPtr + o2);
                byte v3 = Marshal.ReadByte(realPtr + o3);
                byte v4 = Marshal.ReadByte(realPtr + o4);
                // The bytes on either side must read 0,1,_,0. That pattern confirms the layout
                // before the middle byte is trusted as the 2D flag.
                if (v1 == 0 && v2 == 1 && v4 == 0)
                {
					// A null _is2d, or a family already of the wanted kind, writes nothing and
					// returns false.
					if (v3 == 1 && _is2d == false) // meaning it's a 2d family, but we need 3d, no other options now
					{
                        // Revit restricts this possibiblity officially, so write the value directly in the memory bypassing that restriction
                        Marshal.WriteByte(realPtr + o3, 0);
                        return true;
                    }
                    else if (v3 == 0 && _is2d == true) // meaning it's a 3d family, but we need 2d
                    {
                        // Revit restricts this possibiblity officially, so write the value directly in the memory bypassing that restriction
                        Marshal.WriteByte(realPtr + o3, 1);
                        return true;
                    }
                }
            }
            // False covers an unresolved pointer, a layout mismatch, or no change needed. No
            // marker entity is added here, unlike the other writers.
            return false;
        }
    }
}
