/*
 * Forwards each animation-end callback to an AnimationController. That controller counts
 * completions and restarts every registered ImageAnimation after each fifth one. Start and repeat
 * callbacks do nothing.
 */
using System;
using Android.Views.Animations;
using Java.Lang;

namespace DorneLio.Droid.Animations
{
    public class AnimationListener : Java.Lang.Object, Animation.IAnimationListener
    {
        private AnimationController animationController;
        public AnimationListener(AnimationController animationController)
        {
            this.animationController = animationController;
        }

        public void OnAnimationEnd(Animation animation)
        {
            // The controller's counter depends on receiving one call for each finished animation.
            animationController.notifyAnimationFinished();
        }

        public void OnAnimationRepeat(Animation animation)
        {
            //Nothing to do here
        }

        public void OnAnimationStart(Animation animation)
        {
            //Nothing to do here
        }
    }
}
