/*
 * Provides static helpers for searching the WPF visual tree and for moving objects to and from
 * JSON text or files. The tree search is lazy and depth-first. The JSON readers turn any failure
 * into the type's default value instead of throwing.
 */
using BrateBex.NewPresentation.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;

namespace DraroVik
{
    public static class Utils
    {
        // ------------------------------- VISUAL TREE ------------------------------------- //
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // Pre-order, depth-first: each child is yielded before its own descendants, and
                // those come before the next sibling. A null root yields nothing.
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recursion descends into every child, matching or not, so matches nested
                    // under non-matching elements are still found.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            // Returns the first match in that depth-first order and stops the lazy walk there. It
            // returns null when nothing matches.
            foreach (var item in FindVisualChildren<childItem>(obj))
                return item;

            return null;
        }

        #region Json
        public static Bitmap Base642Image(ref string base64)
        {
            // Decodes the text to bytes, loads an image from them, then copies it into a new
            // Bitmap. The string passed by ref is only read.
            return new Bitmap(Bitmap.FromStream(new MemoryStream(Convert.FromBase64String(base64))));
        }

        public static void ToJson(this object o, string fileName)
        {
            // CreateText overwrites an existing file, so the file afterwards holds only this
            // object's JSON.
            using (var file = File.CreateText(fileName))
            {
                new JsonSerializer().Serialize(file, o);
            }
        }

        public static void ToJson(this object o, ref string str)
        {
            str = JsonConvert.SerializeObject(o);
        }

        public static T FromJSon<T>(string fileName)
        {
            try
            {
                // Any failure, such as a missing file or malformed JSON, yields default(T), which
                // is null for reference types. Callers cannot tell a failure from a stored null.
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName));
            }
            catch { return default(T); }
        }

        public static T FromJSon<T>(ref string str)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(str);
            }
            catch { return default(T); }
        }
        #endregion

    }
}
