/*
 * Collects gather steps, model steps, Rhino outputters and post-actions, and Run executes them in
 * that order against one Rhino document and one UrbanModel. Gather steps turn the document into
 * edit data. Model steps apply that data and report the geometry ids they added and deleted.
 * Outputters then redraw the affected elements in the document. An optional event handler is
 * locked for the whole run, and afterwards its lookup is rebuilt and it is unlocked, even when the
 * run fails.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;


using Rhino.DocObjects;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.ModelActions;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.RhinoInterface.Extensions;
using PELSATIX.Urban.RhinoInterface.Pipeline.EditData;
using PELSATIX.Urban.RhinoInterface.Pipeline.Outputters;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using PELSATIX.Urban.RhinoInterface.EventHandler;
using PELSATIX.Urban.RhinoInterface.Utils;

namespace PELSATIX.Urban.RhinoInterface;

public class RhinoUrbanModelPipeline
{
    private Rhino.RhinoDoc _rhinoDoc;
    private UrbanModel _urbanModel;
    private readonly ILogger _logger;

    private readonly List<IRhinoDataGatherStep> _dataGatherSteps;
    private readonly List<IUrbanModelStep> _steps;
    private readonly List<Action<UrbanModel>> _postActions;
    private readonly List<IUrbanModelRhinoOutputter> _outputters;
    private RhinoUrbanEventHandler? _eventHandler = null;
    
    internal UrbanModel UrbanModel => _urbanModel;
    /// <summary>
    /// Never null: steps built from this property get a null factory when none was supplied.
    /// </summary>
    public ILoggerFactory LoggerFactory => _loggerFactory ?? NullLoggerFactory.Instance;
    
    private ILoggerFactory? _loggerFactory;

    public RhinoUrbanModelPipeline(Rhino.RhinoDoc _rhinoDoc, UrbanModel _urbanModel, ILoggerFactory? _loggerFactory = null)
    {
        this._rhinoDoc = _rhinoDoc;
        this._urbanModel = _urbanModel;
        this._loggerFactory = _loggerFactory;
        _logger = (_loggerFactory ?? NullLoggerFactory.Instance)
            .CreateLogger<RhinoUrbanModelPipeline>();
        _dataGatherSteps = new List<IRhinoDataGatherStep>();
        _steps = new List<IUrbanModelStep>();
        _postActions = new List<Action<UrbanModel>>();
        _outputters = new List<IUrbanModelRhinoOutputter>();
    }

    public RhinoUrbanModelPipeline WithEventHandler(RhinoUrbanEventHandler eventHandler)
    {
        _eventHandler = eventHandler;
        return this;
    }

    public RhinoUrbanModelPipeline WithDataGatherStep(IRhinoDataGatherStep step)
    {
        _dataGatherSteps.Add(step);
        return this;
    }

    public RhinoUrbanModelPipeline WithUrbanElementStep(IUrbanModelStep step)
    {
        _steps.Add(step);
        return this;
    }
    /// <summary>
    /// Adds six outputters, and AddRhinoObjects runs them in this order over one element list.
    /// Calling this twice adds all six again.
    /// </summary>
    public RhinoUrbanModelPipeline WithFullModelOutput()
    {
        _outputters.Add(new TransitOutputter(null));

        _outputters.Add(new BuildingOutputter());

        _outputters.Add(new ParcelOutputter());

        _outputters.Add(new ParcelBoundaryOutputter(null));

        _outputters.Add(new ZoneOutputter(null));
        
        _outputters.Add(new TransitSurfaceOutputter(null));

        return this;
    }

    public RhinoUrbanModelPipeline WithRhinoOutputter<T>() where T : IUrbanModelRhinoOutputter, new()
    {
        _outputters.Add(new T());
        return this;
    }

    public RhinoUrbanModelPipeline WithRhinoOutputter(IUrbanModelRhinoOutputter outputter)
    {
        _outputters.Add(outputter);
        return this;
    }

    public RhinoUrbanModelPipeline WithUrbanModelPostAction(Action<UrbanModel> action)
    {
        _postActions.Add(action);
        return this;
    }

    /// <summary>
    /// Returns the count of distinct added ids plus distinct deleted ids, and an id in both lists
    /// counts twice. Example: steps add {a,b} and {b} and delete {c}, and gathering yields
    /// deletions {c,d} with d preserved; that gives added {a,b}, deleted {c} and a result of 3.
    /// </summary>
    public int Run()
    {
        // Turn off events 
        if (_eventHandler != null)
        {
            _eventHandler.EventLock = true;
        }

        List<Guid> deletedIds = new();
        List<Guid> addedIds = new();

        _logger.LogInformation("Pipeline started ({StepCount} steps)", _steps.Count);

        try
        {
            List<IModelEditData> allGatheredEdits = new();
            foreach (var gatherStep in this._dataGatherSteps)
            {
                // If a gather step throws, all model steps, output and post-actions are skipped.
                // The outer catch logs the error and Run returns 0.
                allGatheredEdits.AddRange(gatherStep.Run(this._rhinoDoc));
            }

            // Preservation only filters the deletions that gathering produced; ids that steps
            // report as deleted are kept.
            var preservedRhinoObjectIds = allGatheredEdits
                .OfType<RhinoObjectPreservationData>()
                .Select(x => x.Id)
                .ToHashSet();

            foreach (var step in _steps)
            {
                // A failing step is logged and skipped, and later steps still run on whatever the
                // model holds.
                try
                {
                    var result = step.Run(_urbanModel, allGatheredEdits);
                    addedIds.AddRange(result.AddedIds);
                    deletedIds.AddRange(result.DeletedIds);
                    _logger.LogInformation("{StepType}: +{Added} -{Deleted}",
                        step.GetType().Name, result.AddedIds.Count, result.DeletedIds.Count);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "{StepType} failed", step.GetType().Name);
                }
            }

            var additionalDeletedIds = allGatheredEdits
                .OfType<RhinoObjectDeletionData>()
                .Select(x => x.Id)
                .Where(x => !preservedRhinoObjectIds.Contains(x));

            deletedIds.AddRange(additionalDeletedIds);
            // Removes duplicates that come from several steps or from gather data before output
            // and counting.
            deletedIds = deletedIds.Distinct().ToList();
            addedIds = addedIds.Distinct().ToList();

            // With no outputters the document is left untouched, though the returned count still
            // reports the model's changes.
            if (_outputters.Count > 0)
            {
                // Deletion runs before addition; AddRhinoObjects also removes the existing objects
                // of every element it redraws.
                DeleteRhinoObjects(deletedIds);
                AddRhinoObjects(addedIds);
                _rhinoDoc.Layers.PurgeEmpty(_rhinoDoc, LayerConstants.Root);
            }

            foreach (var postAction in _postActions)
            {
                try { postAction(_urbanModel); }
                catch (Exception ex) { _logger.LogError(ex, "Post-action failed"); }
            }
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Pipeline failed during data gather");
        }
        finally
        {
            if (_eventHandler != null)
            {
                _eventHandler.RebuildLookup();
                _eventHandler.EventLock = false;
            }
        }

        _logger.LogInformation("Pipeline completed — {Added} added, {Deleted} deleted",
            addedIds.Count, deletedIds.Count);
        return addedIds.Count + deletedIds.Count;
    }

    private void AddRhinoObjects(List<Guid> addedIds)
    {
        var elementsToOutput = FilterElementsToAdd(addedIds);
        // Elements are output whole, so whatever of them is still in the document goes first.
        DeleteRhinoObjects(elementsToOutput.SelectMany(e => e.GetGeometryIds()).ToList());

        foreach (var outputter in this._outputters) 
        {
            // A failing outputter is logged and the remaining outputters still run.
            try { outputter.Run(this._urbanModel, this._rhinoDoc, elementsToOutput); }
            catch (Exception ex) { _logger.LogError(ex, "{OutputterType} failed", outputter.GetType().Name); }
        }
    }

    private List<PELSATIX.Urban.Core.Models.UrbanElements.IUrbanElement> FilterElementsToAdd(List<Guid> addedIds)
    {
        // An element is output whole when any one of its geometry ids was added. For example, a
        // building with ids {x,y} and added ids {y} is redrawn with both x and y.
        return _urbanModel
            .GetUrbanElements()
            .Where(elem => elem.GetGeometryIds().Any(geometryId => addedIds.Contains(geometryId)))
            .ToList();
    }

    private void DeleteRhinoObjects(List<Guid> idsToDelete)
    {
        // Only ids that match an object currently in the document are deleted; other ids are
        // ignored.
        var rhinoObjectsToDelete = _rhinoDoc.Objects
            .Where(o => idsToDelete.Contains(o.Id))
            .ToList();

        // Deletion is quiet and ignores deletion locks, so locked objects are removed as well.
        rhinoObjectsToDelete.ForEach(obj => _rhinoDoc.Objects.Delete(obj, quiet: true, ignoreDeletionLocks: true));
    }
}
