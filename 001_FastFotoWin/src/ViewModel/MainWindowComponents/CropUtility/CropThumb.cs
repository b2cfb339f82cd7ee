/*
 * Draws one crop handle as a picture chosen by its Position, and lets its owner place it on a
 * Canvas by the point where it should sit. The owning adorner creates one thumb per Position and
 * calls SetPos whenever the crop window changes. OnRender then loads the handle's picture and
 * offsets it inside the thumb with GetThumbsRect, so the picture lines up with its crop edge or
 * corner.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FastFotoWin.ViewModel.MainWindowComponents.CropUtility {
    public class CropThumb : Thumb {
        /// <summary>
        /// Nominal side of the handle; SetPos subtracts half of it, so the thumb's top-left lands
        /// 7.5 units up and to the left of the given point.
        /// </summary>
        const double _thumbsWidth = 15.0;

        public enum Position {
            TopLeft = 0,
            TopRight = 1,
            BottomLeft = 2,
            BottomRight = 3,
            Top = 4,
            Left = 5,
            Bottom = 6,
            Right = 7,
        }

        public Position position { get; private set; }

        public CropThumb(Position position) {
            this.position = position;
        }


        /// <summary>
        /// Maps each Position to its picture file. Top and Bottom share one file, as do Left and
        /// Right, and only the offset from GetThumbsRect tells each pair apart.
        /// </summary>
        Dictionary<Position, string> _dicCornersPositionImageSource = new Dictionary<Position, string> {
            { Position.TopLeft    , "ff_crop_01.png" },
            { Position.TopRight   , "ff_crop_02.png" },
            { Position.BottomLeft , "ff_crop_04.png" },
            { Position.BottomRight, "ff_crop_03.png" },
            { Position.Top        , "ff_crop_06.png" },
            { Position.Left       , "ff_crop_05.png" },
            { Position.Bottom     , "ff_crop_06.png" },
            { Position.Right      , "ff_crop_05.png" },
        };

        protected override Visual GetVisualChild(int index) { return null; }

        protected override void OnRender(DrawingContext drawingContext) {
            // The picture is reloaded from the application's resources on every render, keyed by
            // this thumb's Position.
            var uriSource = new Uri(@"pack://application:,,,/FastFoto;component/Resources/buttons/" + _dicCornersPositionImageSource[position], UriKind.Absolute);
            var image = new BitmapImage(uriSource);
            drawingContext.DrawImage(image, GetThumbsRect(image));
        }

        /// <summary>
        /// x and y are the crop-edge point in Canvas coordinates; for example x = 100, y = 40 puts
        /// the thumb's left at 92.5 and its top at 32.5.
        /// </summary>
        public void SetPos(double x, double y) {
            Canvas.SetTop(this, y - _thumbsWidth * 0.5);
            Canvas.SetLeft(this, x - _thumbsWidth * 0.5);
        }

        /// <summary>
        /// Returns where to draw the picture in the thumb's own coordinates: the size is always the
        /// picture's pixel size and only the start point depends on Position. endPoint is a Size,
        /// so the Rect is built from an origin plus a width and height.
        /// </summary>
        Rect GetThumbsRect(BitmapImage image) {
            var begPoint = new Point(0, 0);
            var endPoint = new Size(image.PixelWidth, image.PixelHeight);
            var correctX = 3;  // because center of image lay at left top (0,0) corner (manual alignment)

            // Edge handles move by a whole picture width or height along one axis. Corner handles
            // move by half the picture less 3 pixels on both axes, positive on X for left corners
            // and on Y for top corners. Example: a 20-pixel TopLeft picture starts at (8.5, 8.5)
            // and a 20-pixel BottomRight at (-8.5, -8.5).
            switch (position) {
                case Position.Bottom:
                    begPoint.Y = image.PixelHeight;
                    break;
                case Position.BottomLeft:
                    begPoint.X = 0.5 * (image.PixelWidth - correctX);  // 3 pixels manual alignment
                    begPoint.Y = -0.5 * (image.PixelHeight - correctX);
                    break;
                case Position.BottomRight:
                    begPoint.X = -0.5 * (image.PixelWidth - correctX);  // 3 pixels manual alignment
                    begPoint.Y = -0.5 * (image.PixelHeight - correctX);
                    break;
                case Position.Left:
                    begPoint.X = image.PixelWidth + 2;  // 2 pixels manual alignment
                    break;
                case Position.Right:
                    begPoint.X = image.PixelWidth;
                    break;
                case Position.Top:
                    begPoint.Y = image.PixelHeight + 2;// 2 pixels manual alignment
                    break;
                case Position.TopLeft:
                    begPoint.X = 0.5 * (image.PixelWidth - correctX);  // 3 pixels manual alignment
                    begPoint.Y = 0.5 * (image.PixelHeight - correctX);
                    break;
                case Position.TopRight:
                    begPoint.X = -0.5 * (image.PixelWidth - correctX);  // 3 pixels manual alignment
                    begPoint.Y = 0.5 * (image.PixelHeight - correctX);
                    break;
            }
            return new Rect(begPoint, endPoint);
        }
    }
}
