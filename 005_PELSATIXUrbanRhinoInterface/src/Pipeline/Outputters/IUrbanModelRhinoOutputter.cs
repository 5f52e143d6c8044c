using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models.UrbanElements;
using Rhino;
using System.Collections.Generic;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.Outputters
{
    /// <summary>
    /// Represents a pipeline step that outputs urban model elements to a Rhino document.
    /// </summary>
    public interface IUrbanModelRhinoOutputter
    {
        /// <summary>Runs the implementation.</summary>
        public void Run(UrbanModel model, RhinoDoc doc, List<IUrbanElement> elements);
    }
}
