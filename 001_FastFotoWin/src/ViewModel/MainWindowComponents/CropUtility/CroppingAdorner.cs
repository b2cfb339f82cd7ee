/*
 * Lays a dimmed overlay with a clear crop window over the preview canvas and lets the user resize
 * that window with eight drag handles. The window is kept in the canvas's coordinates: the
 * constructor converts the starting rectangle from preview-image coordinates, and
 * GetCroppedRectangle converts it back. A handle drag goes from HandleDragThumbs to HandleThumb,
 * which grows or shrinks the window about its center. HandleThumb then clamps the result through
 * CorrectRectInterior, which raises CropChanged, and reports the shift through onThumbsDrag so a
 * listener can move the photo. Each arrange pass recenters the window, and changes to the photo's
 * scale re-run the clamp.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using FastFotoWin.View;

namespace FastFotoWin.ViewModel.MainWindowComponents.CropUtility {
    public class CroppingAdorner : Adorner {
        /// <summary>
        /// Smallest width or height, in canvas units, that HandleThumb lets the crop window shrink
        /// to.
        /// </summary>
        const double _minimumCropSize = 20.0;
        /// <summary>
        /// Holds the crop window as RectInterior and the whole canvas as RectExterior. It is not
        /// hit-testable, so pointer input passes through it to the thumbs and the canvas.
        /// </summary>
        PuncturedRect _cropRectangle;
        readonly Canvas _canvasThumbs;
        CropThumb _thumbTopLeft, _thumbTopRight, _thumbBottomLeft, _thumbBottomRight;
        CropThumb _thumbTop, _thumbLeft, _thumbBottom, _thumbRight;
        /// <summary>
        /// Holds the adorner's two visual children, the overlay first and the thumbs canvas second,
        /// which VisualChildrenCount and GetVisualChild expose.
        /// </summary>
        readonly VisualCollection _visualCollection;
        readonly ScaleTransform _fotoScaleTransform;
        readonly UIElement _previewImage;
        private readonly WindowMain _windowMain;
        public static readonly RoutedEvent CropChangedEvent = EventManager.RegisterRoutedEvent(
            "CropChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CroppingAdorner));

        public event RoutedEventHandler CropChanged {
            add { AddHandler(CropChangedEvent, value); }
            remove { RemoveHandler(CropChangedEvent, value); }
        }

        /// <summary>
        /// Crop window in the adorned canvas's coordinates; PreviewDragScroll uses it as the area
        /// the photo must keep covering.
        /// </summary>
        public Rect clippingRectangle { get { return _cropRectangle.RectInterior; } }

        /// <summary>
        /// Raised after each handle drag with the signed shift per axis, computed as drag direction
        /// times the inflation amount.
        /// </summary>
        public event Action<Vector> onThumbsDrag = _ => { };

        public CroppingAdorner(WindowMain windowMain, Rect initRect) : base(windowMain.scrollCanvas) {
            _cropRectangle = new PuncturedRect { IsHitTestVisible = false };
            _previewImage = windowMain.previewImage;
            _windowMain = windowMain;

            // initRect arrives in preview-image coordinates; translating both corners moves it
            // into the coordinates of the canvas this adorner decorates, including any transform
            // between the two elements.
            var ptTopLeft = _previewImage.TranslatePoint(initRect.TopLeft, AdornedElement);
            var ptBottomRight = _previewImage.TranslatePoint(initRect.BottomRight, AdornedElement);
            initRect = new Rect(ptTopLeft, ptBottomRight);

            _cropRectangle.RectInterior = initRect;
            _cropRectangle.Fill = fillBrush;
            _canvasThumbs = new Canvas { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };

            _visualCollection = new VisualCollection(this);
            _visualCollection.Add(_cropRectangle);
            _visualCollection.Add(_canvasThumbs);

            // BuildCorner creates a thumb only while its field is still null, and the order of
            // these calls sets the thumbs' order in the thumbs canvas.
            BuildCorner(ref _thumbTop, Cursors.SizeNS, CropThumb.Position.Top);
            BuildCorner(ref _thumbBottom, Cursors.SizeNS, CropThumb.Position.Bottom);
            BuildCorner(ref _thumbLeft, Cursors.SizeWE, CropThumb.Position.Left);
            BuildCorner(ref _thumbRight, Cursors.SizeWE, CropThumb.Position.Right);
            BuildCorner(ref _thumbTopLeft, Cursors.SizeNWSE, CropThumb.Position.TopLeft);
            BuildCorner(ref _thumbTopRight, Cursors.SizeNESW, CropThumb.Position.TopRight);
            BuildCorner(ref _thumbBottomLeft, Cursors.SizeNESW, CropThumb.Position.BottomLeft);
            BuildCorner(ref _thumbBottomRight, Cursors.SizeNWSE, CropThumb.Position.BottomRight);
            // All eight thumbs share one handler, which tells them apart by CropThumb.position.
            _thumbBottomLeft.DragDelta += HandleDragThumbs;
            _thumbBottomRight.DragDelta += HandleDragThumbs;
            _thumbTopLeft.DragDelta += HandleDragThumbs;
            _thumbTopRight.DragDelta += HandleDragThumbs;
            _thumbTop.DragDelta += HandleDragThumbs;
            _thumbBottom.DragDelta += HandleDragThumbs;
            _thumbRight.DragDelta += HandleDragThumbs;
            _thumbLeft.DragDelta += HandleDragThumbs;

            _fotoScaleTransform = windowMain.scaleTransform;
            // Zooming can make the photo smaller than the crop window, so every scale change
            // re-clamps the window; OnVisualParentChanged removes this handler again.
            _fotoScaleTransform.Changed += OnFotoChangeScale;
            UseLayoutRounding = true;

            UpdateLayout();
        }

        /// <summary>
        /// Reverses the constructor's translation: the crop window's corners go back into
        /// preview-image coordinates.
        /// </summary>
        public Rect GetCroppedRectangle() {
            var cropRect = _cropRectangle.RectInterior;
            var cropBeginPoint = AdornedElement.TranslatePoint(cropRect.TopLeft, _previewImage);
            var cropEndPoint = AdornedElement.TranslatePoint(cropRect.BottomRight, _previewImage);
            return new Rect(cropBeginPoint, cropEndPoint);
        }

        /// <summary>
        /// dragDirX and dragDirY are +1 for a left or top handle, -1 for a right or bottom one, and
        /// 0 for an axis the handle does not move. deltaX and deltaY are positive when the handle
        /// moves outward. Rect.Inflate applies the delta on both sides, so the window changes
        /// symmetrically about its center.
        /// </summary>
        void HandleThumb(double dragDirX, double dragDirY, double deltaX, double deltaY) {
            // The clamp keeps width + 2·delta at or above the minimum. Example: width 30 with
            // deltaX -10 would give 10, so deltaX becomes (20 - 30) · 0.5 = -5 and the width ends
            // at 20.
            Rect rect = _cropRectangle.RectInterior;

            // set minimum crop size
            deltaX = rect.Width + deltaX * 2.0 < _minimumCropSize ? (_minimumCropSize - rect.Width) * 0.5 : deltaX;
            deltaY = rect.Height + deltaY * 2.0 < _minimumCropSize ? (_minimumCropSize - rect.Height) * 0.5 : deltaY;

            // snap to borders
            double correctionFactor = 0.5;
            // Growth on an axis stops when the edge on the dragged side already lies within 0.5 of
            // the photo's matching edge; these checks never block shrinking.
            Rect imageCornerRect = GetImageTranslatedRect();
            if (dragDirX > 0 && deltaX > 0 && Math.Abs(rect.Left - imageCornerRect.Left) < correctionFactor) {
                deltaX = 0;
            }

            if (dragDirX < 0 && deltaX > 0 && Math.Abs(rect.Right - imageCornerRect.Right) < correctionFactor) {
                deltaX = 0;
            }

            if (dragDirY > 0 && deltaY > 0 && Math.Abs(rect.Top - imageCornerRect.Top) < correctionFactor) {
                deltaY = 0;
            }

            if (dragDirY < 0 && deltaY > 0 && Math.Abs(rect.Bottom - imageCornerRect.Bottom) < correctionFactor) {
                deltaY = 0;
            }

            // Rect is a value type, so the inflated copy takes effect only once
            // CorrectRectInterior stores it.
            Rect newRect = Rect.Inflate(rect, deltaX, deltaY);
            CorrectRectInterior(newRect);

            if (onThumbsDrag != null) {
                // Example: dragging the right handle 10 units outward gives deltaX = 10 and
                // dragDirX = -1, so listeners receive (-10, 0).
                var multDiff = new Vector(dragDirX * deltaX, dragDirY * deltaY);
                onThumbsDrag(multDiff);
            }
        }

        void HandleDragThumbs(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs args) {
            var thumb = sender as CropThumb;
            if (thumb != null) {
                // The signs turn a raw drag into outward growth. For example, an upward drag of
                // the Top handle has a negative VerticalChange, so -VerticalChange is positive and
                // the window grows.
                switch (thumb.position) {
                    case CropThumb.Position.Top:
                        HandleThumb(0, 1, 0, -args.VerticalChange);
                        break;
                    case CropThumb.Position.Bottom:
                        HandleThumb(0, -1, 0, +args.VerticalChange);
                        break;
                    case CropThumb.Position.BottomRight:
                        HandleThumb(-1, -1, args.HorizontalChange, +args.VerticalChange);
                        break;
                    case CropThumb.Position.Right:
                        HandleThumb(-1, 0, args.HorizontalChange, 0);
                        break;
                    case CropThumb.Position.TopRight:
                        HandleThumb(-1, 1, args.HorizontalChange, -args.VerticalChange);
                        break;
                    case CropThumb.Position.TopLeft:
                        HandleThumb(1, 1, -args.HorizontalChange, -args.VerticalChange);
                        break;
                    case CropThumb.Position.Left:
                        HandleThumb(1, 0, -args.HorizontalChange, 0);
                        break;
                    case CropThumb.Position.BottomLeft:
                        HandleThumb(1, -1, -args.HorizontalChange, +args.VerticalChange);
                        break;
                }
            }
        }

        /// <summary>
        /// The scale transform outlives each crop session, so an adorner taken out of the adorner
        /// layer stops following it.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent) {
            base.OnVisualParentChanged(oldParent);
            if (VisualParent == null) {
                _fotoScaleTransform.Changed -= OnFotoChangeScale;
            }
        }

        /// <summary>
        /// Re-clamps the unchanged window against the photo's new on-screen bounds and moves the
        /// thumbs to match.
        /// </summary>
        void OnFotoChangeScale(object sender, EventArgs e) {
            var rect = _cropRectangle.RectInterior;
            CorrectRectInterior(rect);
        }

        /// <summary>
        /// Shrinks the window only on an axis where it is wider or taller than the photo, taking
        /// half the excess from each side; a window that fits in size but sticks out is stored
        /// unmoved. Example: a photo 300 wide and a window 400 wide give dx = -50, leaving the
        /// window 300 wide. The method then stores the result, repositions the thumbs and raises
        /// CropChanged.
        /// </summary>
        void CorrectRectInterior(Rect rect) {
            var imageCornerRect = GetImageTranslatedRect();
            if (!imageCornerRect.Contains(rect)) {
                var dx = rect.Width > imageCornerRect.Width ? (imageCornerRect.Width - rect.Width) * 0.5 : 0;
                var dy = rect.Height > imageCornerRect.Height ? (imageCornerRect.Height - rect.Height) * 0.5 : 0;
                rect.Inflate(dx, dy);
            }
            _cropRectangle.RectInterior = rect;
            SetThumbs(_cropRectangle.RectInterior);
            RaiseEvent(new RoutedEventArgs(CropChangedEvent, this));
        }

        /// <summary>
        /// Puts each thumb on its corner of rc or on the midpoint of its edge, in canvas
        /// coordinates.
        /// </summary>
        void SetThumbs(Rect rc) {
            _thumbBottomRight.SetPos(rc.Right, rc.Bottom);
            _thumbTopLeft.SetPos(rc.Left, rc.Top);
            _thumbTopRight.SetPos(rc.Right, rc.Top);
            _thumbBottomLeft.SetPos(rc.Left, rc.Bottom);
            _thumbTop.SetPos(rc.Left + rc.Width * 0.5, rc.Top);
            _thumbBottom.SetPos(rc.Left + rc.Width * 0.5, rc.Bottom);
            _thumbLeft.SetPos(rc.Left, rc.Top + rc.Height * 0.5);
            _thumbRight.SetPos(rc.Right, rc.Top + rc.Height * 0.5);
        }

        /// <summary>
        /// Creates the thumb for position, gives it the cursor and adds it to the thumbs canvas;
        /// ref lets it fill the caller's field.
        /// </summary>
        void BuildCorner(ref CropThumb thumb, Cursor cursor, CropThumb.Position position) {
            if (thumb == null) {
                thumb = new CropThumb(position);
                thumb.Cursor = cursor;
                _canvasThumbs.Children.Add(thumb);
            }
        }

        /// <summary>
        /// Midpoint of rect; ArrangeOverride uses it to center the crop window.
        /// </summary>
        Point GetCenter(Rect rect) {
            return new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
        }

        /// <summary>
        /// Photo's rendered bounds in the canvas's coordinates, found by translating its origin and
        /// its RenderSize corner, so its Canvas position and any transforms are included.
        /// </summary>
        Rect GetImageTranslatedRect() {
            Point beginPoint = _previewImage.TranslatePoint(new Point(0, 0), AdornedElement);
            Point endPoint = _previewImage.TranslatePoint(new Point(_previewImage.RenderSize.Width, _previewImage.RenderSize.Height), AdornedElement);
            return new Rect(beginPoint, endPoint);
        }

        /// <summary>
        /// Black at alpha 110 of 255, so the area outside the crop window is dimmed but still
        /// visible; each read makes a new brush.
        /// </summary>
        SolidColorBrush fillBrush { get { Color color = Colors.Black; color.A = 110; return new SolidColorBrush(color); } }

        /// <summary>
        /// Runs on each layout pass. The overlay spans the whole canvas, and the bounds of the
        /// apply and cancel buttons are handed to the overlay in canvas coordinates. The crop
        /// window is then moved so its center matches the canvas center. Example: a canvas of
        /// 800×600 and a window at (100, 50) sized 200×100 give an offset of (200, 200), which puts
        /// the window at (300, 250).
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize) {
            Rect parentRect = new Rect(0.0, 0.0, AdornedElement.RenderSize.Width, AdornedElement.RenderSize.Height);

            _cropRectangle.RectExterior = parentRect;
            Rect rectInterior = _cropRectangle.RectInterior;

            var applyCropBtnBegin = _windowMain.buttonApplyCrop.TranslatePoint(new Point(0, 0), AdornedElement);
            var applyCropBtnEnd = _windowMain.buttonApplyCrop.TranslatePoint(new Point(_windowMain.buttonApplyCrop.Width, _windowMain.buttonApplyCrop.Height), AdornedElement);
            var cancelCropBtnBegin = _windowMain.buttonCancelCrop.TranslatePoint(new Point(0, 0), AdornedElement);
            var cancelCropBtnEnd = _windowMain.buttonCancelCrop.TranslatePoint(new Point(_windowMain.buttonCancelCrop.Width, _windowMain.buttonCancelCrop.Height), AdornedElement);

            _cropRectangle.ButtonApplyRect = new Rect(applyCropBtnBegin, applyCropBtnEnd);
            _cropRectangle.ButtonCancelRect = new Rect(cancelCropBtnBegin, cancelCropBtnEnd);

            var diagonalOffsetRect = Point.Subtract(GetCenter(parentRect), GetCenter(rectInterior));
            rectInterior.Offset(diagonalOffsetRect);
            _cropRectangle.RectInterior = rectInterior;
            _cropRectangle.Arrange(parentRect);

            SetThumbs(rectInterior);
            _canvasThumbs.Arrange(parentRect);

            // lock crop area inside image
            CorrectRectInterior(rectInterior);

            return finalSize;
        }

        /// <summary>
        /// Exposing the collection here is what makes the overlay and the thumbs render as children
        /// of the adorner.
        /// </summary>
        protected override int VisualChildrenCount { get { return _visualCollection.Count; } }
        protected override Visual GetVisualChild(int index) { return _visualCollection[index]; }
    }
}
