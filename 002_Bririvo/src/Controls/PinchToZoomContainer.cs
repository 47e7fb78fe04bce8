/*
 * Adds pinch-to-zoom to the single Content view. When a pinch starts, it records the content's
 * scale and translation. While the pinch runs, it grows the scale and shifts the content so the
 * pinch point stays in place, clamped inside the container. When the pinch ends, it saves the
 * translation for the next pinch.
 */
using System;
using Xamarin.Forms;

namespace Bririvo.Controls
{
    public class PinchToZoomContainer : ContentView
    {
        /// <summary>
        /// The scale and offsets persist between pinches, and currentScale accumulates across them.
        /// </summary>
        private double currentScale = 1, startScale = 1, xOffset = 0, yOffset = 0;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;

            GestureRecognizers.Add(pinchGesture);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;

                // Anchoring at the top-left corner lets the translation and scale math below work
                // from the content's corner.
                Content.AnchorX = 0;
                Content.AnchorY = 0;

                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }

            if (e.Status == GestureStatus.Running)
            {
                // Each update adds its step scaled by the start scale, so at startScale 2 an
                // e.Scale of 1.05 adds 0.1. The next line keeps the result at 1 or above.
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);

                double renderedX = Content.X + xOffset;
                double deltaX = renderedX / Width;
                double deltaWidth = Width / (Content.Width * startScale);
                double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                double renderedY = Content.Y + yOffset;
                double deltaY = renderedY / Height;
                double deltaHeight = Height / (Content.Height * startScale);
                double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                double targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                double targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                // Clamping keeps the scaled content covering the container: at width 300 and scale
                // 2, TranslationX stays between -300 and 0.
                Content.TranslationX = Clamp(targetX, -Content.Width * (currentScale - 1), 0);
                Content.TranslationY = Clamp(targetY, -Content.Height * (currentScale - 1), 0);

                Content.Scale = currentScale;
            }

            if (e.Status == GestureStatus.Completed)
            {
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }
        }

        private double Clamp(double value, double min, double max)
        {
            return Math.Min(max, Math.Max(value, min));
        }
    }
}
