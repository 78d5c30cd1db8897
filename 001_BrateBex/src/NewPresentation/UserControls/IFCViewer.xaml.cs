/*
 * WPF user control that shows a 3D model in a HelixToolkit viewport (c3d) and keeps a second
 * viewport (c3dOverlap) on top of it for hover highlights. IFC files are opened through Xbim,
 * their geometry context is created, and SceneBuilder fills an opaque and a transparent container
 * that are then attached to c3d; any other file is read as OBJ and shown as-is. SelectedEntities
 * is the shared selection state: mouse clicks, SelectSimilars and the clear methods change it,
 * then RegenSelection redraws the selection mesh and raises SelectionChanged. Hide and isolate
 * lists are handed to SceneBuilder, so changing them needs a clear followed by a scene rebuild.
 * Exports take the selection mesh out of c3d beforehand and put it back afterwards.
 */
using BrateBex.NewPresentation.Utils;
using CsvHelper;
using HelixToolkit.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Common.Metadata;
using Xbim.Ifc;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc4.ProductExtension;
using Xbim.IO;
using Xbim.ModelGeometry.Scene;
using Xbim.Presentation;

namespace BrateBex.NewPresentation.UserControls
{
    public partial class IFCViewer : UserControl
    {
        /// <summary>
        /// Meaning as applied by _updateSelection: Add appends the entity if absent, Remove drops
        /// it if present, Clear empties the selection, and Toggle replaces the whole selection with
        /// just the given entity.
        /// </summary>
        public enum SelectionMode
        {
            Add,
            Toggle,
            Clear,
            Remove
        }
        
        /// <summary>
        /// Raised by RegenSelection with the SelectedEntities list itself, not a copy, so handlers
        /// see later changes to it.
        /// </summary>
        public event Action<List<IPersistEntity>> SelectionChanged;
        /// <summary>
        /// Receives the IFC store after an IFC load and null after an OBJ load.
        /// </summary>
        public event Action<IModel> ModelLoaded;
        
        public IfcStore ModelIFC { get; private set; }

        private XbimRect3D _viewBounds
        {
            // Before the first _buildScene, _transforms is null and this yields an empty
            // rectangle.
            get => _transforms?.ViewSpaceBounds ?? new XbimRect3D();
        }
        private SceneBuilder _sceneBuilder;
        /// <summary>
        /// Recreated on every _buildScene; the highlight, zoom and selection meshes use it so they
        /// land in the same view space as the scene.
        /// </summary>
        private XbimModelPositioningCollection _transforms;
        
        /// <summary>
        /// Set by the key handlers and read by c3d_MouseDown to choose the selection mode.
        /// </summary>
        private bool _shiftKey = false;
        private bool _ctrlKey = false;

        /// <summary>
        /// Selection mesh, drawn inside c3d; the highlight mesh below lives in c3dOverlap instead.
        /// </summary>
        private MeshVisual3D _blinkSelection = new MeshVisual3D();
        private MeshVisual3D _highlightSelection = new MeshVisual3D();

        private ModelVisual3D _opaqueShapes = new ModelVisual3D();
        private ModelVisual3D _transparentShapes = new ModelVisual3D();
        private ModelVisual3D _hiddenShapes = new ModelVisual3D();

        public List<IPersistEntity> SelectedEntities { get; private set; } = new List<IPersistEntity>();
        /// <summary>
        /// Both lists are passed to SceneBuilder on each rebuild; _onClear empties them according
        /// to its flags.
        /// </summary>
        internal List<IPersistEntity> InternalIsolatedEntities { get; private set; } = new List<IPersistEntity>();
        internal List<IPersistEntity> InternalHiddenEntities { get; private set; } = new List<IPersistEntity>();

        public IFCViewer()
        {
            InitializeComponent();
            // The overlay is a separate viewport, so it needs its own lights for the highlight to
            // be lit.
            c3dOverlap.Children.Add(new DefaultLights());
        }

        public Status SaveBitmap(string fileName)
        {
            int idx = 0;
            // When ErrorMngr.Check reports the validation as failed, that status is returned and
            // nothing is written.
            Status st = Valid.Validate(ref idx, fileName);
            if (ErrorMngr.Check(st, idx, "")) return st;

            try
            {
                c3d.Viewport.SaveBitmap(
                    fileName, 
                    null, 
                    1, 
                    default(BitmapExporter.OutputFormat));
            }
            catch (Exception exc)
            {
                return ErrorMngr.RaiseEx(exc);
            }
            return Status.Success;
        }

        public Status ExportFromIfc(string fileName)
        {
            int idx = 0;
            Status st = Valid.Validate(ref idx, fileName);
            if (ErrorMngr.Check(st, idx, "")) return st;

            try
            {
                // Example: for fileName "out\house.obj" the export goes to
                // "<temp>\house_temp.obj", its material file is taken as "<temp>\house_temp.mtl",
                // and that is copied to "out\house.mtl".
                string tempName = Path.Combine(
                        Path.GetTempPath(),
                        Path.GetFileNameWithoutExtension(fileName));

                tempName = tempName + "_temp.obj";

                string tempNameMtl = Path.ChangeExtension(tempName, ".mtl");
                string targetMtl = Path.ChangeExtension(fileName, ".mtl");

                // The selection mesh is removed first so it is not written into the exported file,
                // and _postExport puts it back afterwards.
                _onExport();
                
                c3d.Export(tempName);

                _postExport();

                // Only with an IFC model loaded does the UV tool write the final file from the
                // temporary OBJ; a non-zero exit code becomes an exception and is reported through
                // RaiseEx.
                if (ModelIFC != null)
                {
                    if (Utils.UVMapperUtils.GenerateUVForObj(tempName, fileName, 40) != 0)
                        throw new Exception(Utils.UVMapperUtils.EXE_MAPPER_CLI + " failed on " + tempName);
                }

                // Overwrites any existing material file next to the target.
                File.Copy(tempNameMtl, targetMtl, overwrite: true);
            }
            catch (Exception exc)
            {
                return ErrorMngr.RaiseEx(exc);
            }
            return Status.Success;
        }

        public Status Export(string fileName)
        {
            int idx = 0;
            Status st = Valid.Validate(ref idx, fileName);
            if (ErrorMngr.Check(st, idx, "")) return st;

            try
            {
                _onExport();
                c3d.Export(fileName);
                _postExport();
            }
            catch (Exception exc)
            {
                return ErrorMngr.RaiseEx(exc);
            }
            return Status.Success;
        }

        /// <summary>
        /// true turns on clipping and the default edge mode; false gives aliased edges without
        /// clipping, which is what canvas3d_Loaded applies at startup.
        /// </summary>
        public void SetHQ(bool val)
        {
            c3d.ClipToBounds = val;
            RenderOptions.SetEdgeMode(c3d, val ? EdgeMode.Unspecified : EdgeMode.Aliased);
            c3dOverlap.ClipToBounds = val;
            RenderOptions.SetEdgeMode(c3dOverlap, val ? EdgeMode.Unspecified : EdgeMode.Aliased);
        }
        
        public void Highlight(IPersistEntity entity)
        {
            // The previous highlight is always removed first, so at most one highlight mesh is
            // ever in the overlay.
            c3dOverlap.Children.Remove(_highlightSelection);
            _highlightSelection.Content = null;
            if (entity != null)
            {
                var sel = new EntitySelection(false);
                sel.Add(entity);
                WpfMaterial highlightMaterial = new WpfMaterial(new Xbim.Ifc.XbimColour(0.4f, 0.05f, 0.025f, 0.66f, 1f, 1f, 0f, 0f, 0f));
                // Geometry is placed with _transforms, so the entity's mesh sits exactly over the
                // same element in c3d.
                _highlightSelection.Content = (GeometryModel3D)WpfMeshGeometry3D.GetGeometry(sel, _transforms, highlightMaterial);
                c3dOverlap.Children.Add(_highlightSelection);
                c3dOverlap.Visibility = Visibility.Visible;
            }
            else
            {
                // Passing null, as RegenSelection does, hides the overlay completely.
                c3dOverlap.Visibility = Visibility.Hidden;
            }
        }
        
        public bool LoadModel(string filename, ReportProgressDelegate reportProgress = null)
        {
            int idx = 0;
            Status stat = Valid.Validate(ref idx, Valid.FILE + filename);
            if (ErrorMngr.Check(stat, idx)) { return false; }
            else
            {
                bool result = false;

                // Only the last three characters are tested, case-insensitively: "model.IFC" takes
                // the IFC path, while names such as "model.ifczip" go to the OBJ reader.
                if (filename.EndsWith("ifc", StringComparison.InvariantCultureIgnoreCase))
                {
                    result = _onLoadIFC(filename, reportProgress);
                    if (result)
                    {
                        ModelLoaded?.Invoke(ModelIFC);
                    }
                }
                else
                {
                    result = _onLoadCommon(filename);
                    if (result)
                    {
                        ModelLoaded?.Invoke(null);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Passed to SceneBuilder for every IFC scene, listing each type in both the IFC2x3 and
        /// IFC4 schema forms.
        /// </summary>
        public static List<Type> IgnoredTypes = new List<Type>() { typeof(Xbim.Ifc2x3.ProductExtension.IfcSpace), typeof(Xbim.Ifc4.ProductExtension.IfcSpace), typeof(Xbim.Ifc2x3.ProductExtension.IfcFeatureElement), typeof(Xbim.Ifc4.ProductExtension.IfcFeatureElement), typeof(Xbim.Ifc2x3.ProductExtension.IfcOpeningElement), typeof(Xbim.Ifc4.ProductExtension.IfcOpeningElement) };
        public static List<string> IgnoredTypesNames = new List<string> { "IfcSpace", "IfcFeatureElement", "IfcOpeningElement", "IfcRoof" };

        public void SelectSimilars()
        {
            if (SelectedEntities.Count == 0)
            {
                return;
            }

            // Needs a loaded IFC model whenever the selection is non-empty.
            var allInstances = ModelIFC.Instances;
            var distinctTypes = SelectedEntities.DistinctBy(entity => entity.ExpressType).ToList();
            // Replaces the list rather than filling it: every instance whose express type name
            // matches a selected type is taken, e.g. selecting one wall and one door selects all
            // walls and all doors in the model.
            SelectedEntities = allInstances.Where(entity => distinctTypes.Find(type => type.ExpressType.ToString() == entity.ExpressType.ToString()) != null).ToList();

            RegenSelection();
        }

        public void HideEntities(List<IPersistEntity> entities)
        {
            if (ModelIFC == null) return;
            // Isolation survives, but the hidden list is emptied, so the new list replaces any
            // earlier hidden set instead of adding to it; null unhides everything.
            _onClear(clearIsolate: false);
            if (entities != null)
            {
                InternalHiddenEntities.AddRange(entities);
            }
            _buildScene();
            RegenSelection();
        }

        public void IsolateSelection()
        {
            if (ModelIFC == null) return;
            // Clears both the isolate and hidden lists, so the new isolation starts from the
            // current selection alone.
            _onClear(true);
            InternalIsolatedEntities.AddRange(SelectedEntities);
            _buildScene();
            RegenSelection();
        }

        public void ClearSelection()
        {
            SelectedEntities.Clear();
            RegenSelection();
        }
        
        public void RegenSelection()
        {
            // Order matters: the hover highlight is dropped, the selection mesh is rebuilt, and
            // listeners are told last, once the visuals match the list.
            Highlight(null);
            _invalidateVisualSelection();
            SelectionChanged?.Invoke(SelectedEntities);
        }

        public void Regen()
        {
            if (ModelIFC == null) return;
            // A full rebuild that also resets isolation and hiding.
            _onClear();
            _buildScene();
            RegenSelection();
        }

        public void ClearAll()
        {
            ClearSelection();
            // Leaves only the lights in c3d; ModelIFC is kept, so Regen can rebuild the scene.
            _onClear();
        }
        
        public void ZoomHome()
        {
            // Resets the camera, then fits the bounds computed by the last _buildScene with no
            // animation.
            c3d.CameraController?.ResetCamera();
            Rect3D r3D = new Rect3D(_viewBounds.X, _viewBounds.Y, _viewBounds.Z, _viewBounds.SizeX, _viewBounds.SizeY, _viewBounds.SizeZ);
            c3d.ZoomExtents(r3D, 0);
        }
        
        public void ZoomExt()
        {
            c3d.ZoomExtents(200);
        }

        public void ZoomTo(IPersistEntity entity)
        {
            if (entity == null) return;

            EntitySelection selection = new EntitySelection(false);
            selection.Add(entity);

            // This mesh is used only for its bounds and never added to a viewport, so its material
            // does not show.
            WpfMaterial m = new WpfMaterial(new Xbim.Ifc.XbimColour(0f, 0f, 1f, 0.5f, 1f, 1f, 1f, 0f, 0f));
            WpfMeshGeometry3D wpfMesh = WpfMeshGeometry3D.GetGeometry(selection, _transforms, m);

            if (wpfMesh != null)
            {
                // Goes through the XbimRect3D overload, which zooms without doubling the box.
                _zoom(wpfMesh.GetBounds());
            }
        }

        private bool _onLoadIFC(string fileName, ReportProgressDelegate reportProgress)
        {
            int idx = 0;
            Status stat = Valid.Validate(ref idx, Valid.FILE + fileName);
            if (ErrorMngr.Check(stat, idx)) { return false; }
            else
            {
                // The previous store reference is dropped and a collection is forced before the
                // next model is opened.
                ModelIFC = null;
                System.GC.Collect();
                try
                {
                    ModelIFC = IfcStore.Open(fileName);
                    if (ModelIFC == null) { return false; }

                    Xbim3DModelContext context = new Xbim3DModelContext(ModelIFC);
                    if (context == null)
                    {
                        throw new Exception("Failed create an instance of Xbim3DModelContext");
                    }
                    if (ModelIFC.GeometryStore == null)
                    {
                        throw new Exception("Failed get ModelIFC.GeometryStore");
                    }
                    // Builds the geometry, reporting progress through the same delegate later
                    // given to SceneBuilder; a false return aborts the load via the exception
                    // handler.
                    if (!context.CreateContext(reportProgress, true))
                    {
                        throw new Exception("Failed CreateContext call");
                    }
                    _setDeflection(ModelIFC);

                    // The selection and scene are cleared only after the new geometry is ready; a
                    // failed load therefore keeps the old visuals although ModelIFC has already
                    // changed.
                    ClearSelection();
                    _onClear();
                    _buildScene(reportProgress);
                    ZoomHome();
                    return true;
                }
                catch (Exception exc)
                {
                    ErrorMngr.RaiseEx(exc);
                    return false;
                }
            }
        }

        private bool _onLoadCommon(string fileName)
        {
            ModelIFC = null;
            System.GC.Collect();
            try
            {
                // OBJ content goes straight into c3d with ModelIFC left null, so Regen,
                // HideEntities and IsolateSelection do nothing for such files.
                ModelReader reader = new ObjReader();
                Model3DGroup group = reader.Read(fileName);

                ClearSelection();
                _onClear();

                c3d.Children.Add(new ModelVisual3D() { Content = group });

                c3d.ZoomExtents(0);
                return true;
            }
            catch (Exception exc)
            {
                ErrorMngr.RaiseEx(exc);
                return false;
            }
        }

        private void _onClear(bool clearIsolate = true, bool clearHidden = true)
        {
            // Removes everything from c3d, including the selection mesh and the lights, so the
            // lights are added back at the end.
            c3d.Children.Clear();
            _opaqueShapes.Children.Clear();
            _transparentShapes.Children.Clear();
            if (clearIsolate)
            {
                InternalIsolatedEntities.Clear();
            }
            if (clearHidden)
            {
                InternalHiddenEntities.Clear();
            }
            // Without these lights the rebuilt scene would be unlit.
            c3d.Children.Add(new DefaultLights());
        }
        
        private void _buildScene(ReportProgressDelegate reportProgress = null)
        {
            // Requires ModelIFC to be set; the view bounds used by ZoomHome and _zoom are computed
            // here.
            _transforms = new XbimModelPositioningCollection();
            if (ModelIFC.ReferencingModel != null)
            {
                _transforms.AddModel(ModelIFC.ReferencingModel);
            }
            _transforms.ComputeViewBoundsTransform();
            XbimMatrix3D transform = _transforms[ModelIFC.ReferencingModel].Transform;

            var materials = new List<WpfMaterial>();

            _sceneBuilder = new SceneBuilder();
            _sceneBuilder.ProgressChanged = reportProgress;
            // Fills the two containers with the model's shapes, taking isolation, hiding and
            // IgnoredTypes into account, and collects the materials it creates in the list.
            _sceneBuilder.BuildScene(
                    ModelIFC.Model,
                    transform,
                    _opaqueShapes,
                    _transparentShapes,
                    materials,
                    InternalIsolatedEntities,
                    InternalHiddenEntities,
                    IgnoredTypes
                );

            // The containers are appended, so callers run _onClear first to remove them from c3d
            // and empty them.
            c3d.Children.Add(_opaqueShapes);
            c3d.Children.Add(_transparentShapes);
        }

        private void _updateSelection(IPersistEntity entity, SelectionMode mode, bool notify = true)
        {
            switch (mode)
            {
                case SelectionMode.Clear:
                    SelectedEntities.Clear();
                    break;
                case SelectionMode.Add:
                    // Null or duplicate entities are ignored; Remove likewise ignores entities
                    // that are not selected.
                    if ((entity != null) && (!SelectedEntities.Contains(entity)))
                    {
                        SelectedEntities.Add(entity);
                    }
                    break;
                case SelectionMode.Remove:
                    if ((entity != null) && (SelectedEntities.Contains(entity)))
                    {
                        SelectedEntities.Remove(entity);
                    }
                    break;
                case SelectionMode.Toggle:
                    SelectedEntities.Clear();
                    if (entity != null)
                    {
                        SelectedEntities.Add(entity);
                    }
                    break;
            }
            // With notify false only the list changes; visuals and listeners stay stale until the
            // next RegenSelection.
            if (notify)
            {
                RegenSelection();
            }
        }
        
        private void _invalidateVisualSelection()
        {
            // Removed and re-added each time, so c3d never holds two copies; an empty selection
            // leaves none.
            c3d.Children.Remove(_blinkSelection);
            _blinkSelection.Content = null;
            if (SelectedEntities.Count > 0)
            {
                _blinkSelection.Content = (GeometryModel3D)_getSelectionGeometry();
                c3d.Children.Add(_blinkSelection);
            }
        }
        
        private void _setDeflection(Xbim.Common.IModel model)
        {
            IModelFactors mf = model.ModelFactors;
            if (mf == null)
            {
                return;
            }
            
            double defAngle = double.NaN;
            double defTol = double.NaN;
            if (!double.IsNaN(defAngle))
            {
                mf.DeflectionAngle = defAngle;
            }
            if (!double.IsNaN(defTol))
            {
                mf.DeflectionTolerance = mf.OneMilliMetre * defTol;
            }
        }
        
        private void _zoom(Rect3D r3D, bool doubleRectSize = true)
        {
            if (r3D.IsEmpty) return;

            // add a bit of volume around
            var whole = new Rect3D(_viewBounds.X, _viewBounds.Y, _viewBounds.Z, _viewBounds.SizeX, _viewBounds.SizeY, _viewBounds.SizeZ);

            if (doubleRectSize)
            {
                // Keeps the centre and doubles every side: a box at x = 10 with size 4 (centre 12)
                // becomes x = 8 with size 8 (still centre 12).
                r3D.Offset(-r3D.SizeX / 2, -r3D.SizeY / 2, -r3D.SizeZ / 2);
                r3D.SizeX *= 2; r3D.SizeY *= 2; r3D.SizeZ *= 2;
            }

            if (r3D.IsEmpty) return;

            Rect3D toZoom = r3D.Contains(whole) ? whole : r3D; // avoid too much zoom on single items
            c3d.ZoomExtents(toZoom, 200);
        }

        private void _zoom(XbimRect3D r3D)
        {
            try
            {
                // Exceptions from the conversion or zoom are reported instead of being thrown to
                // the caller.
                _zoom(new Rect3D(new Point3D(r3D.X, r3D.Y, r3D.Z), new Size3D(r3D.SizeX, r3D.SizeY, r3D.SizeZ)), false);
            }
            catch (Exception exc)
            {
                ErrorMngr.RaiseEx(exc);
            }
        }
        
        private RayMeshGeometry3DHitTestResult _raycast(Point position)
        {
            RayMeshGeometry3DHitTestResult result = null;

            HitTestFilterCallback filterCallback = delegate (DependencyObject oFilter)
            {
                var type = oFilter.GetType();
                // MeshVisual3D objects such as the selection mesh are skipped, so clicks pass
                // through them to the model below.
                if (type == typeof(MeshVisual3D))
                {
                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
                else
                {
                    return HitTestFilterBehavior.Continue;
                }
            };

            HitTestResultCallback resultCallback = delegate (HitTestResult hit)
            {
                var rayResult = hit as RayMeshGeometry3DHitTestResult;

                if (rayResult?.MeshHit != null)
                {
                    // Hits on models without a Tag are passed over; only the first tagged hit is
                    // kept and ends the test.
                    if (rayResult.ModelHit.GetValue(FrameworkElement.TagProperty) == null)
                    {
                        return HitTestResultBehavior.Continue;
                    }
                    result = rayResult; return HitTestResultBehavior.Stop;
                }
                else
                {
                    return HitTestResultBehavior.Continue;
                }
            };

            PointHitTestParameters para = new PointHitTestParameters(position);
            VisualTreeHelper.HitTest(c3d.Viewport, filterCallback, resultCallback, para);

            // null when no tagged mesh lies under the point.
            return result;
        }
        
        private XbimPoint3D _findCentroid(XbimPoint3D[] p)
        {
            double x = 0.0, y = 0.0, z = 0.0;
            int c = 0;
            foreach (var pt in p)
            {
                x += pt.X; y += pt.Y; z += pt.Z; c++;
            }

            // For an empty array the division is skipped and the origin is returned.
            if (c > 0)
            {
                x /= c; y /= c; z /= c;
            }
            return new XbimPoint3D(x, y, z);
        }
        
        private WpfMeshGeometry3D _getSelectionGeometry()
        {
            // Builds one mesh for all selected entities, placed through _transforms like the
            // scene.
            EntitySelection selection = new EntitySelection(false);
            selection.AddRange(SelectedEntities);
            return WpfMeshGeometry3D.GetGeometry(
                selection,
                _transforms,
                new WpfMaterial(new Xbim.Ifc.XbimColour(0f, 0f, 0.4f, 0.55f, 1f, 1f, 1f, 0f, 0f))
            );
        }
        
        private void _updateCursor()
        {
        }

        private void _onExport()
        {
            c3d.Children.Remove(_blinkSelection);
        }
        
        private void _postExport()
        {
            _invalidateVisualSelection();
        }
        
        private void c3d_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking empty space or an untagged model returns early and leaves the current
            // selection unchanged.
            RayMeshGeometry3DHitTestResult hit = _raycast(e.GetPosition(c3d));
            IPersistEntity entity = null;

            var geometry = hit?.ModelHit?.GetValue(FrameworkElement.TagProperty);
            if (geometry == null)
            {
                return;
            }

            if (geometry is WpfMeshGeometry3D)
            {
                WpfMeshGeometry3D wpfMesh = geometry as WpfMeshGeometry3D;

                // Maps the hit triangle's first vertex to the mesh fragment of one entity; the
                // other two vertices are tried if that fragment is empty.
                XbimMeshFragment fm = wpfMesh.Meshes.Find(hit.VertexIndex1);

                short id = fm.ModelId;
                IModel model = null;
                // Only fragments with model id 0 resolve to ModelIFC; other ids leave model null
                // and nothing is selected.
                if (id == 0)
                {
                    model = ModelIFC;
                }
                if (model != null) //we found the visual so get the model
                {
                    if (fm.IsEmpty)
                    {
                        fm = wpfMesh.Meshes.Find(hit.VertexIndex2);
                    }

                    if (fm.IsEmpty)
                    {
                        fm = wpfMesh.Meshes.Find(hit.VertexIndex3);
                    }

                    if (!fm.IsEmpty)
                    {
                        entity = model.Instances[fm.EntityLabel];
                    }
                }
            }

            if (entity != null)
            {
                // A plain click replaces the selection, Shift adds to it and Ctrl removes from it.
                SelectionMode mode = IFCViewer.SelectionMode.Toggle;
                mode = _shiftKey ? IFCViewer.SelectionMode.Add : mode;
                mode = _ctrlKey ? IFCViewer.SelectionMode.Remove : mode;
                this._updateSelection(entity, mode);
            }
        }

        private void canvas3d_KeyDown(object sender, KeyEventArgs e)
        {
            // Both flags are recomputed from this key alone, so pressing any other key clears
            // them, and pressing Shift also clears Ctrl.
            _ctrlKey = (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl);
            _shiftKey = (e.Key == Key.LeftShift || e.Key == Key.RightShift);
            if (_shiftKey)
            {
                _ctrlKey = false;
            }
            _updateCursor();
        }

        private void canvas3d_Loaded(object sender, RoutedEventArgs e)
        {
            SetHQ(false);   
        }

        private void canvas3d_KeyUp(object sender, KeyEventArgs e)
        {
            // Releasing any key clears both modifiers.
            _ctrlKey = false;
            _shiftKey = false;
            _updateCursor();
        }

        private void c3d_CameraChanged(object sender, RoutedEventArgs e)
        {
            // The overlay shares the main camera so highlights stay aligned with the scene while
            // the view moves.
            c3dOverlap.Camera = c3d.Camera;
        }

        private void c3d_LookAtChanged(object sender, RoutedEventArgs e)
        { }

        private void canvas3d_MouseEnter(object sender, MouseEventArgs e)
        {
            // Gives c3d keyboard focus on hover so the modifier-key handlers receive key events.
            c3d.Focus();
        }
    }
}
