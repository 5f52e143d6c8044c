/*
 * Keeps an urban model in step with user edits in a Rhino document. Add, delete and replace events
 * are only queued as object ids; on Rhino's idle callback the queue is drained into one batch,
 * deletes first and then replacements, and each affected element is found through the
 * id-to-element lookup and passed to a handler for its type. Handlers build a pipeline of a gather
 * step, edit steps, metrics and output, and run it through RunPipeline, which holds the event lock
 * so the pipeline's own document writes are not queued again, then rebuilds the lookup. Rejected
 * transit, parcel boundary and parcel edits instead put the stored geometry back. Subscribers get
 * SelectionChanged on selection events and ModelChanged at most once per batch.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Extensions;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.RhinoInterface.Logging;
using PELSATIX.Urban.RhinoInterface.Pipeline;
using PELSATIX.Urban.RhinoInterface.Pipeline.Outputters;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using Microsoft.Extensions.Logging;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Transit = PELSATIX.Urban.Core.Models.UrbanElements.Transit;
using Zone = PELSATIX.Urban.Core.Models.UrbanElements.Zone;

namespace PELSATIX.Urban.RhinoInterface.EventHandler
{
    /// <summary>
    /// Monitors Rhino document events and integrates edits into the UrbanModel.
    /// Case: User deletes a [transit centerline] → Also delete that [transit] platform and all the [stops] that were on that platform.
    /// Case: User updates a [transit centerline] → Update that [transit] platform and re-build the [stops] on that platform.
    /// Case: User deletes a [building envelope] → Also delete that [building] and all its [floor plates].
    /// Case: User updates a [building envelope] → Update that [building] and all its [floor plates].
    /// Case: User updates a [floor plate] z height → Also update that [floor plate] z height.
    /// Case: User deletes a [zone boundary] → Also delete ALL [elements in that zone] as they cannot exist without a zone boundary.
    /// Case: User updates a [zone boundary] → Also update the outline of [elements in that zone].
    /// Case: User deletes a [parcel boundary] → Also delete any [elements in that parcel] as they cannot exist without a parcel.
    /// Case: User updates a [parcel boundary] → Also update the outline of [elements in that parcel].
    /// </summary>
    public class RhinoUrbanEventHandler : IDisposable
    {
        #region private fields

        /// <summary>
        /// Document whose objects the handlers look up by id, which every pipeline reads and
        /// writes, and whose views are redrawn after each non-empty batch.
        /// </summary>
        private readonly RhinoDoc _doc;
        /// <summary>
        /// Buffers object ids from document events until the next idle callback, where Drain hands
        /// them over as one batch.
        /// </summary>
        private readonly EventQueue _queue = new();
        /// <summary>
        /// While true, the add, delete and replace handlers drop events and idle processing is
        /// skipped; it is set while a document opens and around every pipeline run or geometry
        /// restore, so the handler's own writes are not fed back into the queue.
        /// </summary>
        private bool _eventLock;
        /// <summary>
        /// Set once by Dispose; it makes Dispose run only once and stops idle processing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Accumulates across all pipeline runs of one batch, so ModelChanged fires once per batch
        /// rather than once per handler.
        /// </summary>
        private bool _modelStateChanged;

        #endregion

        #region constructor

        /// <summary>
        /// Initializes the event handler and subscribes to Rhino document events.
        /// </summary>

        public RhinoUrbanEventHandler(RhinoDoc doc)
        {
            // Null is rejected here, so every later use of _doc can assume a document.
            _doc = doc ?? throw new ArgumentNullException(nameof(doc));

            // RhinoDoc events are static, so these subscriptions keep this instance reachable
            // until Dispose removes them.
            RhinoDoc.AddRhinoObject += OnAddRhinoObject;
            RhinoDoc.DeleteRhinoObject += OnDeleteRhinoObject;
            RhinoDoc.ReplaceRhinoObject += OnReplaceRhinoObject;
            RhinoDoc.SelectObjects += OnSelectionChanged;
            RhinoDoc.DeselectObjects += OnSelectionChanged;
            RhinoDoc.DeselectAllObjects += OnDeselectAllObjects;
            RhinoDoc.BeginOpenDocument += OnBeginOpenDocument;
            RhinoDoc.EndOpenDocument += OnEndOpenDocument;
            // Queued edits are applied on idle, outside the document event callbacks.
            RhinoApp.Idle += OnIdle;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Event lock to support disabling event during document operations (when a document is opening).
        /// If true, events are ignored; if false, events are processed.
        /// </summary>
        public bool EventLock { get => _eventLock; set => _eventLock = value; }

        /// <summary>Gets the Rhino object ID → urban element lookup used by commands and editors.</summary>
        public Dictionary<Guid, IUrbanElement> ObjectIdToElement { get; } = [];

        /// <summary>Rebuilds <see cref="ObjectIdToElement"/> from the current <see cref="UrbanModel"/>.</summary>
        public void RebuildLookup()
        {
            // Clearing first drops entries for geometry that no longer exists; each element is
            // keyed by its Id, and a later element with the same Id overwrites the earlier entry.
            ObjectIdToElement.Clear();
            foreach (IUrbanElement element in UrbanModel.Instance.GetUrbanElements())
                ObjectIdToElement[element.Id] = element;
        }

        #endregion

        #region public events

        /// <summary>
        /// Raised on every select, deselect and deselect-all event, even while the event lock is
        /// held, since those handlers do not check it.
        /// </summary>
        public event System.EventHandler? SelectionChanged;
        /// <summary>
        /// Occurs after an idle batch processed urban edits.
        /// </summary>
        public event System.EventHandler? ModelChanged;

        #endregion

        #region event handler: document event subscribers

        private void OnAddRhinoObject(object? sender, RhinoObjectEventArgs e)
        {
            // Events raised while locked, such as objects written by a running pipeline or by a
            // document being opened, are dropped rather than queued.
            if (_eventLock || e?.TheObject is null)
                return;
            _queue.EnqueueAdd(e.ObjectId);
        }

        private void OnDeleteRhinoObject(object? sender, RhinoObjectEventArgs e)
        {
            if (_eventLock || e?.TheObject is null)
                return;
            // Only the id is kept; the element lookup is consulted at idle time, when the object
            // may already be gone from the document.
            _queue.EnqueueDelete(e.ObjectId);
        }

        private void OnReplaceRhinoObject(object? sender, RhinoReplaceObjectEventArgs e)
        {
            if (_eventLock || e?.NewRhinoObject is null)
                return;
            // Both ids are kept: processing finds the element by the old id and reads the edited
            // geometry through the new one.
            _queue.EnqueueReplace(e.OldRhinoObject.Id, e.NewRhinoObject.Id);
        }

        private void OnSelectionChanged(object? sender, RhinoObjectSelectionEventArgs e)
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnDeselectAllObjects(object? sender, RhinoDeselectAllObjectsEventArgs e)
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Objects created while a file is being read are thus not queued as user edits.
        /// </summary>
        private void OnBeginOpenDocument(object? sender, EventArgs e) => _eventLock = true;

        private void OnEndOpenDocument(object? sender, EventArgs e) => _eventLock = false;

        #region idle processing

        private void OnIdle(object? sender, EventArgs e)
        {
            // Skipping while locked leaves the queued ids in place for a later idle callback.
            if (_eventLock || _disposed)
                return;

            ProcessQueue();
        }

        /// <summary>
        /// Processes all queued events in a batch.
        /// </summary>
        private void ProcessQueue()
        {
            EventQueueBatch batch = _queue.Drain();

            if (batch.IsEmpty)
                return;

            // Reset per batch; RunPipeline ORs each pipeline's result into it.
            _modelStateChanged = false;

            // event deletes
            foreach (Guid id in batch.Deletes)
            {
                // Ids of objects that are not tracked elements, such as plain user geometry, are
                // ignored.
                if (!ObjectIdToElement.TryGetValue(id, out IUrbanElement? element))
                    continue;

                // Removed before the switch, so the id leaves the lookup even for types with no
                // delete case here, such as parcels or floor plates; handlers that run a pipeline
                // rebuild the whole lookup afterwards.
                ObjectIdToElement.Remove(id);

                switch (element)
                {
                    case Transit transit:
                        HandleTransitDelete(transit);
                        break;
                    case Building building:
                        HandleBuildingDelete(building);
                        break;
                    case Zone zone:
                        HandleZoneDelete(zone);
                        break;
                    case ParcelBoundary boundary:
                        HandleParcelBoundaryDelete(boundary);
                        break;
                }
            }

            // event replacements
            foreach ((Guid oldObjectId, Guid newObjectId) in batch.Replacements)
            {
                // An empty new id falls back to the old one, so the handler then looks up the old
                // object in the document.
                Guid rhinoObjectId = newObjectId == Guid.Empty ? oldObjectId : newObjectId;
                // The element is found by the old id because the lookup still holds the ids from
                // before the edit.
                if (!ObjectIdToElement.TryGetValue(oldObjectId, out IUrbanElement? element) || element is null)
                    continue;

                // All of the element's geometry ids are dropped, not only the edited one; a
                // handler that returns before running a pipeline leaves them out until the next
                // lookup rebuild.
                foreach (Guid oldId in element.GetGeometryIds())
                    ObjectIdToElement.Remove(oldId);

                switch (element)
                {
                    case Transit transit:
                        HandleTransitReplace(transit, rhinoObjectId);
                        break;
                    case Parcel parcel:
                        HandleParcelReplace(parcel, rhinoObjectId);
                        break;
                    case Zone zone:
                        HandleZoneReplace(zone, rhinoObjectId);
                        break;
                    case Building building:
                        HandleBuildingReplace(building, rhinoObjectId);
                        break;
                    case FloorPlate floorPlate:
                        HandleFloorPlateReplace(floorPlate, rhinoObjectId);
                        break;
                    case ParcelBoundary boundary:
                        HandleParcelBoundaryReplace(boundary, rhinoObjectId);
                        break;
                }
            }

            // Redraw happens for every non-empty batch, whether or not any handler changed the
            // model.
            _doc.Views.Redraw();

            // Example: a batch deleting a building and replacing a zone runs two pipelines; if
            // only the zone pipeline reports changed elements, the flag is still true and
            // ModelChanged fires once.
            if (_modelStateChanged)
            {
                _modelStateChanged = false;
                ModelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary> Handles transit deletion by removing the transit element and its associated stops. </summary>
        private void HandleTransitDelete(Transit transit)
        {
            // Deletion handlers share one shape: a gather step fed with the element's geometry
            // ids, type-specific deletion steps, metrics recalculation and full model output.
            var geometryIds = transit.GetGeometryIds().ToList();
            // The logger factory lives only for this call; the using declaration disposes it after
            // the pipeline has run.
            using var pipelineLoggerFactory = new LoggerFactory().AddRhinoLog();
            var pipeline = new RhinoUrbanModelPipeline(_doc, UrbanModel.Instance, pipelineLoggerFactory)
                .WithDataGatherStep(new TransitDeletionGatherStep(geometryIds))
                .WithTransitDeletionSteps()
                .WithMetricsCalculation()
                .WithFullModelOutput();
            RunPipeline(pipeline);
        }

        /// <summary>
        /// Rejects curves that cannot be normalized or that self-intersect, restoring the stored
        /// centerline; otherwise runs the update pipeline with the normalized curve.
        /// </summary>
        internal void HandleTransitReplace(Transit transit, Guid newCenterlineId)
        {
            RhinoObject? obj = _doc.Objects.FindId(newCenterlineId);
            if (obj?.Geometry is not Curve newCurve) return;
            // The first geometry id is taken as the centerline id; an element with no geometry ids
            // yields Guid.Empty and nothing is done.
            Guid centerlineId = transit.GetGeometryIds().FirstOrDefault();
            if (centerlineId == Guid.Empty) return;
            using var pipelineLoggerFactory = new LoggerFactory().AddRhinoLog();
            if (!newCurve.TryNormalizeTransitCenterline(out Curve flattenedCenterline))
            {
                // The bounding box is used only for the warning text, which reports the curve's Z
                // range.
                BoundingBox bbox = newCurve.GetBoundingBox(true);
                pipelineLoggerFactory.CreateLogger<RhinoUrbanEventHandler>().LogWarning(
                    "Rejected replacement for transit centerline {CenterlineId}: Rhino object {ObjectId} has Z range [{MinZ}, {MaxZ}], outside tolerance {Tolerance}",
                    centerlineId,
                    newCenterlineId,
                    bbox.Min.Z,
                    bbox.Max.Z,
                    1e-05);
                // Restore runs in place of the update, passing both the stored centerline id and
                // the rejected object's id to the restore gather step.
                RestoreTransit(centerlineId, newCenterlineId, pipelineLoggerFactory);
                return;
            }
            // Self-intersection is checked on the normalized curve rather than on the edited one.
            if (flattenedCenterline.IsSelfIntersecting(1e-05))
            {
                pipelineLoggerFactory.CreateLogger<RhinoUrbanEventHandler>().LogWarning(
                    "Rejected replacement for transit centerline {CenterlineId}: Rhino object {ObjectId} self-intersects within tolerance {Tolerance}",
                    centerlineId,
                    newCenterlineId,
                    1e-05);
                RestoreTransit(centerlineId, newCenterlineId, pipelineLoggerFactory);
                return;
            }

            var pipeline = new RhinoUrbanModelPipeline(_doc, UrbanModel.Instance, pipelineLoggerFactory)
                .WithDataGatherStep(new TransitUpdateGatherStep(centerlineId, newCenterlineId, flattenedCenterline))
                .WithTransitUpdateSteps()
                .WithMetricsCalculation()
                .WithFullModelOutput();
            RunPipeline(pipeline);
        }

        /// <summary>
        /// Unlike the other pipelines it has no metrics step or full model output; only the transit
        /// outputter writes back to the document.
        /// </summary>
        private void RestoreTransit(Guid oldCenterlineId, Guid rejectedRhinoObjectId, ILoggerFactory loggerFactory)
        {
            var pipeline = new RhinoUrbanModelPipeline(_doc, UrbanModel.Instance, loggerFactory)
                .WithDataGatherStep(new TransitRestoreGatherStep(oldCenterlineId, rejectedRhinoObjectId))
                .WithTransitRestoreSteps()
                .WithRhinoOutputter(new TransitOutputter(loggerFactory));
            RunPipeline(pipeline);
        }

        #endregion

        #region handle for building changes

        private void HandleBuildingDelete(Building building)
        {
            List<Guid> geometryIds = building.GetGeometryIds();
            using var pipelineLoggerFactory = new LoggerFactory().AddRhinoLog();
            var pipeline = new RhinoUrbanModelPipeline(_doc, UrbanModel.Instance, pipelineLoggerFactory)
                .WithDataGatherStep(new BuildingDeletionGatherStep(geometryIds))
                .WithBuildingDeletionSteps()
                .WithMetricsCalculation()
                .WithFullModelOutput();
            RunPipeline(pipeline);
        }

        private void HandleBuildingReplace(Building building, Guid newEnvelopeId)
        {
            RhinoObject? obj = _doc.Objects.FindId(newEnvelopeId);
            if (obj?.Geometry is not Brep newEnvelopeBrep) return;
            // Floor plate uses are listed bottom to top so the update step receives them in level
            // order; for example, plates at Z 6, 0 and 3 give the uses of the plates at 0, 3 and 6
            // in that order.
            List<Use> uses = building.FloorPlates.OrderBy(p => p.Z()).Select(p => p.Use).ToList();
            using var pipelineLoggerFactory = new LoggerFactory().AddRhinoLog();
            var pipeline = new RhinoUrbanModelPipeline(_doc, UrbanModel.Instance, pipelineLoggerFactory)
                .WithDataGatherStep(new BuildingUpdateGatherStep(building.Envelope.Id, newEnvelopeId, newEnvelopeBrep, building.TypicalFloorHeight, uses))
                .WithBuildingUpdateSteps()
                .WithMetricsCalculation()
                .WithFullModelOutput();
            RunPipeline(pipeline);
        }

        private void HandleFloorPlateReplace(FloorPlate floorPlate, Guid newCurveId)
        {
            RhinoObject? obj = _doc.Objects.FindId(newCurveId);
            if (obj?.Geometry is not Curve newCurve) return;

            // Only the curve's start point sets the new height; nothing else about the edited
            // curve is passed on.
            double newZ = newCurve.PointAtStart.Z;
            using var pipelineLoggerFactory = new LoggerFactory().AddRhinoLog();
            var pipeline = new RhinoUrbanModelPipeline(_doc, UrbanModel.Instance, pipelineLoggerFactory)
                .WithDataGatherStep(new FloorPlateReplaceGatherStep(floorPlate, newCurveId, newZ))
                .WithFloorPlateReplaceSteps()
                .WithMetricsCalculation()
                .WithFullModelOutput();
            RunPipeline(pipeline);
        }

        #endregion

        #region handle for zone changes

        private void HandleZoneDelete(Zone zone)
        {
            List<Guid> geometryIds = zone.GetGeometryIds();
            using var pipelineLoggerFactory = new LoggerFactory().AddRhinoLog();
            var pipeline = new RhinoUrbanModelPipeline(_doc, UrbanModel.Instance, pipelineLoggerFactory)
                .WithDataGatherStep(new ZoneDeletionGatherStep(geometryIds))
                .WithZoneDeletionSteps()
                .WithMetricsCalculation()
                .WithFullModelOutput();
            RunPipeline(pipeline);
        }

        internal void HandleParcelBoundaryDelete(ParcelBoundary boundary)
        {
            using var loggerFactory = new LoggerFactory().AddRhinoLog();
            // The boundary's own Id is the only geometry id given to the deletion gather step.
            var pipeline = new RhinoUrbanModelPipeline(_doc, UrbanModel.Instance, loggerFactory)
                .WithDataGatherStep(new ParcelBoundaryDeletionGatherStep([boundary.Id]))
                .WithParcelBoundaryDeletionSteps()
                .WithMetricsCalculation()
                .WithFullModelOutput();

            RunPipeline(pipeline);
        }

        internal void HandleParcelBoundaryReplace(ParcelBoundary boundary, Guid newBoundaryId)
        {
            if (_doc.Objects.FindId(newBoundaryId)?.Geometry is not Curve newBoundary)
                return;

            // A boundary that cannot be normalized is reverted without a pipeline run: the edited
            // object is deleted and the stored boundary is drawn again, and ModelChanged is not
            // affected.
            if (!newBoundary.TryNormalizeParcelBoundary(out Curve flattenedBoundary))
            {
                // The lock keeps this delete and the re-output from being queued as new edits.
                _eventLock = true;
                try
                {
                    _doc.Objects.Delete(newBoundaryId, true);
                    new ParcelBoundaryOutputter().Run(UrbanModel.Instance, _doc, [boundary]);
                    // Needed because this path bypasses RunPipeline, which would otherwise rebuild
                    // the lookup.
                    RebuildLookup();
                }
                finally
                {
                    _eventLock = false;
                }
                return;
            }

            using var loggerFactory = new LoggerFactory().AddRhinoLog();
            var pipeline = new RhinoUrbanModelPipeline(_doc, UrbanModel.Instance, loggerFactory)
                .WithDataGatherStep(new ParcelBoundaryUpdateGatherStep(boundary.Id, newBoundaryId, flattenedBoundary))
                .WithParcelBoundaryUpdateSteps()
                .WithMetricsCalculation()
                .WithFullModelOutput();

            RunPipeline(pipeline);
        }

        private void HandleZoneReplace(Zone zone, Guid newBoundaryId)
        {
            RhinoObject? obj = _doc.Objects.Find(newBoundaryId);
            if (obj?.Geometry is not Curve newBoundary) return;
            // As with transits, the zone's first geometry id is taken as its boundary, and an
            // element without one is skipped.
            Guid boundaryId = zone.GetGeometryIds().FirstOrDefault();
            if (boundaryId == Guid.Empty) return;
            using var pipelineLoggerFactory = new LoggerFactory().AddRhinoLog();
            var pipeline = new RhinoUrbanModelPipeline(_doc, UrbanModel.Instance, pipelineLoggerFactory)
                .WithDataGatherStep(new ZoneUpdateGatherStep(boundaryId, newBoundary))
                .WithZoneUpdateSteps()
                .WithMetricsCalculation()
                .WithFullModelOutput();
            RunPipeline(pipeline);
        }

        /// <summary>
        /// Parcel edits are always reverted: the stored parcel is output again, the edited object
        /// deleted and the outline id put back into the lookup that the replace loop cleared.
        /// </summary>
        private void HandleParcelReplace(Parcel parcel, Guid newId)
        {
            try
            {
                _eventLock = true;
                new ParcelOutputter().Run(UrbanModel.Instance, _doc, [parcel]);
                _doc.Objects.Delete(newId, true);
                // Only the outline id is re-added; other geometry ids removed before this call
                // return at the next RebuildLookup.
                ObjectIdToElement[parcel.Outline.Id] = parcel;
            }
            finally
            {
                _eventLock = false;
            }
        }

        #endregion

        /// <summary>
        /// Every handler pipeline goes through here, so the lock covers the pipeline's document
        /// writes and the lookup matches the model afterwards.
        /// </summary>
        private void RunPipeline(RhinoUrbanModelPipeline pipeline)
        {
            _eventLock = true;
            try
            {
                int changedElementCount = pipeline.Run();
                // OR keeps an earlier true from the same batch when a later pipeline changes
                // nothing.
                _modelStateChanged |= changedElementCount > 0;
                // Rebuilt inside the lock after every run, even when no element changed.
                RebuildLookup();
            }
            finally { _eventLock = false; }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Repeat calls return here, so unsubscribing and clearing happen once.
            if (_disposed) return;
            _disposed = true;

            // Removing the static subscriptions releases the reference Rhino held to this instance
            // and stops all further event handling.
            RhinoDoc.AddRhinoObject -= OnAddRhinoObject;
            RhinoDoc.DeleteRhinoObject -= OnDeleteRhinoObject;
            RhinoDoc.ReplaceRhinoObject -= OnReplaceRhinoObject;
            RhinoDoc.SelectObjects -= OnSelectionChanged;
            RhinoDoc.DeselectObjects -= OnSelectionChanged;
            RhinoDoc.DeselectAllObjects -= OnDeselectAllObjects;
            RhinoDoc.BeginOpenDocument -= OnBeginOpenDocument;
            RhinoDoc.EndOpenDocument -= OnEndOpenDocument;
            RhinoApp.Idle -= OnIdle;

            // Clearing the lookup and queue leaves nothing for a late caller or callback;
            // _disposed also makes OnIdle return early.
            ObjectIdToElement.Clear();
            _queue.Clear();
            // Setting the events to null detaches all external subscribers.
            SelectionChanged = null;
            ModelChanged = null;
        }

        #endregion
    }
}
