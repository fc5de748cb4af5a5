/*
 * Reads the element ids held in a picked Reference by following its m_proxy and m_pPick fields to
 * a native array of pick records. Every public call catches all exceptions, returning 0 elements
 * or InvalidElementId.
 */
using System.Reflection;
using Autodesk.Revit.DB;
using System.Runtime.InteropServices;
using System;

namespace RevitUtils
{
    public class PickAccessor
    {
        static readonly ConstructorInfo m_intPtrCtor = typeof(IntPtr).GetConstructor(new Type[] { Type.GetType("System.Void*") });

        private Reference m_pick;
        public PickAccessor(Reference pick)
        {
            m_pick = pick;
        }

        public int GetElementsNum()
        {
            try
            {
                // The element count is a 32-bit integer stored 16 bytes before the array start.
                IntPtr arr = GetElemPicksArrPtr();
                if (arr != IntPtr.Zero)
                    return Marshal.ReadInt32(arr - 0x10);
            }
            catch
            {
            }
            return 0;
        }

        public ElementId GetElementId(int idx)
        {
            try
            {
                IntPtr arr = GetElemPicksArrPtr();
                // Each record is 32 bytes long with its id as a 32-bit integer 8 bytes in, so idx
                // 2 is read at offset 2 * 32 + 8 = 72.
                if (arr != IntPtr.Zero)
                    return new ElementId((long)Marshal.ReadInt32(arr + idx * 32 + 8));
            }
            catch
            {
            }
            return ElementId.InvalidElementId;
        }

        IntPtr GetElemPicksArrPtr()
        {
            try
            {

                Pointer ptr = CommonUtils.GetObjectFieldOrPropertyValue(CommonUtils.GetObjectFieldOrPropertyValue(m_pick, "m_proxy", false), "m_pPick", false) as Pointer;
                if (ptr != null)
                {
                    // Only one dereference is needed here to reach the array.
                    return Marshal.ReadIntPtr(CommonUtils.PointerToIntPtr(ptr));
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            return IntPtr.Zero;
        }
    }
}
