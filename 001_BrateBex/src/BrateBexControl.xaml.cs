/*
 * Hosts a 3D IFC viewer and a product property panel together and acts as the single outward face
 * for both. Model loading, the current model and the selection are all read straight from the
 * viewer. Viewer selection changes and the panel's filter and compare events are re-raised as this
 * control's own events. The panel is given the viewer reference at construction so it works
 * against the same model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BrateBex.NewPresentation.Models;
using BrateBex.NewPresentation.UserControls;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Common.Step21;
using Xbim.Ifc;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc4.Kernel;
using Xbim.ModelGeometry.Scene;
using HelixColor = System.Windows.Media.Color;
using RichTextBox = System.Windows.Controls.RichTextBox;
using WinFrms = System.Windows.Forms;

namespace BrateBex
{
    /// <summary>
    /// Interaction logic for BrateBexControl.xaml
    /// </summary>
    public partial class BrateBexControl : UserControl
    {
        public IFCViewer Viewer3D => viewer3d;
        public IfcStore ModelIFC => viewer3d.ModelIFC;
        public List<IPersistEntity> SelectedEntities => viewer3d.SelectedEntities;
        public ProductsView TreeView => properties;

        public BrateBexControl()
        {
            // The named viewer3d and properties elements exist only after InitializeComponent, so
            // the wiring below has to come after it.
            InitializeComponent();
            properties.Viewer3D = Viewer3D;
            viewer3d.SelectionChanged += viewer3d_SelectionChanged;
            properties.FilterChanged += Properties_FilterChanged;
            properties.CompareClicked += Properties_CompareClicked;
        }

        public bool TestCRedist()
        {
            // Returns exactly what the environment check reports; the if/else adds nothing beyond
            // that.
            if (Xbim.ModelGeometry.XbimEnvironment.RedistInstalled())
                return true;
            else
                return false;
        }

        public bool LoadModel(string fileName, ReportProgressDelegate reportProgress)
        {
            return viewer3d.LoadModel(fileName, reportProgress);
        }

        private void IDBrateBexViewerControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The result of the check is not used here.
            TestCRedist();
        }

        private void viewer3d_SelectionChanged(List<IPersistEntity> entities)
        {
            // Outside subscribers are notified before the property panel is updated with the same
            // list.
            SelectionChanged?.Invoke(entities);
            properties.SetSelection(entities);
        }

        public event Action<List<IPersistEntity>> SelectionChanged;

        private void Properties_FilterChanged(AtomicProductProperty prop, bool search)
        {
            FilterChanged?.Invoke(prop, search);
        }

        public event Action<AtomicProductProperty, bool> FilterChanged;

        private void Properties_CompareClicked()
        {
            CompareClicked?.Invoke();
        }

        public event Action CompareClicked;
    }
}
