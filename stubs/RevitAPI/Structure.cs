// Stand-in for the Revit API (RevitAPI.dll, Autodesk.Revit.DB.Structure): rebars and the couplers placed between two rebar ends.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public enum MultiplanarOption { IncludeAllMultiplanarCurves }
    public enum RebarCouplerError { ValidationSuccessfuly, InvalidCouplerType }

    public class Rebar : Element
    {
        readonly List<Curve> _centerline;
        /// <summary>Stand-in: a rebar along the given centreline curves.</summary>
        public Rebar(IList<Curve> centerline) { _centerline = centerline.ToList(); }
        /// <summary>
        /// Every argument is ignored and the stored curves come back as given, whereas in Revit the
        /// result depends on them, for example leaving out hooks when suppressHooks is true.
        /// </summary>
        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius, MultiplanarOption multiplanarOption, int barPositionIndex) => _centerline.ToList();
    }

    public class RebarReinforcementData
    {
        RebarReinforcementData(ElementId rebarId) { RebarId = rebarId; }
        public ElementId RebarId { get; }
        public static RebarReinforcementData Create(ElementId rebarId, int end) => new RebarReinforcementData(rebarId);
    }

    public class RebarCoupler : Element
    {
        public static RebarCoupler Create(Document doc, ElementId typeId, RebarReinforcementData pFirstData, RebarReinforcementData pSecondData, ref RebarCouplerError error)
        {
            if (!(doc.GetElement(typeId) is FamilySymbol symbol) || !(doc.GetElement(pFirstData.RebarId) is Rebar) || !(doc.GetElement(pSecondData.RebarId) is Rebar))
            {
                error = RebarCouplerError.InvalidCouplerType;
                return null;
            }
            error = RebarCouplerError.ValidationSuccessfuly;
            var coupler = new RebarCoupler { TypeId = typeId, Category = symbol.Category };
            return doc.AddElement(coupler);
        }
    }
}
