/*
 * Draws a shape that is the exterior rectangle with three rectangular holes cut out of it: the
 * interior rectangle and the two button rectangles. Each property setter stores its rectangle and
 * calls InvalidateVisual so the shape redraws. DefiningGeometry rebuilds the geometry from the
 * four current values on every request.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FastFotoWin.ViewModel.MainWindowComponents.CropUtility
{
    /// <summary>
    /// The dimmed overlay of the crop mode: the exterior rectangle with holes for the crop area
    /// and for the apply and cancel buttons.
    /// </summary>
    public class PuncturedRect : Shape
    {
        private Rect _rectInterior;
        private Rect _rectExterior;
        private Rect _buttonApplyRect;
        private Rect _buttonCancelRect;

        public Rect RectInterior
        {
            get { return _rectInterior; }
            set { _rectInterior = value; InvalidateVisual(); }
        }

        public Rect RectExterior
        {
            get { return _rectExterior; }
            set { _rectExterior = value; InvalidateVisual(); }
        }

        public Rect ButtonApplyRect
        {
            get { return _buttonApplyRect; }
            set { _buttonApplyRect = value; InvalidateVisual(); }
        }

        public Rect ButtonCancelRect
        {
            get { return _buttonCancelRect; }
            set { _buttonCancelRect = value; InvalidateVisual(); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var holes = new GeometryGroup();
                holes.Children.Add(new RectangleGeometry(_rectInterior));
                holes.Children.Add(new RectangleGeometry(_buttonApplyRect));
                holes.Children.Add(new RectangleGeometry(_buttonCancelRect));
                // Exclude keeps only the parts of the exterior that lie outside the hole group. A
                // hole reaching past the exterior is cut off at its edge, and a zero-size
                // rectangle, which is each field's default, cuts nothing.
                return new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(_rectExterior), holes);
            }
        }
    }
}
