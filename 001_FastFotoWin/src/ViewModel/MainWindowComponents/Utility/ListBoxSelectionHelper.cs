/*
 * Adds drag-rectangle selection to a ListBox through attached properties. Setting MultiSelect to
 * true hooks mouse and scroll handlers once the list is loaded and stores its
 * ScrollContentPresenter. A left press records the start point and scroll offset, and each move
 * rebuilds a list of containers that meet the dragged rectangle. A release, or a move with the
 * button up, makes the highlighted items the selection. IsDragging marks a drag in progress on the
 * ListBox and a highlighted item on each ListBoxItem. Drag state lives in static fields, so one
 * drag at a time is tracked across every list using the helper.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

#endregion

namespace FastFotoWin.ViewModel.MainWindowComponents.Utility
{
    internal class ListBoxSelectionHelper : FrameworkElement
    {
        #region ScrollContentPresenter

        /// <summary>
        /// The last used ScrollContentPresenter.
        /// </summary>
        public static DependencyProperty LastScrollContentPresenterProperty =
            DependencyProperty.RegisterAttached("LastScrollContentPresenter", typeof(ScrollContentPresenter), typeof(ListBoxSelectionHelper));

        /// <summary>
        /// The presenter is stored by the attach step in OnMultiSelectInvalidated. The mouse and
        /// scroll handlers read it for scroll offsets, the viewport size and mouse capture.
        /// </summary>
        public static ScrollContentPresenter GetLastScrollContentPresenter(DependencyObject target)
        {
            return (ScrollContentPresenter)target.GetValue(LastScrollContentPresenterProperty);
        }

        public static void SetLastScrollContentPresenter(DependencyObject target, ScrollContentPresenter value)
        {
            target.SetValue(LastScrollContentPresenterProperty, value);
        }

        #endregion

        #region MultiSelect

        /// <summary>
        /// MultiSelect enable property.
        /// </summary>
        public static readonly DependencyProperty MultiSelectProperty =
            DependencyProperty.RegisterAttached("MultiSelect", typeof(bool), typeof(ListBoxSelectionHelper),
                                                new PropertyMetadata(OnMultiSelectInvalidated));

        /// <summary>
        /// Changing MultiSelect runs OnMultiSelectInvalidated, which attaches the handlers for true
        /// and detaches them for false.
        /// </summary>
        public static bool GetMultiSelect(DependencyObject sender)
        {
            return (bool)sender.GetValue(MultiSelectProperty);
        }

        public static void SetMultiSelect(DependencyObject sender, bool value)
        {
            sender.SetValue(MultiSelectProperty, value);
        }

        #endregion

        #region PreviewDrag

        /// <summary>
        /// PreviewDrag property.
        /// </summary>
        public static readonly DependencyProperty PreviewDragProperty =
            DependencyProperty.RegisterAttached("PreviewDrag", typeof(bool), typeof(ListBoxSelectionHelper));

        /// <summary>
        /// When true, each move draws a marquee and a background brush, and the ListBox selection
        /// is set only at the end. When false, the selection follows the drag live. It is forced to
        /// false when the ListBox background is not a SolidColorBrush.
        /// </summary>
        public static bool GetPreviewDrag(DependencyObject sender)
        {
            return (bool)sender.GetValue(PreviewDragProperty);
        }

        public static void SetPreviewDrag(DependencyObject sender, bool value)
        {
            sender.SetValue(PreviewDragProperty, value);
        }

        #endregion

        #region IsDragging

        /// <summary>
        /// IsDragging property.
        /// </summary>
        public static DependencyProperty IsDraggingProperty =
            DependencyProperty.RegisterAttached("IsDragging", typeof(bool), typeof(ListBoxSelectionHelper), new PropertyMetadata(false));

        /// <summary>
        /// IsDragging defaults to false. CompleteSelection resets it on the ListBox, and
        /// UnhighlightItems resets it on each realized item.
        /// </summary>
        public static bool GetIsDragging(DependencyObject target)
        {
            return (bool)target.GetValue(IsDraggingProperty);
        }

        public static void SetIsDragging(DependencyObject target, bool value)
        {
            target.SetValue(IsDraggingProperty, value);
        }

        #endregion

        #region Background

        /// <summary>
        /// Background property.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.RegisterAttached("Background", typeof(Color), typeof(ListBoxSelectionHelper));

        /// <summary>
        /// Holds the ListBox's original solid color. It paints the area under the marquee and
        /// restores the background when a preview drag ends.
        /// </summary>
        public static System.Windows.Media.Color GetBackground(DependencyObject sender)
        {
            return (Color)sender.GetValue(BackgroundProperty);
        }

        public static void SetBackground(DependencyObject sender, Color value)
        {
            sender.SetValue(BackgroundProperty, value);
        }

        #endregion


        /// <summary>
        /// _startPos and _lastPos are pointer positions relative to the ListBox, taken at the press
        /// and at the previous move.
        /// </summary>
        private static Point _startPos, _lastPos, _posBeforeScroll;
        /// <summary>
        /// Containers making up the selection being dragged. The list is seeded from the current
        /// selection on press and emptied when the drag completes.
        /// </summary>
        private static List<System.Windows.Controls.ListBoxItem> _selectedItems = new List<System.Windows.Controls.ListBoxItem>();
        /// <summary>
        /// _isMousePushed lets scroll events feed the drag only between press and completion.
        /// _isMouseCapture is true only while Mouse.Capture runs.
        /// </summary>
        private static bool _isMouseCapture, _isMousePushed;
        /// <summary>
        /// Vertical scroll offsets at the press and as last seen. Adding one to a Y position turns
        /// ListBox coordinates into content coordinates, which stay fixed while the list scrolls.
        /// </summary>
        private static double _startVerticalOffset, _currentVerticalOffset;
        /// <summary>
        /// Set to None at each press. The first scroll of a drag fixes it, and it is not changed
        /// again until the next press.
        /// </summary>
        private static ScrollDirection _previousScrollDirection;

        /// <summary>
        /// Turn on/off multi-selection for ListBox.
        /// </summary>
        private static void OnMultiSelectInvalidated(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement)dependencyObject;
            // Only ListBox elements are accepted; any other target throws.
            if (!(element is ListBox))
                throw new ArgumentException("Element not ListBox");
            var listBox = (ListBox)element;

            // The scroll handler forwards events only while a left press is in progress, so
            // ordinary scrolling is ignored.
            var onScrollChange = new RoutedEventHandler((sender, args) =>
            {
                if (_isMousePushed)
                {
                    OnScrollPositionChanged(listBox);
                }
            });

            // Remove handlers for the old ListView
            Action unloadHelper = () =>
            {
                listBox.RemoveHandler(ScrollViewer.ScrollChangedEvent, onScrollChange);
                listBox.MouseDown -= OnMouseDown;
                listBox.MouseMove -= OnMouseMove;
                listBox.MouseUp -= OnMouseUp;
            };

            Action attachHelper = () =>
            {
                // Detaching first keeps a later Loaded event from attaching this closure's
                // handlers a second time.
                unloadHelper();

                // Get ScrollContentPresenter
                var itemsPresenter = FindVisualChild<ItemsPresenter>(listBox);
                var scrollContentPresenter = FindAncestor<ScrollContentPresenter>(itemsPresenter);
                // If no ScrollContentPresenter is found, the handlers stay detached and
                // multi-select does nothing.
                if (scrollContentPresenter == null)
                {
                    return;
                }

                // Add handlers for the new ListView
                listBox.AddHandler(ScrollViewer.ScrollChangedEvent, onScrollChange);
                // Extended mode lets the ListBox hold several selected items, which the drag then
                // sets directly.
                listBox.SelectionMode = SelectionMode.Extended;
                listBox.MouseDown += OnMouseDown;
                listBox.MouseMove += OnMouseMove;
                listBox.MouseUp += OnMouseUp;

                SetLastScrollContentPresenter(listBox, scrollContentPresenter);
            };

            if ((bool)e.NewValue)
            {
                // Visual children exist only after loading, so an unloaded list waits for its
                // Loaded event.
                if (listBox.IsLoaded)
                {
                    attachHelper();
                }
                else
                {
                    listBox.Loaded += (d, o) =>
                    {
                        attachHelper();
                    };
                }
                // The color is saved only for a solid brush, because CompleteSelection restores
                // the background as a SolidColorBrush of that color. Any other brush turns the
                // preview off.
                if (listBox.Background is SolidColorBrush)
                {
                    SetBackground(listBox, ((SolidColorBrush)listBox.Background).Color);
                }
                else
                {
                    SetPreviewDrag(listBox, false);
                }
            }
            else
            {
                unloadHelper();
            }
        }


        #region Utility

        /// <summary>
        /// Searches depth-first, checking each child before its descendants. It returns the first
        /// match, or null if there is none.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            T returnValue = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(dependencyObject, i);
                if (child != null && child is T)
                {
                    returnValue = (T)child;
                    break;
                }
                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    returnValue = childOfChild;
                    break;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// The start object itself counts, so a match there is returned as is. Otherwise the search
        /// walks up through parents until a match or the root.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            T returnValue = null;
            while (dependencyObject != null)
            {
                var candidate = dependencyObject as T;
                if (candidate != null)
                {
                    returnValue = candidate;
                    break;
                }
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            return returnValue;
        }

        /// <summary>
        /// Yields every match, but does not look inside a matching element for nested matches.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(dependencyObject, i);
                if (child != null && child is T)
                {
                    yield return (T)child;
                }
                else
                {
                    var childOfChild = FindVisualChildren<T>(child);
                    if (childOfChild != null)
                    {
                        foreach (var subChild in childOfChild)
                        {
                            yield return subChild;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check for CTRL key pressed.
        /// </summary>
        private static bool IsCtrlKeyDown()
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        /// <summary>
        /// Check for SHIFT key pressed.
        /// </summary>
        private static bool IsShiftKeyDown()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Prepare parameters for selection.
        /// </summary>
        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only left mouse-button
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1)
            {
                // The outer check for ClickCount 1 keeps the second press of a double-click from
                // restarting the drag.
                var listBox = sender as ListBox;
                SetIsDragging(listBox, true);
                _previousScrollDirection = ScrollDirection.None;
                _isMousePushed=true;
                var scrollContentPresenter = GetLastScrollContentPresenter(listBox);
                // Both offsets start equal. Afterwards only OnScrollPositionChanged moves
                // _currentVerticalOffset.
                _startVerticalOffset = scrollContentPresenter.VerticalOffset;
                _currentVerticalOffset = scrollContentPresenter.VerticalOffset;
                _startPos = e.MouseDevice.GetPosition(listBox);
                _lastPos = _startPos;
                _posBeforeScroll = _startPos;

                // The flag is set only for the duration of the Capture call, during which
                // OnMouseMove skips drawing the preview.
                _isMouseCapture = true;
                // Capturing on the presenter keeps mouse moves arriving after the pointer leaves
                // the list, which drives the auto-scroll in OnMouseMove.
                Mouse.Capture(scrollContentPresenter);
                _isMouseCapture = false;

                // A press on an element whose type is named ScrollChrome or Rectangle keeps the
                // existing selection. Anything else clears it unless Ctrl or Shift is held.
                var downHitType = e.MouseDevice.DirectlyOver.GetType().Name;

                // Multi selection
                if (downHitType != "ScrollChrome" && downHitType != "Rectangle")
                {
                    if (!IsCtrlKeyDown() && !IsShiftKeyDown())
                    {
                        listBox.SelectedItems.Clear();
                    }
                }

                // The drag starts from whatever remains selected after the clear, so Ctrl or Shift
                // dragging adds to the existing selection. An item scrolled out of a virtualized
                // list has no container and is left out.
                _selectedItems.Clear();
                foreach (object selectedItem in listBox.SelectedItems)
                {
                    ListBoxItem listBoxItem =
                        listBox.ItemContainerGenerator.ContainerFromItem(selectedItem) as ListBoxItem;
                    if (listBoxItem != null)
                        _selectedItems.Add(listBoxItem);
                }
            }
        }

        /// <summary>
        /// Track selection rect and select items.
        /// </summary>
        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            // The event args are never read, which lets OnScrollPositionChanged call this method
            // with null.
            var listBox = sender as ListBox;
            if (listBox != null && GetIsDragging(listBox))
            {
                // The button can be up without OnMouseUp having run. The next move then ends the
                // drag.
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    CompleteSelection(listBox);
                    return;
                }

                Point movingPos = Mouse.GetPosition(listBox);

                var scrollContentPresenter = GetLastScrollContentPresenter(listBox);
                // Past the bottom or top edge, the presenter scrolls by one wheel step and the
                // point is clamped to that edge. Horizontal overflow is only clamped.
                if (scrollContentPresenter.ActualHeight < movingPos.Y)
                {
                    scrollContentPresenter.MouseWheelDown();
                    movingPos.Y = scrollContentPresenter.ActualHeight;
                }
                else if (movingPos.Y < 0)
                {
                    scrollContentPresenter.MouseWheelUp();
                    movingPos.Y = 0;
                }
                if (scrollContentPresenter.ActualWidth < movingPos.X)
                {
                    movingPos.X = scrollContentPresenter.ActualWidth;
                }
                else if (movingPos.X < 0)
                {
                    movingPos.X = 0;
                }

                // Example: press at Y 50 with offset 0, scroll to offset 200 and move to Y 100.
                // The rectangle then runs from content Y 50 to 300, covering items that have
                // scrolled out of view.
                var startPos = new Point(_startPos.X, _startPos.Y + _startVerticalOffset);
                var currentPos = new Point(movingPos.X, movingPos.Y + _currentVerticalOffset);
                var selectRect = new Rect(startPos, currentPos);

                // The previous move's rectangle is rebuilt with the current offset because
                // OnScrollPositionChanged has already shifted _lastPos by the scroll.
                var lastPos = new Point(_lastPos.X, _lastPos.Y + _currentVerticalOffset);
                var oldRect = new Rect(startPos, lastPos);

                _lastPos = movingPos;

                // Highlighted items in the old rectangle are dropped first, and then every item in
                // the new rectangle is added. Items still inside therefore end up back in the
                // list.
                UpdateSelectedItemsList(listBox, oldRect, false);
                UpdateSelectedItemsList(listBox, selectRect, true);

                // Without the drawn preview the selection is applied live to the ListBox on every
                // move. The items are highlighted as well, since leaving the rectangle and the
                // selection kept at the end both go by the highlight.
                if (!GetPreviewDrag(listBox))
                {
                    listBox.SelectedItems.Clear();
                    foreach (ListBoxItem listBoxItem in _selectedItems)
                    {
                        listBoxItem.IsSelected = true;
                    }
                    HighlightItems(listBox, _selectedItems);
                    listBox.Focus();
                    return;
                }

                // On the preview path, the ListBox selection is left untouched until
                // CompleteSelection.
                if (!_isMouseCapture)
                {
                    // The marquee is drawn in viewport coordinates, so the start point moves
                    // against the scroll and is clamped to the visible area. For example, a start
                    // at Y 50 after scrolling down 80 gives -30, which is clamped to 0.
                    var newStartPos = new Point(_startPos.X, _startPos.Y);
                    if (_startVerticalOffset < _currentVerticalOffset)
                    {
                        double diff = _currentVerticalOffset - _startVerticalOffset;
                        newStartPos.Y -= diff;
                        if (newStartPos.Y < 0)
                        {
                            newStartPos.Y = 0;
                        }
                    }
                    else if (_currentVerticalOffset < _startVerticalOffset)
                    {
                        double diff = _startVerticalOffset - _currentVerticalOffset;
                        newStartPos.Y += diff;
                        if (listBox.ActualHeight < newStartPos.Y)
                        {
                            newStartPos.Y = listBox.ActualHeight;
                        }
                    }

                    // DrawRectangle also refreshes the highlight and the Polyline marquee. The
                    // drawing it returns only repaints the background in the saved color.
                    var drawing = DrawRectangle(new Rect(newStartPos, movingPos), listBox);
                    listBox.Background = new DrawingBrush(drawing);
                }
            }
        }

        /// <summary>
        /// Complete selection and reset parameters for it.
        /// </summary>
        private static void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox != null && e.ChangedButton == MouseButton.Left)
            {
                CompleteSelection(listBox);
            }
        }

        /// <summary>
        /// Reset selection parameters
        /// </summary>
        private static void CompleteSelection(ListBox listBox)
        {
            // Clearing the flag stops scroll events from feeding OnMouseMove.
            _isMousePushed = false;
            RemoveVisualSelection(listBox);

            // Highlighted items must be read before UnhighlightItems clears the flag, or the new
            // selection would be empty.
            var highlightedItems = GetHighlightedItems(listBox);
            UnhighlightItems(listBox);

            // Only the preview path replaced the background with a DrawingBrush, so only then is
            // the solid color put back.
            if (GetPreviewDrag(listBox))
            {
                listBox.Background = new SolidColorBrush(GetBackground(listBox));
            }

            // A second call, such as OnMouseUp after a move already ended the drag, finds
            // IsDragging false and leaves the selection as the first call set it.
            if (GetIsDragging(listBox))
            {
                SetIsDragging(listBox, false);
                listBox.SelectedItems.Clear();
                foreach (ListBoxItem listBoxItem in highlightedItems)
                {
                    listBoxItem.IsSelected = true;
                }
                _selectedItems.Clear();
                Mouse.Capture(null);
            }
        }

        /// <summary>
        /// Handle the ScrollChangedEvent event of the ScrollViewer.
        /// </summary>
        private static void OnScrollPositionChanged(ListBox listBox)
        {
            var scrollContentPresenter = GetLastScrollContentPresenter(listBox);

            // A positive difference means the content scrolled down. Zero counts as Top.
            double verticalDiff = scrollContentPresenter.VerticalOffset - _currentVerticalOffset;
            var scrollDir = verticalDiff > 0 ? ScrollDirection.Bottom : ScrollDirection.Top;

            if (_previousScrollDirection == ScrollDirection.None)
            {
                _previousScrollDirection = scrollDir;
            }

            double diff = Math.Abs(verticalDiff);

            // All four cases come to _lastPos.Y -= verticalDiff: scrolling down 30 subtracts 30
            // and scrolling up 30 adds 30. So _lastPos.Y plus the new offset still names the same
            // content point.
            switch (_previousScrollDirection)
            {
                case ScrollDirection.Top:
                    {
                        if (scrollDir == _previousScrollDirection)
                        {
                            _lastPos.Y += diff;
                        }
                        else
                        {
                            _lastPos.Y -= diff;
                        }
                        break;
                    }
                case ScrollDirection.Bottom:
                    {
                        if (scrollDir == _previousScrollDirection)
                        {
                            _lastPos.Y -= diff;
                        }
                        else
                        {
                            _lastPos.Y += diff;
                        }
                        break;
                    }
            }

            // The offset is updated after the shift, so the replayed move uses the new offset
            // together with the adjusted _lastPos.
            _currentVerticalOffset = scrollContentPresenter.VerticalOffset;

            // Replays a move at the current pointer position, so the rectangle follows the scroll
            // even while the mouse stays still.
            OnMouseMove(listBox, null);
        }

        /// <summary>
        /// Update selected items list.
        /// </summary>
        private static void UpdateSelectedItemsList(ListBox listBox, Rect selectRect, bool isSelect)
        {
            for (int index = 0; index < listBox.Items.Count; index++)
            {
                var listBoxItem = listBox.ItemContainerGenerator.ContainerFromIndex(index) as System.Windows.Controls.ListBoxItem;
                // Items a virtualized list has not realized have no container to place.
                if (listBoxItem == null)
                    continue;

                // Mapping the point (0, offset) from the item into the ListBox gives its top-left
                // in content coordinates, the same space as selectRect. For example, an item shown
                // at Y 40 with offset 200 lands at 240.
                var topLeft = listBoxItem.TransformToAncestor(listBox)
                                              .Transform(new Point(0, _currentVerticalOffset));
                var itemRect = new Rect(
                    topLeft,
                    new Point(topLeft.X + listBoxItem.ActualWidth, topLeft.Y + listBoxItem.ActualHeight));

                if (itemRect.IntersectsWith(selectRect))
                {
                    if (isSelect)
                    {
                        _selectedItems.Add(listBoxItem);
                    }
                    else if (GetIsDragging(listBoxItem))
                    {
                        // Removal applies only to items that are currently highlighted.
                        _selectedItems.Remove(listBoxItem);
                    }
                }
            }
        }

        /// <summary>
        /// Draws marquee rectangle.
        /// </summary>
        private static System.Windows.Media.Drawing DrawRectangle(Rect rect, ListBox listBox)
        {
            var drawingGroup = new DrawingGroup();

            // Returning inside the using block still disposes the context, which closes it and
            // commits the drawn rectangle to the group.
            using (var context = drawingGroup.Open())
            {
                Color color = GetBackground(listBox);
                context.DrawRectangle(new SolidColorBrush(color), null, new Rect(0, 0,
                                                                           listBox.ActualWidth,
                                                                           listBox.ActualHeight));
                // Besides building the background drawing, this replaces the Polyline marquee and
                // refreshes the highlight as side effects.
                RemoveVisualSelection(listBox);
                HighlightItems(listBox, _selectedItems);
                DrawVisualSelection(listBox, rect);
                return drawingGroup;
            }
        }

        /// <summary>
        /// Removes visual selection.
        /// </summary>
        private static void RemoveVisualSelection(ListBox listBox)
        {
            // Every Polyline directly inside the nearest ancestor Grid is removed, not only ones
            // this class added.
            var grid = FindAncestor<Grid>(listBox);
            if (grid != null)
            {
                // ToList copies the matches first, so removing from Children does not disturb the
                // enumeration.
                var polylineList = grid?.Children.Cast<UIElement>()
                                           .Where(ch => (ch is Polyline)).ToList();
                if (polylineList != null)
                    foreach (var polyline in polylineList)
                        grid.Children.Remove(polyline);
            }
        }

        /// <summary>
        /// Draws visual selection.
        /// </summary>
        private static void DrawVisualSelection(ListBox listBox, Rect selectionRect)
        {
            var grid = FindAncestor<Grid>(listBox);
            var opacity = 0.5;
            // The fill is the system highlight color at half opacity. The polyline's four corners
            // outline the rectangle, and the fill covers it.
            System.Windows.Media.Brush brush = new SolidColorBrush(SystemColors.HighlightColor)
            {
                Opacity = opacity
            };
            var polyline = new Polyline()
            {
                Fill = brush
            };
            // The points stay in ListBox coordinates and are placed unchanged in the Grid.
            polyline.Points.Add(selectionRect.TopLeft);
            polyline.Points.Add(selectionRect.TopRight);
            polyline.Points.Add(selectionRect.BottomRight);
            polyline.Points.Add(selectionRect.BottomLeft);
            // As in RemoveVisualSelection, a list with no Grid above it gets no marquee.
            grid?.Children.Add(polyline);
        }

        /// <summary>
        /// Highlights items which being selected.
        /// </summary>
        private static void HighlightItems(ListBox listBox, IList<ListBoxItem> selectedItems)
        {
            for (int index = 0; index < listBox.Items.Count; index++)
            {
                // Only realized containers are set, and each gets IsDragging true exactly when it
                // is in the given list.
                var listBoxItem = listBox.ItemContainerGenerator.ContainerFromIndex(index) as System.Windows.Controls.ListBoxItem;
                if (listBoxItem != null)
                    SetIsDragging(listBoxItem, selectedItems.Contains(listBoxItem));
            }
        }

        /// <summary>
        /// Removes hightlighting from items.
        /// </summary>
        private static void UnhighlightItems(ListBox listBox)
        {
            for (int index = 0; index < listBox.Items.Count; index++)
            {
                // Clears the highlight flag on every realized container.
                var listBoxItem = listBox.ItemContainerGenerator.ContainerFromIndex(index) as System.Windows.Controls.ListBoxItem;
                if (listBoxItem != null)
                    SetIsDragging(listBoxItem, false);
            }
        }

        /// <summary>
        /// Gets all highlighted items.
        /// </summary>
        private static IEnumerable<System.Windows.Controls.ListBoxItem> GetHighlightedItems(ListBox listBox)
        {
            // Collected into a new list, so the result stays fixed after UnhighlightItems clears
            // the flags.
            var newSelectedItems = new List<ListBoxItem>();
            for (int index = 0; index < listBox.Items.Count; index++)
            {
                var listBoxItem = listBox.ItemContainerGenerator.ContainerFromIndex(index) as System.Windows.Controls.ListBoxItem;
                if (listBoxItem != null && GetIsDragging(listBoxItem))
                {
                    newSelectedItems.Add(listBoxItem);
                }
            }
            return newSelectedItems;
        }

        #endregion
    }
}
