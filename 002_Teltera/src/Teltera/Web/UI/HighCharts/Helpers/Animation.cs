/*
 * Models an animation setting that is either a plain on/off flag or a duration-and-easing
 * configuration. Each Animation constructor fills exactly one of its two properties and leaves the
 * other null, and the private setters keep that choice fixed after construction. Both properties
 * carry the same "animation" name, so only one of them is meant to stand for that key. In
 * AnimationConfig, a null Duration or Easing means no value was given.
 */
namespace Teltera.Web.UI.HighCharts.Helpers
{
    using Teltera.Web.UI.HighCharts.Enums;
    using Teltera.Web.UI.HighCharts.Attributes;


    public class Animation
    {
        private bool? enableAnimation = null;
        private AnimationConfig animationConfig = null;

        [Name("animation")]
        public bool? EnableAnimation
        {
            get { return enableAnimation; }
            private set { enableAnimation = value;}
        }

        [Name("animation")]
        public AnimationConfig AnimationConfig
        {
            get { return animationConfig; }
            private set { animationConfig = value; }
        }

        public Animation(bool animation)
        {
            this.EnableAnimation = animation;
        }

        public Animation(AnimationConfig animation)
        {
            this.AnimationConfig = animation;
        }
    }

    public class AnimationConfig
    {
        private int? duration;
        public int? Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        private EasingTypes? easing;
        public EasingTypes? Easing
        {
            get { return easing; }
            set { easing = value; }
        }
    }
}
