/*
 * Converts a number between a chosen display unit and internal units: ToInternalUnits multiplies
 * by a per-unit factor and FromInternalUnits divides by the same one, so the pair inverts each
 * other. Both default to millimetres.
 */
namespace RevitUtils
{
    static public class Units
    {
        /// <summary>
        /// Each factor gives internal units per display unit; 1000 millimetres times this is about
        /// 3.2808.
        /// </summary>
        static private double MM_TO_FEET = 0.0032808398950131233;
        static private double SQ_M_TO_SQ_FEET = 10.763910416709722;
        static private double M_TO_FEET = 3.280839895013123;
        static private double OHM_M_TO_IDK_WHAT = 35.314666721488585;
        public enum UnitType
        {
            UT_METERS = 0,
            UT_MILLIMETERS = 2,
            UT_SQUARE_METERS = 12,
            UT_OHM_METERS = 230,
        }
        static public double ToInternalUnits(double value, UnitType displayUnit = UnitType.UT_MILLIMETERS)
        {
            // Starting at zero means an unlisted unit, such as an integer cast to UnitType,
            // returns 0 rather than the input.
            double result = 0;

            switch (displayUnit)
            {
                case Units.UnitType.UT_MILLIMETERS:
                    result = (value) * MM_TO_FEET;
                    break;
                case Units.UnitType.UT_SQUARE_METERS:
                    result = (value) * SQ_M_TO_SQ_FEET;
                    break;
                case Units.UnitType.UT_METERS:
                    result = (value) * M_TO_FEET;
                    break;
                case Units.UnitType.UT_OHM_METERS:
                    result = (value) * OHM_M_TO_IDK_WHAT;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reverses ToInternalUnits: 3.2808 with millimetres divides to about 1000; unlisted units
        /// likewise give 0.
        /// </summary>
        static public double FromInternalUnits(double value, UnitType displayUnit = UnitType.UT_MILLIMETERS)
        {
            double result = 0;

            switch (displayUnit)
            {
                case Units.UnitType.UT_MILLIMETERS:
                    result = (value) / MM_TO_FEET;
                    break;
                case Units.UnitType.UT_SQUARE_METERS:
                    result = (value) / SQ_M_TO_SQ_FEET;
                    break;
                case Units.UnitType.UT_METERS:
                    result = (value) / M_TO_FEET;
                    break;
                case Units.UnitType.UT_OHM_METERS:
                    result = (value) / OHM_M_TO_IDK_WHAT;
                    break;
                default:
                    break;
            }
            return result;
        }

    }
}
