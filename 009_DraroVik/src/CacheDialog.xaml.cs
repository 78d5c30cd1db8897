/*
 * Shows the cached documents as a list where each row can be published or deleted, and the whole
 * cache can be emptied. Every change writes straight into UserPrefs.CacheDictionary and then
 * rebuilds the list from its values. Publishing opens InstantDialog modally and copies its results
 * back onto the row's model only when at least one publish happened. The same file holds
 * VisualErrorAdorner, which draws an orange-red frame and an error caption over any element.
 */
using DraroVik.Instant;
using BrateBex.Properties;
using Microsoft.Win32;
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DraroVik
{
    public partial class CacheDialog : ChildWindow
    {
        public CacheDialog()
        {
            InitializeComponent();
            // The list is filled once at construction and again after every publish or delete, so
            // it always mirrors the dictionary at that moment.
            _refresh();
        }

        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void btnTrash_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Empties the whole cache, not just the visible rows, then closes, since nothing would
            // be left to show.
            UserPrefs.CacheDictionary.Clear();
            Close();
        }

        private void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its CachedModel as DataContext from the item template,
            // which is how the handler knows which entry was clicked.
            CachedModel model = (sender as Button).DataContext as CachedModel;
            // The title is trimmed so an empty project name does not leave a leading space before
            // the date.
            var pubDlg = new InstantDialog((model.RealProjectName + " " + model.RealPublishedDate.ToShortDateString()).Trim(), model.RealUrl);
            pubDlg.ShowDialog();

            // A dialog closed without publishing reports zero, in which case the model and the
            // list stay untouched.
            if(pubDlg.OutPublishedTimes > 0)
            {
                model.LastInstantQRFilename = pubDlg.OutQRFilename;
                model.LastInstantWherePublish = pubDlg.OutStrWherePublish;
                model.InstantPublishedTimes = pubDlg.OutPublishedTimes;
                model.LastInstantPublishedDate = DateTime.Now;
                _refresh();
            }
        }

        private void btnDel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CachedModel model = (sender as Button).DataContext as CachedModel;
            UserPrefs.CacheDictionary.Remove(model.DocumentNameKey);
            // Deleting the last entry closes the dialog instead of showing an empty list.
            if (UserPrefs.CacheDictionary.Count == 0)
            {
                Close();
                return;
            }
            _refresh();
        }

        private void _refresh()
        {
            // Clearing ItemsSource first makes the list drop its old rows before the freshly
            // sorted list is assigned.
            pubs.ItemsSource = null;          
            // Ordering on a bool puts models with IsPublishedOnDradarix false before the true
            // ones.
            pubs.ItemsSource = UserPrefs.CacheDictionary.Values.ToList().OrderBy(i => i.IsPublishedOnDradarix).ToList();
        }
    }

    public class VisualErrorAdorner : Adorner
    {
        /// <summary>
        /// One Arial typeface is created in the static constructor and shared by every adorner's
        /// text.
        /// </summary>
        private static Typeface _typeF;

        static VisualErrorAdorner()
        {
            _typeF = new Typeface("Arial");
        }

        public string Error { get; set; }

        public VisualErrorAdorner(UIElement element)
            : base(element)
        {
            // Not hit-testable, so clicks pass through the frame to the element underneath.
            IsHitTestVisible = false;
        }

        public static void RemoveAllFrom(UIElement element)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            // Removes every adorner on the element, whatever its type, not only error adorners.
            Adorner[] adorners = layer.GetAdorners(element);
            if (adorners == null)
                return;

            foreach (var item in adorners)
                layer.Remove(item);
        }

        public static void ShowOn(UIElement element, string error)
        {
            // A null or blank error adds nothing, so callers can pass a validation result straight
            // in.
            if (string.IsNullOrWhiteSpace(error))
                return;

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            VisualErrorAdorner adorner = new VisualErrorAdorner(element);
            adorner.Error = error;
            layer.Add(adorner);
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Draws a 2-pixel frame on the element's bounds, then the text starting 2 pixels below
            // its bottom-left corner, outside the frame.
            Rect adornedElementRect = new Rect(AdornedElement.RenderSize);
            Pen pen = new Pen(Brushes.OrangeRed, 2);
            dc.DrawRectangle(Brushes.Transparent, pen, adornedElementRect);
            Point p = adornedElementRect.BottomLeft;
            p.Y += 2;
            dc.DrawText(new FormattedText(Error, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, _typeF, 12, Brushes.OrangeRed), p);
        }
    }
}
