/*
 * Lays out children like a DockPanel, docking each child to an edge in order, but with its own
 * measuring and its own rule for the last, filling child. MeasureOverride measures each child
 * against the space the earlier children left and builds a desired size from the edge extents.
 * ArrangeOverride uses those DesiredSize values to cut rectangles from the edges and lets the fill
 * child resize the rectangle of the child before it. Children are arranged only after every
 * rectangle is known.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    public class DockPanelEx : DockPanel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            UIElementCollection internalChildren = InternalChildren;
            double parentWidth = 0.0;
            double parentHeight = 0.0;
            double accumulatedWidth = 0.0;
            double accumulatedHeight = 0.0;
            for (int i = 0; i < internalChildren.Count; i++)
            {
                UIElement child = internalChildren[i];
                if (child != null)
                {
                    // Each child is offered only what the children before it left, clamped at zero
                    // so an overfull panel never passes a negative size.
                    Size childConstraint = new Size(Math.Max(0.0, availableSize.Width - accumulatedWidth), Math.Max(0.0, availableSize.Height - accumulatedHeight));
                    child.Measure(childConstraint);
                    Size desiredSize = child.DesiredSize;
                    // Example: in 200x200, a Top child of 100x20 gives width 100 and used height
                    // 20; a following Left child of 50x80 gives height max(0, 20+80)=100, so the
                    // panel asks for 100x100. Here the last child counts by its Dock value even
                    // when LastChildFill is set.
                    switch (GetDock(child))
                    {
                        default:
                            continue;
                        case Dock.Left:
                        case Dock.Right:
                            parentHeight = Math.Max(parentHeight, accumulatedHeight + desiredSize.Height);
                            accumulatedWidth += desiredSize.Width;
                            break;
                        case Dock.Top:
                        case Dock.Bottom:
                            parentWidth = Math.Max(parentWidth, accumulatedWidth + desiredSize.Width);
                            accumulatedHeight += desiredSize.Height;
                            break;
                    }
                }
            }
            // Several Left children alone never set parentWidth, so the summed width is taken
            // here.
            parentWidth = Math.Max(parentWidth, accumulatedWidth);
            parentHeight = Math.Max(parentHeight, accumulatedHeight);
            return new Size(parentWidth, parentHeight);
        }

        protected override Size ArrangeOverride(Size totalAvailableSize)
        {
            // Below one pixel of width the size is returned without arranging any child.
            if (totalAvailableSize.Width < 1.0) return totalAvailableSize;
            UIElementCollection internalChildren = InternalChildren;
            int count = internalChildren.Count;
            int nonFillCount = count - (LastChildFill ? 1 : 0);
            double accumulatedLeft = 0.0;
            double accumulatedTop = 0.0;
            double accumulatedRight = 0.0;
            double accumulatedBottom = 0.0;
            Rect[] rects = new Rect[count];
            for (int i = 0; i < count; i++)
            {
                UIElement child = internalChildren[i];
                if (child != null)
                {
                    Size desiredSize = child.DesiredSize;
                    // Starts as the whole area left by earlier docked children; docking then trims
                    // it to the child's desired size on one axis.
                    Rect rect = new Rect(accumulatedLeft, accumulatedTop, Math.Max(0.0, totalAvailableSize.Width - (accumulatedLeft + accumulatedRight)), Math.Max(0.0, totalAvailableSize.Height - (accumulatedTop + accumulatedBottom)));
                    if (i < nonFillCount)
                    {
                        switch (GetDock(child))
                        {
                            case Dock.Left:
                                accumulatedLeft += desiredSize.Width;
                                rect.Width = desiredSize.Width;
                                break;
                            case Dock.Right:
                                accumulatedRight += desiredSize.Width;
                                // Right and Bottom children sit against the far edge, offset by
                                // all far-edge space used so far.
                                rect.X = Math.Max(0.0, totalAvailableSize.Width - accumulatedRight);
                                rect.Width = desiredSize.Width;
                                break;
                            case Dock.Top:
                                accumulatedTop += desiredSize.Height;
                                rect.Height = desiredSize.Height;
                                break;
                            case Dock.Bottom:
                                accumulatedBottom += desiredSize.Height;
                                rect.Y = Math.Max(0.0, totalAvailableSize.Height - accumulatedBottom);
                                rect.Height = desiredSize.Height;
                                break;
                        }

                        rects[i] = rect;
                    }
                    else
                    {
                        // The fill branch reads and changes rects[i - 1], so a fill child with no
                        // preceding child just takes the whole remaining area.
                        if (i == 0)
                        {
                            rects[i] = rect;
                            continue;
                        }
                        // The fill step looks only at the width left between side-docked children
                        // and ignores heights.
                        double remainingWidth = totalAvailableSize.Width - (accumulatedLeft + accumulatedRight);
                        double extraWidth = remainingWidth - desiredSize.Width;

                        // With under 32 pixels left, the fill child gets an empty rect and the
                        // previous child widens by that amount and moves left by the same amount,
                        // keeping its right edge: 20 left turns X=200, width 100 into X=180, width
                        // 120.
                        if (remainingWidth < 32.0)
                        {
                            rects[i] = default;
                            rects[i - 1].Width = Math.Max(1.0, rects[i - 1].Width + remainingWidth);
                            rects[i - 1].X -= remainingWidth;
                            continue;
                        }
                        else
                            if (extraWidth > 0.0)
                            {
                                // Example: width 300, a Right child of 100 sits at X=200; a fill
                                // child wanting 150 has 200 left, extra 50, so the previous rect
                                // becomes X=150, width 150. Math.Max keeps the width at least 1.
                                rects[i] = rect;
                                rects[i - 1].Width = Math.Max(1.0, rects[i - 1].Width + extraWidth);
                                rects[i - 1].X -= extraWidth;
                            }
                            else
                            {
                                rects[i] = rect;
                                rects[i - 1].Width = Math.Max(1.0, rects[i - 1].Width + extraWidth);
                            }
                    }
                }
            }

            // Arranging waits until all rects are set, because the fill step edits the previous
            // child's rect after it was computed.
            for (int i = 0; i < count; i++)
            {
                InternalChildren[i].Arrange(rects[i]);
            }

            return totalAvailableSize;
        }
    }
}
