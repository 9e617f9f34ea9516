using UnityEngine;


namespace EasyLayoutNS
{
    /// <summary>An axis in 2D space</summary>
    public enum Axis
    {
        /// <summary>Horizontal axis, x</summary>
        Horizontal = 0,
        /// <summary>Vertical axis, y</summary>
        Vertical = 1
    }
    /// <summary>How outer Layouts (Stack, Grid) will change the size of their children elements.</summary>
    public enum ChildrenSize
    {
        /// <summary>Do nothing</summary>
        DoNothing = 0,
        /// <summary>Set child to its preferred size</summary>
        SetPreferred = 1,
        /// <summary>Set child's maximum size from its preferred size</summary>
        SetMaxFromPreferred = 2,
        /// <summary>Fit to the whole container</summary>
        FitContainer = 3,
        /// <summary>Set child to its preferred size and fit it to the container</summary>
        SetPreferredAndFitContainer = 5,
        /// <summary>Shrink children when they overflow the container</summary>
        ShrinkOnOverflow = 4
    }
    /// <summary>How CompactGrid computes optimal grid size (more columns or more rows).</summary>
    public enum CompactConstraints
    {
        /// <summary>No constraint</summary>
        Flexible = 0,
        /// <summary>Limit the number of columns</summary>
        MaxColumnCount = 1,
        /// <summary>Limit the number of rows</summary>
        MaxRowCount = 2
    }
    /// <summary>When using Ellipse Fill, it aligns its ellipse according to this setting.</summary>
    public enum EllipseAlign
    {
        /// <summary>Outer</summary>
        Outer = 0,
        /// <summary>Center</summary>
        Center = 1,
        /// <summary>Inner</summary>
        Inner = 2
    }
    /// <summary>Fill options for Ellipse.</summary>
    public enum EllipseFill
    {
        /// <summary>Closed ellipse</summary>
        Closed = 0,
        /// <summary>Arc</summary>
        Arc = 1
    }
    /// <summary>Constraints for Grid.</summary>
    public enum GridConstraints
    {
        /// <summary>No constraints</summary>
        Flexible = 0,
        /// <summary>Fixed number of columns</summary>
        FixedColumnCount = 1,
        /// <summary>Fixed number of rows</summary>
        FixedRowCount = 2
    }
    /// <summary>Horizontal alignment options.</summary>
    public enum HorizontalAligns
    {
        /// <summary>Left</summary>
        Left = 0,
        /// <summary>Center</summary>
        Center = 1,
        /// <summary>Right</summary>
        Right = 2
    }
    /// <summary>Vertical alignment options.</summary>
    public enum InnerAligns
    {
        /// <summary>Top</summary>
        Top = 0,
        /// <summary>Middle</summary>
        Middle = 1,
        /// <summary>Bottom</summary>
        Bottom = 2
    }
};
