/*
 * Lets a window be resized by dragging Thumb controls in this control's visual tree, each chosen
 * by name: a name containing Top, Bottom, Left or Right moves that edge, and a name with two of
 * them moves both. After loading, every such Thumb is hooked to HandleResize, which finds the
 * hosting Window, keeps the new size within its limits and sets its position and size. EnableHorz
 * and EnableVert later unhook and disable the Thumbs of one axis, or hook them again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Application_Network_TestPatterns;

public class WindowResizeBorder : ContentControl
{
    /**********************************************************************************/

    [DllImport("user32", EntryPoint = "SetWindowPos")]
    private static extern int SetWindowPos(IntPtr hWnd, int hwndInsertAfter, int x, int y, int cx, int cy, uint wFlags);

    /// <summary>
    /// Makes WPF apply the default style keyed to this type instead of the ContentControl style.
    /// </summary>
    static WindowResizeBorder() { DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowResizeBorder), new FrameworkPropertyMetadata(typeof(WindowResizeBorder))); }
    private Window _Window;
    private bool _EnableHorz = true;
    private bool _EnableVert = true;

    public WindowResizeBorder()
    {
        // In the designer no handlers are attached, so dragging does nothing there.
        if (!DesignerProperties.GetIsInDesignMode(this))
            Loaded += OnLoaded;
    }

    /// <summary>
    /// Sets both axes with EnableHorz first, so that pass still sees the old EnableVert value and,
    /// when turning both on from off, enables only the exact Left and Right Thumbs before
    /// EnableVert enables the rest.
    /// </summary>
    public bool EnableScroll { set { EnableHorz = value; EnableVert = value; } }
    public bool EnableVert {
        get { return _EnableVert; }
        set
        {
            _EnableVert = value;
            // With horizontal also enabled, every Thumb whose name contains Top or Bottom, corners
            // such as TopLeft included, is hooked again; otherwise only the Thumbs named exactly
            // Top or Bottom are. Disabling covers the corners too.
            foreach (Thumb thumb in FindVisualChildren<Thumb>(this))
                if (value)
                    if (_EnableHorz)
                    {
                        if (thumb.Name.Contains("Top") || thumb.Name.Contains("Bottom"))
                        {
                            // Removing the handler before adding it keeps a Thumb from being
                            // subscribed twice when the property is set again.
                            thumb.DragDelta -= HandleResize; thumb.DragDelta += HandleResize;
                            thumb.IsEnabled = true;
                        }
                    }
                    else { if (thumb.Name.Equals("Top") || thumb.Name.Equals("Bottom")) { thumb.DragDelta -= HandleResize; thumb.DragDelta += HandleResize; thumb.IsEnabled = true; } }
                else { if (thumb.Name.Contains("Top") || thumb.Name.Contains("Bottom")) { thumb.DragDelta -= HandleResize; thumb.IsEnabled = false; } }
        }
    }
    public bool EnableHorz
    {
        get { return _EnableHorz; }
        set
        {
            _EnableHorz = value;
            // Mirrors EnableVert for Left and Right, reading _EnableVert to decide whether the
            // corner Thumbs are included.
            foreach (Thumb thumb in FindVisualChildren<Thumb>(this))
                if (value)
                    if (_EnableVert)
                    {
                        if (thumb.Name.Contains("Left") || thumb.Name.Contains("Right"))
                        {
                            thumb.DragDelta -= HandleResize; thumb.DragDelta += HandleResize;
                            thumb.IsEnabled = true;
                        }
                    }
                    else { if (thumb.Name.Equals("Left") || thumb.Name.Equals("Right")) { thumb.DragDelta -= HandleResize; thumb.DragDelta += HandleResize; thumb.IsEnabled = true; } }
                else { if (thumb.Name.Contains("Left") || thumb.Name.Contains("Right")) { thumb.DragDelta -= HandleResize; thumb.IsEnabled = false; } }
        }
    }

    /// <summary>
    /// A recursive depth-first walk that yields matches in pre-order and keeps searching below a
    /// match, so nested Thumbs are returned too.
    /// </summary>
    public static IEnumerable<T> FindVisualChildren<T>(DependencyObject root) where T : DependencyObject
    {
        if (root != null)
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                if (child != null && child is T) yield return (T)child;
                foreach (T childOfChild in FindVisualChildren<T>(child)) yield return childOfChild;
            }
    }

    /**********************************************************************************/

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribing makes the wiring run only once, even if the control is loaded again.
        Loaded -= OnLoaded;

        // get corner Thumbs
        foreach (Thumb thumb in FindVisualChildren<Thumb>(this))
            if (thumb.Name.Contains("Top") || thumb.Name.Contains("Bottom") || thumb.Name.Contains("Left") || thumb.Name.Contains("Right"))
                thumb.DragDelta += HandleResize;
    }

    private void HandleResize(object sender, DragDeltaEventArgs e)
    {
        Window window = GetWindow();
        Thumb thumb = sender as Thumb;

        if (window != null && thumb != null)
        {
            // determine enabled actions
            bool top = thumb.Name.Contains("Top");
            bool bottom = thumb.Name.Contains("Bottom");
            bool left = thumb.Name.Contains("Left");
            bool right = thumb.Name.Contains("Right");

            // The minimum is at least 10 even when MinHeight or MinWidth is 0. A new size must be
            // strictly above the minimum and at most the maximum, or that edge does not move.
            double minHeight = Math.Max(10.0, window.MinHeight);
            double minWidth = Math.Max(10.0, window.MinWidth);
            double maxHeight = window.MaxHeight;
            double maxWidth = window.MaxWidth;
            double height = window.Height;
            double width = window.Width;
            double top_var = window.Top;
            double left_var = window.Left;

            // determine changes
            if (bottom && window.Height + e.VerticalChange > minHeight && window.Height + e.VerticalChange <= maxHeight)
                height += e.VerticalChange;
            if (right && window.Width + e.HorizontalChange > minWidth && window.Width + e.HorizontalChange <= maxWidth)
                width += e.HorizontalChange;
            // When the top edge is dragged up by 20, VerticalChange is -20, so for Height 300 the
            // check uses 320, Top drops by 20 and Height becomes 320, which leaves the bottom edge
            // in place.
            if (top && window.Height - e.VerticalChange > minHeight && window.Height - e.VerticalChange <= maxHeight)
            {
                top_var += e.VerticalChange;
                height -= e.VerticalChange;
            }
            if (left && window.Width - e.HorizontalChange > minWidth && window.Width - e.HorizontalChange <= maxWidth)
            {
                left_var += e.HorizontalChange;
                width -= e.HorizontalChange;
            }

            // change order determined by effect
            if (top_var > window.Top) { window.Height = height; window.Top = top_var; }
            else { window.Top = top_var; window.Height = height; }
            // When the window shrinks from the top or left, size is set before position, and
            // otherwise position goes first, so the opposite edge does not briefly jump.
            if (left_var > window.Left) { window.Width = width; window.Left = left_var; }
            else { window.Left = left_var; window.Width = width; }

            // Marks the DragDelta event as handled, so handlers further up the route that skip
            // handled events do not get it.
            e.Handled = true;
        }
    }

    private Window GetWindow()
    {
        // The nearest Window among the logical ancestors is cached. A failed search caches null,
        // so the search runs again on the next drag.
        if (_Window == null)
        {
            // get parent Window
            DependencyObject parent = Parent;
            while (!(parent is Window) && parent != null) parent = LogicalTreeHelper.GetParent(parent);
            _Window = parent as Window;
        }
        return _Window;
    }
}
