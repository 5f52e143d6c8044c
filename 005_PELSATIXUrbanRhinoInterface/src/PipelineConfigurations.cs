/*
 * Extension methods that fill a RhinoUrbanModelPipeline with preset step sequences for each kind
 * of edit. Each returns the same pipeline so calls chain. Steps are appended in the order written
 * here, and Run executes them in that order on one shared UrbanModel with the same gathered edits,
 * so later steps see the model as earlier ones left it. Nothing removes duplicates, so combining
 * presets can queue a step such as RecalculateParcelsStep twice. WithDocModelLoad builds a full
 * reload from gather steps, a reset, the add steps, recalculation, all outputters and metrics.
 */
using PELSATIX.Urban.Core.ModelActions;
using PELSATIX.Urban.Core.Models.Metrics;
using PELSATIX.Urban.RhinoInterface.Pipeline.Outputters;

namespace PELSATIX.Urban.RhinoInterface;

public static class PipelineConfigurations
{
    public static RhinoUrbanModelPipeline WithParcelBoundaryAdditionSteps(this RhinoUrbanModelPipeline pipeline)
    {
        // Parcel recalculation is queued after the boundary step, so it runs on the model as that
        // step left it. The update and deletion presets below follow the same two-step pattern.
        pipeline
            .WithUrbanElementStep(new AddParcelBoundaryStep(pipeline.LoggerFactory))
            .WithUrbanElementStep(new RecalculateParcelsStep(pipeline.LoggerFactory));
        return pipeline;
    }
    
    public static RhinoUrbanModelPipeline WithParcelBoundaryUpdateSteps(this RhinoUrbanModelPipeline pipeline)
    {
        pipeline
            .WithUrbanElementStep(new UpdateParcelBoundaryStep(pipeline.LoggerFactory))
            .WithUrbanElementStep(new RecalculateParcelsStep(pipeline.LoggerFactory));
        return pipeline;
    }
    
    public static RhinoUrbanModelPipeline WithParcelBoundaryDeletionSteps(this RhinoUrbanModelPipeline pipeline)
    {
        pipeline
            .WithUrbanElementStep(new RemoveParcelBoundaryStep(pipeline.LoggerFactory))
            .WithUrbanElementStep(new RecalculateParcelsStep(pipeline.LoggerFactory));
        return pipeline;
    }
    
    public static RhinoUrbanModelPipeline WithBuildingAddOrUpdateSteps(this RhinoUrbanModelPipeline pipeline)
    {
        // The add step and the update step both receive the same gathered edits. No parcel
        // recalculation follows, unlike the boundary and transit presets.
        pipeline
            .WithUrbanElementStep(new AddBuildingStep(_loggerFactory: pipeline.LoggerFactory))
            .WithUrbanElementStep(new UpdateBuildingStep(pipeline.LoggerFactory));
        return pipeline;
    }
    
    public static RhinoUrbanModelPipeline WithTransitAdditionSteps(this RhinoUrbanModelPipeline pipeline)
    {
        // The remove step is queued before the add step. Union and recalculation then run last, so
        // they see transit after both edits.
        pipeline
            .WithUrbanElementStep(new RemoveTransitStep(pipeline.LoggerFactory))
            .WithUrbanElementStep(new AddTransitStep(pipeline.LoggerFactory))
            .WithUrbanElementStep(new TransitSurfaceUnioner(loggerFactory: pipeline.LoggerFactory))
            .WithUrbanElementStep(new RecalculateParcelsStep(pipeline.LoggerFactory));
        return pipeline;
    }
    
    public static RhinoUrbanModelPipeline WithBuildingUseChangeSteps(this RhinoUrbanModelPipeline pipeline)
    {
        pipeline.WithUrbanElementStep(new ChangeBuildingUseStep(pipeline.LoggerFactory));
        return pipeline;
    }

    public static RhinoUrbanModelPipeline WithZoneAdditionSteps(this RhinoUrbanModelPipeline pipeline)
    {
        pipeline
            .WithUrbanElementStep(new AddZoneStep(pipeline.LoggerFactory));
        return pipeline;
    }

    public static RhinoUrbanModelPipeline WithTransitDeletionSteps(this RhinoUrbanModelPipeline pipeline)
    {
        pipeline
            .WithUrbanElementStep(new RemoveTransitStep(pipeline.LoggerFactory))
            .WithUrbanElementStep(new TransitSurfaceUnioner(loggerFactory: pipeline.LoggerFactory))
            .WithUrbanElementStep(new RecalculateParcelsStep(pipeline.LoggerFactory));
        return pipeline;
    }

    public static RhinoUrbanModelPipeline WithTransitUpdateSteps(this RhinoUrbanModelPipeline pipeline)
    {
        pipeline
            .WithUrbanElementStep(new UpdateTransitStep(pipeline.LoggerFactory))
            .WithUrbanElementStep(new TransitSurfaceUnioner(loggerFactory: pipeline.LoggerFactory))
            .WithUrbanElementStep(new RecalculateParcelsStep(pipeline.LoggerFactory));
        return pipeline;
    }

    public static RhinoUrbanModelPipeline WithTransitRestoreSteps(this RhinoUrbanModelPipeline pipeline)
    {
        pipeline
            .WithUrbanElementStep(new RestoreTransitStep(pipeline.LoggerFactory));
        return pipeline;
    }

    public static RhinoUrbanModelPipeline WithBuildingDeletionSteps(this RhinoUrbanModelPipeline pipeline)
    {
        pipeline
            .WithUrbanElementStep(new RemoveBuildingStep(pipeline.LoggerFactory));
        return pipeline;
    }

    public static RhinoUrbanModelPipeline WithZoneDeletionSteps(this RhinoUrbanModelPipeline pipeline)
    {
        pipeline
            .WithUrbanElementStep(new RemoveZoneStep(pipeline.LoggerFactory));
        return pipeline;
    }

    public static RhinoUrbanModelPipeline WithZoneUpdateSteps(this RhinoUrbanModelPipeline pipeline)
    {
        pipeline
            .WithUrbanElementStep(new UpdateZoneStep(pipeline.LoggerFactory));
        return pipeline;
    }

    public static RhinoUrbanModelPipeline WithBuildingUpdateSteps(this RhinoUrbanModelPipeline pipeline)
    {
        pipeline
            .WithUrbanElementStep(new UpdateBuildingStep(pipeline.LoggerFactory));
        return pipeline;
    }

    public static RhinoUrbanModelPipeline WithFloorPlateReplaceSteps(this RhinoUrbanModelPipeline pipeline)
    {
        pipeline
            .WithUrbanElementStep(new ReplaceFloorPlateStep(pipeline.LoggerFactory));
        return pipeline;
    }

    /// <summary>
    /// Post-actions run in registration order, so calculation always precedes the save. Run catches
    /// each post-action's exception separately, so a failed save is logged without affecting the
    /// other post-actions.
    /// </summary>
    public static RhinoUrbanModelPipeline WithMetricsCalculation(
        this RhinoUrbanModelPipeline pipeline,
        bool saveToFile = false,
        double tolerance = 0.001,
        string? docName = null)
    {
        pipeline.WithUrbanModelPostAction(um =>
        {
            ProjectMetricsCalculator.CalculateAndStore(um, tolerance);
        });

        if (saveToFile)
        {
            // The path is fixed here, when the pipeline is configured, not when Run executes;
            // docName only supplies the file stem.
            var filePath = MakeMetricsFilePath(docName);
            pipeline.WithUrbanModelPostAction(um =>
            {
                // The null-forgiving operator relies on the calculation post-action above having
                // set ProjectMetrics before this one runs.
                ProjectMetricsJsonSerializer.Save(um.ProjectMetrics!, filePath);
            });
        }

        return pipeline;
    }

    public static RhinoUrbanModelPipeline WithLanduseListEditSteps(this RhinoUrbanModelPipeline pipeline)
    {
        pipeline.WithUrbanElementStep(new ModifyModelUsesStep(_loggerFactory: pipeline.LoggerFactory));
        return pipeline;
    }

    public static RhinoUrbanModelPipeline WithDocModelLoad(this RhinoUrbanModelPipeline pipeline, Rhino.RhinoDoc doc)
    {
        var model = pipeline.UrbanModel;

        var rootLayerIndex = doc.Layers.FindByFullPath(Utils.LayerConstants.Root, -1);
        // Without the root layer nothing is registered here, so the pipeline keeps only what was
        // configured before this call.
        if (rootLayerIndex == -1) return pipeline;

        var rootLayer = doc.Layers[rootLayerIndex];
        // Indices of the root layer and all its descendants; objects on these layers are the ones
        // the deletion gather step works on. Rhino gives null for a layer with no children.
        var existingLayerIndices = (rootLayer.GetChildren(true) ?? [])
            .Append(rootLayer)
            .Select(x => x.Index)
            .ToList();

        // Objects that the deletion gather step reports on the managed layers are removed during
        // Run unless a gathered edit marks them preserved. ResetUrbanElementsStep precedes the add
        // steps, and union and recalculation come last. Metrics use the default tolerance of 0.001
        // rather than the document tolerance, and nothing is saved to file.
        pipeline
            .WithDataGatherStep(
                new Pipeline.RhinoDataGatherSteps.DocLoadGatherStep(
                    model,
                    doc.ModelAbsoluteTolerance,
                    _loggerFactory: pipeline.LoggerFactory
                )
            )
            .WithDataGatherStep(
                new Pipeline.RhinoDataGatherSteps.ManagedRhinoObjectsDeletionGatherStep(
                    existingLayerIndices
                )
            )
            .WithUrbanElementStep(new ResetUrbanElementsStep())
            .WithUrbanElementStep(new AddTransitStep(pipeline.LoggerFactory))
            .WithUrbanElementStep(new AddBuildingStep(_loggerFactory: pipeline.LoggerFactory))
            .WithUrbanElementStep(new AddZoneStep(pipeline.LoggerFactory))
            .WithUrbanElementStep(new AddParcelBoundaryStep(pipeline.LoggerFactory))
            .WithUrbanElementStep(new TransitSurfaceUnioner(loggerFactory: pipeline.LoggerFactory))
            .WithUrbanElementStep(new RecalculateParcelsStep(pipeline.LoggerFactory))
            .WithFullModelOutput()
            .WithMetricsCalculation();

        return pipeline;
    }

    /// <summary>
    /// A null or empty name gives "Untitled"; otherwise the directory and extension are stripped,
    /// e.g. "C:\\a\\site.3dm" -&gt; "…\\PELSATIX Urban\\site-project-metrics.json".
    /// </summary>
    private static string MakeMetricsFilePath(string? docName)
    {
        var fileName = string.IsNullOrEmpty(docName)
            ? "Untitled"
            : Path.GetFileNameWithoutExtension(docName);

        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "PELSATIX Urban"
        );
        return Path.Combine(folder, $"{fileName}-project-metrics.json");
    }
}
