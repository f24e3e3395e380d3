using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using JaldeMex.BrandIdentity.Controls;

namespace JaldeMex.BrandIdentity.Common.Helpers
{
    /// <summary>
    /// This class provides Drawing and Clearing of wireframe for the specified <c>Parent Container</c>
    /// </summary>
    public static class WireframeHelper
    {
        /// <summary>
        /// Draws wireframe of all the containing validation specified panel
        /// and its children based on <c>recursiveToOneLevel</c>
        /// </summary>
        /// <param name="panel">Panel to draw its wireframe</param>
        /// <param name="recursiveToOneLevel">
        /// If the value for <c>recursiveToOneLevel</c> is set to <c>true</c> draws wireframe
        /// to the panel and all of its children.<br/>
        /// If the value for <c>recursiveToOneLevel</c> is set to <c>false</c> draws wireframe
        /// of only the panel.
        /// <remarks>This parameter is set to <c>false</c> by default.</remarks>
        /// </param>
        public static void DrawWireframe(Panel panel, bool recursiveToOneLevel = false)
        {
            if (panel != null)
            {
                foreach (var item in panel.Children)
                {
                    DrawWireframe(item as FrameworkElement, recursiveToOneLevel);
                }
            }
        }

        /// <summary>
        /// Clears wireframe of all the containing validation specified panel
        /// and its children based on <c>recursiveToOneLevel</c>
        /// </summary>
        /// <param name="panel">Panel to clear its wireframe</param>
        /// <param name="recursiveToOneLevel">
        /// If the value for <c>recursiveToOneLevel</c> is set to <c>true</c> clears wireframe
        /// of the panel and all of its children.<br/>
        /// If the value for <c>recursiveToOneLevel</c> is set to <c>false</c> clears wireframe
        /// of only the panel.
        /// <remarks>This parameter is set to <c>false</c> by default.</remarks>
        /// </param>
        public static void ClearWireframe(Panel panel, bool recursiveToOneLevel = false)
        {
            if (panel != null)
            {
                foreach (var item in panel.Children)
                {
                    ClearWireframe(item as FrameworkElement, recursiveToOneLevel);
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Draws wireframe to the specified <c>parent</c> and its child based on <c>recursiveToOneLevel</c>
        /// </summary>
        /// <param name="parent">Parent to draw its wireframe</param>
        /// <param name="recursiveToOneLevel">
        /// If the value for <c>recursiveToOneLevel</c> is set to <c>true</c> draws wireframe
        /// to the <c>parent</c> and its immediate children.<br/>
        /// If the value for <c>recursiveToOneLevel</c> is set to <c>false</c> draws wireframe
        /// of only the <c>parent</c>.
        /// </param>
        public static void DrawWireframe(FrameworkElement parent, bool recursiveToOneLevel)
        {
            if (parent != null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(parent);
                // An element that is not loaded or has no adorner layer above it gets no wireframe.
                if (adornerLayer == null)
                {
                    return;
                }

                var adorner = new WireframeAdorner(new DimensionControl { TargetControl = parent }, parent);
                adornerLayer.Add(adorner);

                if (recursiveToOneLevel)
                {
                    if (parent is HeaderedContentControl)
                    {
                        DrawWireframe(((HeaderedContentControl)parent).Header as FrameworkElement, false);
                        DrawWireframe(((HeaderedContentControl)parent).Content as FrameworkElement, false);
                        return;
                    }

                    if (parent is ItemsControl)
                    {
                        foreach (var child in ((ItemsControl)parent).Items)
                        {
                            DrawWireframe(((ItemsControl)parent).ItemContainerGenerator.ContainerFromItem(child) as FrameworkElement, false);
                        }
                        return;
                    }

                    if (parent is Panel)
                    {
                        foreach (var child in ((Panel)parent).Children)
                        {
                            DrawWireframe(child as FrameworkElement, recursiveToOneLevel);
                        }
                        return;
                    }

                    if (parent is ContentControl)
                    {
                        DrawWireframe(((ContentControl)parent).Content as FrameworkElement, false);
                        return;
                    }

                    var childrenCount = VisualTreeHelper.GetChildrenCount(parent);

                    for (var i = 0; i < childrenCount; i++)
                    {
                        DrawWireframe(VisualTreeHelper.GetChild(parent, i) as FrameworkElement, true);
                    }
                }
            }
        }

        /// <summary>
        /// Clears wireframe from the specified <c>parent</c> and its child based on <c>recursiveToOneLevel</c>
        /// </summary>
        /// <param name="parent">Parent to clear its wireframe</param>
        /// <param name="recursiveToOneLevel">
        /// If the value for <c>recursiveToOneLevel</c> is set to <c>true</c> clears wireframe
        /// of the <c>parent</c> and its immediate children.<br/>
        /// If the value for <c>recursiveToOneLevel</c> is set to <c>false</c> clears wireframe
        /// of only the <c>parent</c>.
        /// </param>
        public static void ClearWireframe(FrameworkElement parent, bool recursiveToOneLevel = false)
        {
            if (parent != null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(parent);
                // Without an adorner layer there is no wireframe to clear.
                if (adornerLayer == null)
                {
                    return;
                }

                var wireframeAdorners = (adornerLayer.GetAdorners(parent) ?? new Adorner[0]).Where(x => x is WireframeAdorner);

                // if not explicitly defined the wireframe will always be cleared.
                foreach (var wireframeAdorner in wireframeAdorners)
                {
                    adornerLayer.Remove(wireframeAdorner);
                }

                if (recursiveToOneLevel)
                {
                    if (parent is HeaderedContentControl)
                    {
                        ClearWireframe(((HeaderedContentControl)parent).Header as FrameworkElement, false);
                        ClearWireframe(((HeaderedContentControl)parent).Content as FrameworkElement, false);
                        return;
                    }

                    if (parent is ItemsControl)
                    {
                        foreach (var child in ((ItemsControl)parent).Items)
                        {
                            ClearWireframe(((ItemsControl)parent).ItemContainerGenerator.ContainerFromItem(child) as FrameworkElement, false);
                        }
                        return;
                    }

                    if (parent is Panel)
                    {
                        foreach (var child in ((Panel)parent).Children)
                        {
                            ClearWireframe(child as FrameworkElement, recursiveToOneLevel);
                        }
                        return;
                    }

                    if (parent is ContentControl)
                    {
                        ClearWireframe(((ContentControl)parent).Content as FrameworkElement, false);
                        return;
                    }

                    var childrenCount = VisualTreeHelper.GetChildrenCount(parent);

                    for (var i = 0; i < childrenCount; i++)
                    {
                        ClearWireframe(VisualTreeHelper.GetChild(parent, i) as FrameworkElement, true);
                    }
                }
            }
        }

        #endregion
    }
}
