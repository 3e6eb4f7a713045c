/*
 * Plays two translate animations on one ImageView, switching to the other one on each call to
 * startNextAnimation.
 */
using Android.Runtime;
using Android.Views.Animations;
using Android.Widget;
using Java.Lang;

namespace DorneLio.Droid.Animations
{
    public class ImageAnimation
    {
        private ImageView img;
        private TranslateAnimation animationCenterRight;
        private TranslateAnimation animationLeftCenter;

        private TranslateAnimation currentAnimation;

        public ImageAnimation(ImageView img, TranslateAnimation animationCenterRight, TranslateAnimation animationLeftCenter)
        {
            this.img = img;
            this.animationCenterRight = animationCenterRight;
            this.animationLeftCenter = animationLeftCenter;

            // Because the current animation starts as center-right, the first call plays
            // left-center, so calls one, two and three play left-center, center-right,
            // left-center.
            this.currentAnimation = animationCenterRight;
        }

        /// <summary>
        /// Starts the next animation following the current running one,
        /// it will alternate between animationCenterRight and animationLeftCenter
        /// </summary>
        public void startNextAnimation()
        {
            // The swap is decided by reference comparison, so the two animations must be distinct
            // objects or the same one keeps playing.
            if (this.currentAnimation == this.animationCenterRight)
                this.currentAnimation = animationLeftCenter;
            else
                this.currentAnimation = animationCenterRight;

            this.img.StartAnimation(this.currentAnimation);
        }
    }
}
