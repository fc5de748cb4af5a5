/*
 * Extension contract that builds drawing primitives from a dictionary of named parameters.
 */
using System.Collections.Generic;

namespace ProdLib_Common
{
    public interface IDrawingExtension
    {
        List<DrawingPrimitiveBase> GetDrawingItems(Dictionary<string, object> parameters);
    }
}
