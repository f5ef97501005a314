// Stand-in for the interior of the maker's MitaVo.ControlView (MitaVo's MAUI bridge): the frame a hosted
// control is drawn in. It keeps its border's width; nothing is drawn.
namespace MitaVo.Mobile
{
    public class ControlViewInterior
    {
        /// <summary>The interior's border, made by <see cref="Required"/>.</summary>
        public InteriorBorder Border { get; private set; }

        /// <summary>Makes the interior (and its border) if it is not made yet.</summary>
        public void Required() => Border ??= new InteriorBorder();

        /// <summary>Whether the interior shows its border (nothing is drawn here; the value is kept).</summary>
        public bool HasBorder { get; set; } = true;
    }

    public class InteriorBorder
    {
        public BorderSettings Border { get; } = new BorderSettings();
    }

    public class BorderSettings
    {
        public Thickness Width { get; private set; }

        public void SetWidth(Thickness width) => Width = width;
    }
}
