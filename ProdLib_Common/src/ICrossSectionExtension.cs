/*
 * Extension contract that builds a list of Shape2D items from a dictionary of named parameters.
 */
using System.Collections.Generic;

namespace ProdLib_Common
{
    public interface ICrossSectionExtension
    {
        List<Shape2D> GetCrossSectionShapes(Dictionary<string, object> parameters);
    }
}
