using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace JaldeMex.BrandIdentity.Common.Helpers
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Check if the parent visual component is of type defined by generic parameter.
        /// If yes - returns the parent otherwise, call GetVisualAncestor recursivly on all 
        /// ancestor parents to look for the requested type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="control"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification = "There is only in one place where this was casted additionally. This has been done to improve code readability.")]
        public static T GetVisualAncestor<T>(this DependencyObject control) where T : DependencyObject
        {
            T ancestor;

            if (control is T)
            {
                ancestor = control as T;
            }
            else
            {
                // At the root the parent is null, and no ancestor of the type exists.
                ancestor = VisualTreeHelper.GetParent(control)?.GetVisualAncestor<T>();
            }

            return ancestor;
        }

        /// <summary>
        /// Method Overloading to support finding immediate parent from tree.
        /// In WPF this approach is used to support overoading in absence of default parameters.
        /// Check if the parent visual component is of type defined by generic parameter.
        /// If yes - returns the parent otherwise, call GetVisualAncestor recursivly on all 
        /// ancestor parents to look for the requested type till the level count specified by user.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="control"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification = "There is only in one place where this was casted additionally. This has been done to improve code readability.")]
        public static T GetVisualAncestor<T>(this DependencyObject control, int level) where T : DependencyObject
        {
            if (level > 0)
            {
                T ancestor;

                if (control is T)
                {
                    ancestor = control as T;
                }
                else
                {
                    level--;
                    ancestor = VisualTreeHelper.GetParent(control)?.GetVisualAncestor<T>(level);
                }

                return ancestor;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the children in the visual tree with the type specified in the generic.
        /// Note: this will not traverse down past the first generation.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T)
                {
                    yield return (T)child;
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "The method is used to flatten hierarchical data structures in controls like TreeListView. Since the clients could have any type, we have nested generic types here.")]
        public static IEnumerable<T> Flatten<T>(this IEnumerable<T> enumerable, Func<T, IEnumerable<T>> hierarchicalCollection)

        {
            return enumerable.SelectMany(c => hierarchicalCollection(c).Flatten(hierarchicalCollection)).Concat(enumerable);
        }

        /// <summary>
        /// Gets the child in the visual tree with the specified type and the name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <param name="childName"></param>
        /// <returns></returns>
        public static T GetVisualChild<T>(this DependencyObject parent, string childName) where T : DependencyObject
        {
            // confirm parent and childName are valid. 
            T foundChild = null;

            if (parent != null)
            {
                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

                for (int i = 0; i < childrenCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);

                    // If the child is not of the request child type child
                    if (child as T == null)
                    {
                        // recursively drill down the tree
                        foundChild = GetVisualChild<T>(child, childName);

                        // If the child is found, break so we do not overwrite the found child. 
                        if (foundChild != null)
                        {
                            break;
                        }
                    }
                    else if (!string.IsNullOrEmpty(childName))
                    {
                        var frameworkElement = child as FrameworkElement;

                        // If the child's name is set for search
                        if (frameworkElement != null && frameworkElement.Name == childName)
                        {
                            // if the child's name is of the request name
                            foundChild = (T)child;
                            break;
                        }
                    }
                    else
                    {
                        // child element found.
                        foundChild = (T)child;
                        break;
                    }
                }
            }

            return foundChild;
        }
    }
}
