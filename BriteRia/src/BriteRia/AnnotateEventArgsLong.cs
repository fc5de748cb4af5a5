using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BriteRia
{
    /// <summary>
    /// What a supplier's annotate extension (IAnnotateExtension.Execute) receives: the ids of that
    /// supplier's elements in the view, as long values, and the view.
    /// </summary>
    public class AnnotateEventArgsLong : EventArgs
    {
        public List<long> ElementsIdsLong { get; set; } = new List<long>();

        public View View { get; set; }
    }
}
