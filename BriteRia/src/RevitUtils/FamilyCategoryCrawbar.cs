using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;

namespace RevitUtils
{
    /// <summary>
    /// Changes a family's category, falling back to a raw memory write when the API rejects the
    /// category.
    /// </summary>
    public class FamilyCategoryCrawbar
    {
        /// <summary>
        /// Always returns false, even after a successful change, so the result can't tell you
        /// whether it worked.
        /// </summary>
        public static bool SetCategory(Document familyDoc, ElementId catId)
        {
            bool retVal = false;
            Family family = familyDoc.OwnerFamily;
            if (family != null)
            {
                if (family.IsAppropriateCategoryId(catId))
                {
                    // The supported path is used whenever the API accepts the category.
                    family.FamilyCategoryId = catId;
                }
                else
                {
                    // Modify the field directly if the ability to write the desired value is restricted officially
                    Pointer ptr = CommonUtils.GetObjectFieldOrPropertyValue(CommonUtils.GetObjectFieldOrPropertyValue(CommonUtils.GetObjectFieldOrPropertyValue(family, "m_proxy", false), "m_wpRefObject", false), "m_weakPtr", false) as Pointer;
                    if (ptr != null)
                    {
                        // ATTENTION! Here I get the adress from 2 layers of pointers (gotta read deeper by the adress). This might depend on particular UI implementation.
                        IntPtr realPtr = Marshal.ReadIntPtr(Marshal.ReadIntPtr(CommonUtils.PointerToIntPtr(ptr)));

                        // ATTENTION! Offssets values based on Revit 2026 version
                        // So checking the exisitng value to ensure that we have the right address
                        int currId = Marshal.ReadInt32(realPtr + 0x188); // 0x188 is the offset of the field m_categoryId inside the raw object in memory
                        // Writes only if the int at the offset matches the current category id.
                        // That confirms the offset points at the category field. On a mismatch
                        // nothing happens.
                        if (currId == family.FamilyCategoryId.Value)
                        {
                            using (PretouchElement pt = new PretouchElement(family))
                            {
                                // We need to pretouch the family to make sure the below changes will be activated
                                pt.Pretouch();
                                // Ids are stored as 32 bits here, so an id value above int range
                                // would be cut off.
                                Marshal.WriteInt32(realPtr + 0x188, (int)catId.Value);
                                pt.Clean();
                            }
                        }
                    }
                }
            }
			return retVal;
		}
    }
}
