/*
 * Pans and zooms the preview photo inside its canvas from mouse drags, one-finger touch drags,
 * multi-touch pinches, the mouse wheel and the scale slider. Every move, zoom and layout pass ends
 * in ValidatePreviewOffset, which clamps the photo's Canvas position so it keeps covering a drag
 * area. That area is the whole canvas normally, or the crop window while a CroppingAdorner is set.
 * EnableCropMode must run before DisableCropMode, which dereferences the adorner, and
 * ReleaseResources detaches the handlers the constructor attached.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FastFotoWin.View;
using FastFotoWin.ViewModel.MainWindowComponents.CropUtility;

namespace FastFotoWin.ViewModel.MainWindowComponents.Utility {
    public class PreviewDragScroll {
        /// <summary>
        /// Last mouse position in canvas coordinates while the left button is held; null means no
        /// mouse drag is in progress.
        /// </summary>
        private Point? _lastMousePoint;
        private readonly Canvas _scrollCanvas;
        private readonly Image _previewImage;
        private readonly Slider _scaleSlider;
        private readonly ScaleTransform _scaleTransformPreview;
        private CroppingAdorner _cropAdorner;
        private readonly Window _windowMain;
        private WindowState _previousWindowState;
        /// <summary>
        /// The one finger tracked for panning; other touches are ignored until it lifts.
        /// </summary>
        private TouchDevice _currentTouchDevice;
        private Point? _lastTouchPoint;
        /// <summary>
        /// True only between EnableCropMode and DisableCropMode; while it is set, a photo smaller
        /// than the area is not snapped back to zero.
        /// </summary>
        private bool _isCropEnabled;

        public PreviewDragScroll(WindowMain windowMain) {
            _scaleSlider = windowMain.scaleSlider;
            _scrollCanvas = windowMain.scrollCanvas;
            _previewImage = windowMain.previewImage;
            _scaleTransformPreview = windowMain.scaleTransform;
            _windowMain = windowMain;
            _windowMain.LayoutUpdated += OnWindowLayoutUpdate;
            _previewImage.IsManipulationEnabled = true;
            _scaleSlider.ValueChanged += OnScaleSliderValueChanged;
            _scrollCanvas.MouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            _scrollCanvas.MouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
            _scrollCanvas.MouseMove += OnPreviewMouseMove;
            _scrollCanvas.PreviewMouseWheel += OnPreviewMouseWheel;
            _scrollCanvas.IsManipulationEnabled = true;
            _scrollCanvas.ManipulationDelta += OnManipulationDeltaChanged;
            _scrollCanvas.PreviewTouchDown += OnPreviewTouchDown;
            _scrollCanvas.PreviewTouchMove += OnPreviewTouchMove;
            _scrollCanvas.PreviewTouchUp += OnPreviewTouchUp;
        }

        /// <summary>
        /// Handle drags on the adorner now also pan the photo by the reported shift, clamped
        /// against the crop window.
        /// </summary>
        public void EnableCropMode(CroppingAdorner croppingAdorner) {
            _isCropEnabled = true;
            _cropAdorner = croppingAdorner;
            _cropAdorner.onThumbsDrag += DragPreviewImage;
        }

        /// <summary>
        /// Detaches from the adorner and re-clamps at once, since the drag area falls back to the
        /// whole canvas.
        /// </summary>
        public void DisableCropMode() {
            _isCropEnabled = false;
            _cropAdorner.onThumbsDrag -= DragPreviewImage;
            _cropAdorner = null;
            ValidatePreviewOffset();
        }

        public void ReleaseResources() {
            _scaleSlider.ValueChanged -= OnScaleSliderValueChanged;
            _scrollCanvas.MouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            _scrollCanvas.MouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
            _scrollCanvas.MouseMove -= OnPreviewMouseMove;
            _scrollCanvas.PreviewMouseWheel -= OnPreviewMouseWheel;
            _scrollCanvas.ManipulationDelta -= OnManipulationDeltaChanged;
            _scrollCanvas.PreviewTouchDown -= OnPreviewTouchDown;
            _scrollCanvas.PreviewTouchMove -= OnPreviewTouchMove;
            _scrollCanvas.PreviewTouchUp -= OnPreviewTouchUp;
            _windowMain.LayoutUpdated -= OnWindowLayoutUpdate;
        }

        /// <summary>
        /// Runs after every layout pass of the window, so resizes and other layout changes re-clamp
        /// the photo.
        /// </summary>
        private void OnWindowLayoutUpdate(object sender, System.EventArgs eventArgs) {
            ValidatePreviewOffset();
        }

        private void OnScaleSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // The slider value is the scale factor on both axes; re-clamping follows because a
            // smaller photo may no longer cover the area.
            _scaleTransformPreview.ScaleX = _scaleTransformPreview.ScaleY = e.NewValue;
            ValidatePreviewOffset();
        }

        /// <summary>
        /// Any upward wheel event adds one LargeChange and any downward one subtracts it, whatever
        /// the size of Delta; the slider's own handler then applies the zoom.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            if (e.Delta > 0) {
                _scaleSlider.Value += _scaleSlider.LargeChange;
            }
            if (e.Delta < 0) {
                _scaleSlider.Value -= _scaleSlider.LargeChange;
            }
            e.Handled = true;
        }

        private void DragPreviewImage(Vector offset) {
            ValidatePreviewOffset(offset);
        }

        /// <summary>
        /// A zero offset re-checks the current position without requesting a move. The checks
        /// compare the photo's bounds after the shift with the drag area, so no edge of the photo
        /// may move inside the area.
        /// </summary>
        private void ValidatePreviewOffset(Vector offset = new Vector()) {
            var previewRect = GetTranslatedPreviewRect();
            var dragAreaRect = GetMinimumDragArea();
            double offsetX = offset.X, offsetY = offset.Y;

            // Each check replaces the requested offset with the exact shift that puts the edge
            // back on the boundary. Example: photo left at 10 and area left at 0 gives offsetX =
            // -10 whatever was asked.
            if (previewRect.Left + offsetX > dragAreaRect.Left) {
                offsetX = dragAreaRect.Left - previewRect.Left;
            }
            // When the photo is narrower than the area, both horizontal checks fire and this
            // right-edge one wins because it runs second; the same holds vertically.
            if (previewRect.Right + offsetX < dragAreaRect.Right) {
                offsetX = dragAreaRect.Right - previewRect.Right;
            }
            if (previewRect.Top + offsetY > dragAreaRect.Top) {
                offsetY = dragAreaRect.Top - previewRect.Top;
            }
            if (previewRect.Bottom + offsetY < dragAreaRect.Bottom) {
                offsetY = dragAreaRect.Bottom - previewRect.Bottom;
            }

            // emulating elastic effect if is non-crop mode
            // store new value in intermediate variables to later correct newX|newY
            var newX = Canvas.GetLeft(_previewImage) + offsetX;
            var newY = Canvas.GetTop(_previewImage) + offsetY;
            // Outside crop mode, a photo smaller than the area on an axis is pinned to 0 on that
            // axis instead of taking the clamped value.
            if (!_isCropEnabled) {
                newX = dragAreaRect.Width > previewRect.Width ? 0.0 : newX;
                newY = dragAreaRect.Height > previewRect.Height ? 0.0 : newY;
            }
            Canvas.SetLeft(_previewImage, newX);
            Canvas.SetTop(_previewImage, newY);
            // Forces layout now so that the next clamp reads the photo's new translated bounds.
            _scrollCanvas.UpdateLayout();
        }

        /// <summary>
        /// Area the photo must cover, in canvas coordinates: the adorner's crop window if one is
        /// set, or else the canvas's full rendered size.
        /// </summary>
        private Rect GetMinimumDragArea() {
            Point beginPoint, endPoint;
            if (_cropAdorner != null) {
                var rect = _cropAdorner.clippingRectangle;
                beginPoint = rect.TopLeft;
                endPoint = rect.BottomRight;
            } else {
                beginPoint = new Point(0, 0);
                endPoint = new Point(_scrollCanvas.RenderSize.Width, _scrollCanvas.RenderSize.Height);
            }
            return new Rect(beginPoint, endPoint);
        }

        /// <summary>
        /// Photo's current bounds in canvas coordinates, including its Canvas position and any
        /// transforms.
        /// </summary>
        private Rect GetTranslatedPreviewRect() {
            var beginPoint = _previewImage.TranslatePoint(new Point(0, 0), _scrollCanvas);
            var endPoint = _previewImage.TranslatePoint(new Point(_previewImage.RenderSize.Width, _previewImage.RenderSize.Height), _scrollCanvas);
            return new Rect(beginPoint, endPoint);
        }

        /// <summary>
        /// Only gestures with more than one finger zoom; single-finger movement is left to the
        /// touch handlers. Scale.X is the factor for this step, so 1.05 with the gain of 2 raises
        /// the slider by 0.1.
        /// </summary>
        private void OnManipulationDeltaChanged(object sender, ManipulationDeltaEventArgs e) {
            // arbitrary number of touches
            if (GetIEnumerableCount(e.Manipulators) > 1) {
                var deltaScaleAmp = 2;
                _scaleSlider.Value += (e.DeltaManipulation.Scale.X - 1.0) * deltaScaleAmp;
                e.Handled = true;
            }
        }

        private void OnPreviewTouchMove(object sender, TouchEventArgs e) {
            // Moves the photo by the distance since the tracked finger's last point, then makes
            // this point the new base.
            if (_lastTouchPoint.HasValue && ReferenceEquals(_currentTouchDevice, e.TouchDevice)) {
                var touchPoint = e.TouchDevice.GetTouchPoint(_scrollCanvas).Position;
                var lastPoint = _lastTouchPoint.Value;
                DragPreviewImage(new Vector(touchPoint.X - lastPoint.X, touchPoint.Y - lastPoint.Y));
                _lastTouchPoint = touchPoint;
            }
        }

        private void OnPreviewTouchUp(object sender, TouchEventArgs e) {
            // Lifting any other finger leaves the tracked one in place.
            if (ReferenceEquals(_currentTouchDevice, e.TouchDevice)) {
                _lastTouchPoint = null;
                _currentTouchDevice = null;
            }
        }

        // The finger is captured, as the mouse is, so its lift reaches OnPreviewTouchUp even
        // outside the canvas.
        private void OnPreviewTouchDown(object sender, TouchEventArgs e) {
            if (_lastTouchPoint == null && _scrollCanvas.CaptureTouch(e.TouchDevice)) {
                _currentTouchDevice = e.TouchDevice;
                _lastTouchPoint = e.GetTouchPoint(_scrollCanvas).Position;
            }
        }

        /// <summary>
        /// Counts the manipulators, using Count when the sequence is an ICollection&lt;T&gt; and
        /// enumerating it otherwise.
        /// </summary>
        private int GetIEnumerableCount<T>(IEnumerable<T> source) {
            var count = 0;
            var collection = source as ICollection<T>;
            if (collection == null) {
                using (var enumerator = source.GetEnumerator()) {
                    while (enumerator.MoveNext()) {
                        count++;
                    }
                }
            } else {
                count = collection.Count;
            }
            return count;
        }

        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            _lastMousePoint = null;
            _scrollCanvas.Cursor = Cursors.Arrow;
            // Ends the drag and gives up the capture taken on button down.
            _scrollCanvas.ReleaseMouseCapture();
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Capture comes first so that moves and the release keep arriving even off the canvas;
            // the drag starts only if capture succeeds.
            if (_scrollCanvas.CaptureMouse() && e.ChangedButton == MouseButton.Left) {
                _lastMousePoint = e.GetPosition(_scrollCanvas);
            }
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e) {
            // Each move pans by the distance from the previous move, so the small steps add up to
            // the full drag.
            if (_lastMousePoint != null) {
                _scrollCanvas.Cursor = Cursors.SizeAll;
                var mousePos = e.GetPosition(_scrollCanvas);
                var delta = mousePos - _lastMousePoint.Value;
                _lastMousePoint = mousePos;
                DragPreviewImage(delta);
            }
        }
    }
}
