/*
 * Runs groups of double animations on a framework element through a fresh Storyboard. Each
 * MyAnimation stores its target property and an optional target name at construction. Animate
 * copies them onto the animation as Storyboard attached properties once the animation has joined
 * the storyboard.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Collections.Generic;

namespace DraroVik
{

    //Mi animazione personalizzata
    public class MyAnimation : DoubleAnimation
    {
        /// <summary>
        /// Private, so every instance must be built with a target property.
        /// </summary>
        private MyAnimation()
        {
        }
        internal Storyboard _InternalStory = null;
        internal string _TargetName;
        internal DependencyProperty _TargetProperty;
        void _applyTargetName()
        {
            // With no name set, the animation targets the element passed to Begin in Animate.
            if (_TargetName != null)
                Storyboard.SetTargetName(this, _TargetName);
        }
        void _applyDependProp()
        {
            if (_TargetProperty != null)
                Storyboard.SetTargetProperty(this, new PropertyPath(_TargetProperty));
        }

        public MyAnimation(DependencyProperty targetProperty, string targetName = null)
              : this()
        {
            _TargetProperty = targetProperty;
            _TargetName = targetName;
        }
        internal void _InternalApply()
        {
            _applyTargetName();
            _applyDependProp();
        }
    }

    //Faccio un piccolo app per i Framework Element in questo caso l'immagine
    public static class MyAnimationMaker
    {
        //Dizionario delle animazioni
        private static Dictionary<FrameworkElement, Storyboard> _animationDictionary = new Dictionary<FrameworkElement, Storyboard>();
        //Funzione statica che esegue le animazioni
        public static Storyboard Animate(this FrameworkElement element, IEnumerable<MyAnimation> animations, EventHandler completedCall = null)
        {
            Storyboard storyboard = new Storyboard();
            foreach (MyAnimation animation in animations)
            {
                storyboard.Children.Add(animation);
                animation._InternalStory = storyboard;
                // Targets are applied here, after the animation has been added, so the storyboard
                // resolves them when it begins.
                animation._InternalApply();
            }
            if (completedCall != null)
            {
                storyboard.Completed += completedCall;
                // Attaching the callback to RemoveRequested as well makes it run when the
                // storyboard is removed, not only when it completes.
                storyboard.RemoveRequested += completedCall;

            }
            // SnapshotAndReplace takes over from any animation already running on the same
            // properties. The true argument makes the storyboard controllable through the returned
            // instance.
            storyboard.Begin(element, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
            return storyboard;
        }

        public static RepeatBehavior Forever()
        {
            // A finite repeat length of 365 × 100 = 36500 days, which is used in place of an
            // endless repeat.
            return new RepeatBehavior(TimeSpan.FromDays(365 * 100));
        }
    }
}
