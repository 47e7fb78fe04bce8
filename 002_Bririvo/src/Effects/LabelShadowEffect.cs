namespace Bririvo.Effects
{
    using Xamarin.Forms;

    /// <summary>
    /// Parameters for a platform shadow effect resolved under the name
    /// "Bririvo.LabelShadowEffect".
    /// </summary>
    public class LabelShadowEffect : RoutingEffect
    {
        public LabelShadowEffect() : base("Bririvo.LabelShadowEffect")
        {
            // The default is a half-transparent black shadow, blurred by 2 and offset half a unit
            // right and down.
            this.Color = Color.FromRgba(0, 0, 0, 0.5);
            this.Radius = 2;
            this.X = 0.5f;
            this.Y = 0.5f;
        }

        public Color Color { get; set; }
        public float Radius { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
    }
}
